/*
 * Exposes the native VNAKit API to the rest of the program through the program's own copies of the
 * settings structs and enums. Each call converts its arguments to VNAKit types, calls the static
 * VNAKit method and converts the result back. Enums cross in both directions by member name, and
 * limit structs are copied field by field. ProgressBarViewModel calls ApplySettings, then Record
 * and WriteRecording for each recording, then EnterStandbyMode.
 */
using log4net;
using System;

namespace RenvaTia.Wrapper
{
	/// <summary>
	/// Plain data that mirrors VNAKit.FrequencyRange; ApplySettings copies each field into the
	/// native struct.
	/// </summary>
	public struct FrequencyRange
    {
        public double freqStartMHz;
        public double freqStopMHz;
        public int numFreqPoints;
		public FrequencyRange(double freqStartMHz, double freqStopMHz, int numFreqPoints)
		{
			this.freqStartMHz = freqStartMHz;
			this.freqStopMHz = freqStopMHz;
			this.numFreqPoints = numFreqPoints;
		}
	}

	/// <summary>
	/// Settings passed to ApplySettings. The mode field is translated to VNAKit.Mode by its name,
	/// and the other fields are copied unchanged.
	/// </summary>
	public struct RecordingSettings
    {
		public FrequencyRange freqRange;
        public double rbw_khz;
        public double outputPower_dbm;
        public int txTr;
        public Mode mode;
		public RecordingSettings(FrequencyRange frequencyRange, double rbw_khz, double outputPower_dbm, int txTr, Mode mode)
		{
			this.freqRange = frequencyRange;
			this.rbw_khz = rbw_khz;
			this.outputPower_dbm = outputPower_dbm;
			this.txTr = txTr;
			this.mode = mode;
		}
	}

	public class VNAKitWrapper
    {
        static readonly ILog log = LogManager.GetLogger("VNAKitWrapper");

        /// <summary>
        /// Translates by name: the native value's ToString is parsed as a member of the wrapper
        /// enum, so both enums must share member names. Enum.Parse throws ArgumentException for a
        /// name the wrapper enum lacks.
        /// </summary>
        public VNAKIT_RESULT VnaKitResult2Wrapper(VNAKit.VNAKIT_RESULT status)
        {
            return (VNAKIT_RESULT)Enum.Parse(typeof(VNAKIT_RESULT), status.ToString());
        }

        public VNAKIT_RESULT SetConfigFile(string settingsFolder)
        {
            return VnaKitResult2Wrapper(VNAKit.VNAKit.SetConfigFile(settingsFolder));
        }

        public VNAKIT_RESULT Init()
        {
            return VnaKitResult2Wrapper(VNAKit.VNAKit.Init());
        }

		public VNAKIT_RESULT ApplySettings(RecordingSettings settings)
        {
			VNAKit.RecordingSettings VNAKitSettings = new VNAKit.RecordingSettings()
			{
				freqRange = new VNAKit.FrequencyRange()
				{
					freqStartMHz = settings.freqRange.freqStartMHz,
					freqStopMHz = settings.freqRange.freqStopMHz,
					numFreqPoints = settings.freqRange.numFreqPoints,
				},

				rbw_khz = settings.rbw_khz,
				mode = (VNAKit.Mode)Enum.Parse(typeof(VNAKit.Mode), settings.mode.ToString()),
				txTr = settings.txTr,
				outputPower_dbm = settings.outputPower_dbm
			};

            // Validation only logs: any status other than VNAKIT_SETTINGS__VALID is written to the
            // log, and ApplySettings is still called, so callers see only its result code.
            var res = VNAKit.VNAKit.ValidateSettings(VNAKitSettings);
            if (res != VNAKit.VNAKIT_SETTINGS_STATUS.VNAKIT_SETTINGS__VALID)
                log.Error($"Validation failed !!! - {res.ToString()}");
            return VnaKitResult2Wrapper(VNAKit.VNAKit.ApplySettings(VNAKitSettings));
		}

        public VNAKIT_RESULT Record()
        {
            return VnaKitResult2Wrapper(VNAKit.VNAKit.Record());
        }

        public VNAKIT_RESULT WriteRecording(string outDir, WriteFormat format)
        {
            // The wrapper format is mapped to VNAKit.WriteFormat by member name, the same way
            // result codes are mapped.
            VNAKit.WriteFormat _format = (VNAKit.WriteFormat)Enum.Parse(typeof(VNAKit.WriteFormat), format.ToString());
            return VnaKitResult2Wrapper(VNAKit.VNAKit.WriteRecording(outDir, _format));
        }

        public VNAKIT_RESULT Shutdown()
        {
            // Shutdown and EnableLogger go through VNAKit_Hidden rather than VNAKit.
            return VnaKitResult2Wrapper(VNAKit.VNAKit_Hidden.Shutdown());
        }

        public VNAKIT_RESULT EnterStandbyMode()
        {
            return VnaKitResult2Wrapper(VNAKit.VNAKit.EnterStandbyMode());
        }

        public void EnableLogger(string apiLogPath)
        {
            VNAKit.VNAKit_Hidden.EnableLog(apiLogPath);
        }

        /// <summary>
        /// Returns a wrapper copy of the native limits so that callers don't handle VNAKit types.
        /// GetPowerLimits and GetRbwLimits follow the same pattern.
        /// </summary>
        public FrequencyLimits GetFrequencyLimits()
        {
            var res= VNAKit.VNAKit.GetFrequencyLimits();
            return new FrequencyLimits()
            {
                min_MHz = res.min_MHz,
                max_MHz = res.max_MHz,
                nPointsMin = res.nPointsMin,
                nPointsMax = res.nPointsMax,
                step_MHz = res.step_MHz
            };
        }

        public PowerLimits GetPowerLimits()
        {
            var res = VNAKit.VNAKit.GetPowerLimits();
            return new PowerLimits()
            {
                min_dbm= res.min_dbm,
                max_dbm= res.max_dbm,
               step_dbm= res.step_dbm
            };
        }

        public RbwLimits GetRbwLimits()
        {
            var res = VNAKit.VNAKit.GetRbwLimits();
            return new RbwLimits()
            {
                min_KHz = res.min_KHz,
                max_KHz = res.max_KHz,
                step_KHz = res.step_KHz
            };
        }

        /// <summary>
        /// This and GetMinRbwKhz_ForNPoints pass straight through with no conversion, since they
        /// take and return only primitive types.
        /// </summary>
        public int GetNMaxPoints_ForRbw (double rbw)
        {
            return VNAKit.VNAKit.GetNMaxPoints_ForRbw(rbw);
        }

        public double GetMinRbwKhz_ForNPoints(int nPoints)
        {
            return VNAKit.VNAKit.GetMinRbwKhz_ForNPoints(nPoints);
        }
    }
}
