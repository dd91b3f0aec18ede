using System;
using System.Runtime.InteropServices;
using System.Collections.Generic; // For List


namespace VNAKit
{
    // Struct types

    /// <summary>
    /// Defines the valid port modes
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// The native library receives these numbers directly, so each value must stay as the
        /// library defines it.
        /// </summary>
        VNAKIT_MODE_ONE_PORT = 0, 
        VNAKIT_MODE_TWO_PORTS = 1
    }

    /// <summary>
    /// Defines an alias for the relevant return types of the VNAKit Dll external calls
    /// </summary>
    public enum VNAKIT_RESULT
    {
        /// <summary>
        /// Native calls return these numbers as-is. Renumbering or reordering makes results map to
        /// the wrong name.
        /// </summary>
        VNAKIT_SUCCESS = 0,
        VNAKIT_USERERR__NOT_INITIALIZED = 1,
        VNAKIT_USERERR__NO_SETTINGS_APPLIED = 2,
        VNAKIT_USERERR__NO_RECORDING = 3,
        VNAKIT_INPUTERR__OUT_OF_RANGE = 4,
        VNAKIT_INPUTERR__INVALID_SETTINGS = 5,
        VNAKIT_INPUTERR__BAD_RESULT_SIZE = 6,
        VNAKIT_INSTRUMENT_NOT_FOUND = 7,
        VNAKIT_DEVICE_ERROR = 8,
        VNAKIT_INIT_FAILED = 9,
        VNAKIT_BAD_CONFIG = 10,
        VNAKIT_GENERAL_ERROR = 11
    };

    /// <summary>
    /// Defines status readings on frequency, rbw and power settings.
    /// </summary>
    public enum VNAKIT_SETTINGS_STATUS
    {
        /// <summary>
        /// ValidateSettings returns these numbers as-is, so each value must match the library's
        /// status codes.
        /// </summary>
        VNAKIT_SETTINGS__VALID = 0,
        VNAKIT_SETTINGS__FREQ_RANGE_MALFORMED = 1,
        VNAKIT_SETTINGS__FREQ_OUT_OF_RANGE = 2,
        VNAKIT_SETTINGS__FREQ_BAD_STEP = 3,
        VNAKIT_SETTINGS__NPOINTS_OUT_OF_RANGE = 4,
        VNAKIT_SETTINGS__RBW_OUT_OF_RANGE = 5,
        VNAKIT_SETTINGS__RBW_BAD_STEP = 6,
        VNAKIT_SETTINGS__POWER_OUT_OF_RANGE = 7,
        VNAKIT_SETTINGS__POWER_BAD_STEP = 8,
        VNAKIT_SETTINGS__NPOINTS_EXCEED_RBW = 9
    }

    /// <summary>
    /// Defines the output format of ::VNAKit_WriteRecording.
    /// </summary>
    /// <remarks>
    /// These formats are supported for output: 
    ///     ::VNAKIT_MAT_FORMAT: <a href="https://www.mathworks.com/help/pdf_doc/matlab/matfile_format.pdf">
    ///         MAT-File Format</a>
    ///     ::VNAKIT_CSV_FORMAT: <a href="https://datatracker.ietf.org/doc/html/rfc4180">Text/CSV Format</a>
    ///                         with each variable in its own file.
    /// </remarks>
    public enum WriteFormat
    {
        /// <summary>
        /// WriteRecording passes this value directly to the native side, so the numbers must stay
        /// fixed.
        /// </summary>
        VNAKIT_MAT_FORMAT = 0,
        VNAKIT_CSV_FORMAT = 1
    }

    // Class types

    public struct FrequencyRange
    {
        public double freqStartMHz;
        public double freqStopMHz;
        public int numFreqPoints;

        /// <summary>
        /// numFreqPoints is only the requested count. GetActualFreqVector reports the points
        /// actually used.
        /// </summary>
        public FrequencyRange(double freqStartMHz, double freqStopMHz, int numFreqPoints)
        {
            this.freqStartMHz = freqStartMHz;
            this.freqStopMHz = freqStopMHz;
            this.numFreqPoints = numFreqPoints;
        }
    }

    /// <summary>
    /// This struct is passed by value to ApplySettings and ValidateSettings. C# structs default to
    /// sequential layout, so field order and types must match the native struct exactly.
    /// </summary>
    public struct RecordingSettings
    {
        /// <summary>
        /// This is embedded by value, so its three fields sit inline at the start of the native
        /// layout.
        /// </summary>
        public FrequencyRange freqRange;
        public double rbw_khz;
        public double outputPower_dbm;
        public int txTr;
        /// <summary>
        /// This is marshalled as its underlying int value.
        /// </summary>
        public Mode mode;

        public RecordingSettings(
            FrequencyRange frequencyRange,
            double rbw_khz,
            double outputPower_dbm,
            int txTr,
            Mode mode)
        {
            this.freqRange = frequencyRange;
            this.rbw_khz = rbw_khz;
            this.outputPower_dbm = outputPower_dbm;
            this.txTr = txTr;
            this.mode = mode;
        }
    }

    // Struct types
    // Complex value as laid out by the native library
    public struct Complex
    {
        /// <summary>
        /// Keep real before imag. Each result element is read as these two doubles in this order.
        /// </summary>
        public double real;
        public double imag;
    }

    /// <summary>
    /// Defines the frequency settings ranges possible in the VNAKitDLL
    /// </summary>
    public struct FrequencyLimits
    {
        /// <summary>
        /// GetFrequencyLimits returns this by value, so field order and types must match the native
        /// struct.
        /// </summary>
        public double min_MHz;
        public double max_MHz;
        public double step_MHz;

        /// <summary>
        /// These are ints and are laid out after the three doubles; reordering them shifts every
        /// later field.
        /// </summary>
        public int nPointsMin;
        public int nPointsMax;
    };

    /// <summary>
    /// Defines the power setting ranges and resolution possible in the VNAKitDLL
    /// </summary>
    public struct PowerLimits
    {
        /// <summary>
        /// GetPowerLimits returns this by value, so field order and types must match the native
        /// struct.
        /// </summary>
        public double min_dbm;
        public double max_dbm;
        public double step_dbm;
    };

    /// <summary>
    /// Defines the resolution bandwidth setting ranges and resolution possible in 
    /// the VNAKitDLL
    /// </summary>
    public struct RbwLimits
    {
        /// <summary>
        /// GetRbwLimits returns this by value, so field order and types must match the native
        /// struct.
        /// </summary>
        public double min_KHz;
        public double max_KHz;
        public double step_KHz;
    };

    
    // Class that directly represent the external API
    public class VNAKit
    {
        /// <summary>
        /// GetRecordingResult reads this many rows, one per port.
        /// </summary>
        public const int N_TR_PORTS = 6;

        #region External methods
        /// <summary>
        /// No CharSet is given, so the folder path is marshalled as an ANSI string by default.
        /// </summary>
        [DllImport("VNAKit.dll", EntryPoint = "VNAKit_SetConfigFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT SetConfigFile(string settingsFolder);

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT Init(); /*!< <BR><BR>Initializes the ::VNAKItDll and safely prepares the instrument for use. Users 
                                     * MUST always call this method before any other method available. Failing to do so will 
                                     * result in calls returning #VNAKIT_USERERR__NOT_INITIALIZED.
                                     * \n \n  
                                     * \attention This method should have successfully returned before calling any other
                                     * method in this dll. 
                                     * 
                                     * @return Relevant error codes are:
                                     * - #VNAKIT_SUCCESS   
                                     * - #VNAKIT_INIT_FAILED [if dll failed to initialize]
                                     * - #VNAKIT_INSTRUMENT_NOT_FOUND [if could not find an instrument]
                                     */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_ApplySettings", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT ApplySettings(RecordingSettings settings); /*!< <BR><BR>Applies the requested frequency and power settings so that all following 
                                                        * operations use these settings.\n \n 
                                                        * \attention Users can call this method any number of times. This method returns ::VNAKIT_SUCCESS or an error code.
        */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetFreqVector_MHz", CallingConvention = CallingConvention.Cdecl)]
        private static extern VNAKIT_RESULT VNAKit_GetFreqVector_MHz(int sizeDouble, [In, Out] double[] resultBuffer); /*!< <BR><BR>Copies the actual stored frequency vector used in the current settings to the 
                                                        * allocated double array. This method copies `sizeDouble` double values and stores 
                                                        * them in `resultBuffer`. 
                                                        * \n \n
                                                        * \attention To know the actual number of frequency points used in the actual operation,
                                                        *           call ::VNAKit_GetFreqVectorSizeDouble first and allocate `resultBuffer` of that size.
                             @param sizeDouble Size of `resultBuffer`.
                             @param resultBuffer Allocated double array on the caller side.
                                 */

        /// <summary>
        /// Get the size of the frequency vector
        /// </summary>
        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetFreqVectorSizeDouble", CallingConvention = CallingConvention.Cdecl)]
        private static extern VNAKIT_RESULT VNAKit_GetFreqVectorSizeDouble(out int sizeDouble);

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetActualRBW_KHz", CallingConvention = CallingConvention.Cdecl)]
        private static extern VNAKIT_RESULT VNAKit_GetActualRBW_KHz(out double actualRBW_KHz); /*!< <BR><BR>Copies the actual set RBW to the provided `actualRBW_KHz` variable.
                                                         * \n \n
                                                         * \attention Always check the return code returned to detect errors.
                             @param actualRBW_KHz
                                 */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_Record", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT Record(); /*!< <BR>Starts recording at the applied instrument settings. Users MUST call 
                                                 * ::VNAKit_ApplySettings beforehand. This method updates all 
                                                 * recording matrices for later retrieval and storage.\n \n 
                                                 * 
                                                 * Users may call this method any number of times after preferred settings are applied.
                                                 * 
                                                 * Upon successful completion of this method, users may call:
                                                 * 
                                                 * \arg ::VNAKit_WriteRecording allows users to write the recorded matrices to a file
                                                 *      with a required path.
                                                 */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_WriteRecording", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT WriteRecording(string outDir, WriteFormat format); /*!< <BR>Writes the recorded matrices and their descriptive constants, when applicable, to 
                                                 * separate files within the output directory provided. Supported extensions are mat and csv.
                                                 * \n \n
                                                 * 
                                                 * \attention Users must call ::VNAKit_Record method before this method is called for the
                                                 * first time after each call to ::VNAKit_ApplySettings. Users may 
                                                 * call this method any number of times after a call to ::VNAKit_Record.
                             @param outDir
                             @param format
                             */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetResult_NoStruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern VNAKIT_RESULT VNAKit_GetRecordingResult([In, Out] Complex[] resultBuffer, int nRxTrs, int nFrequenciesMeasured); /*!< <BR>Copies the result matrices to the user-provided buffer.
                                                        * \n \n
                                                        * 
                                                        * \attention Users must call ::VNAKit_Record method before this method is called for the
                                                        * first time after each call to ::VNAKit_ApplySettings. Users may 
                                                        * call this method any number of times after a call to ::VNAKit_Record.
                                                        *
                                                        * Note that the allocated buffer should be of size
                                                        *  nRxTrs x nFrequenciesMeasured.
                              @param resultBuffer
                              */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_EnterStandbyMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT EnterStandbyMode(); /*!< <BR>Gracefully puts the instrument on standby. */

        /// <summary>
        /// This returns a settings status rather than a VNAKIT_RESULT. Its numbers overlap the
        /// result codes, so never compare the two enums with each other.
        /// </summary>
        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_ValidateSettings", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_SETTINGS_STATUS ValidateSettings(RecordingSettings settings); /*!< <BR>Returns a status of the analysed settings request.
                              @param settings
                              */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetFrequencyLimits", CallingConvention = CallingConvention.Cdecl)]
        public static extern FrequencyLimits GetFrequencyLimits(); /*!< <BR>Returns the range limits of the frequency settings. */

        /// <summary>
        /// The step value gives the resolution that output power settings must follow.
        /// </summary>
        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetPowerLimits", CallingConvention = CallingConvention.Cdecl)]
        public static extern PowerLimits GetPowerLimits(); /*!< <BR>Returns the range limits of the output power settings. */

        /// <summary>
        /// The step value gives the resolution that RBW settings must follow.
        /// </summary>
        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_GetRbwLimits", CallingConvention = CallingConvention.Cdecl)]
        public static extern RbwLimits GetRbwLimits(); /*!< <BR>Returns the range limits of the resolution bandwidth settings. */

        /// <summary>
        /// Use this together with GetMinRbwKhz_ForNPoints to pick a point count and RBW that fit
        /// each other before applying settings.
        /// </summary>
        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_nMaxPoints_ForRbw", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNMaxPoints_ForRbw(double rbw_KHz); /*!< <BR>Get maximum number of supported points
                                                       * for the given rbw.
                                                       */

        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_MinRbwKhz_ForNPoints", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetMinRbwKhz_ForNPoints(int nFreqPoints); /*!< <BR>Get minimum rbw value in KHz required 
                                                             * for the selected number of points.
                                                             * @param nFreqPoints The selected number of points.
                                                             */
        #endregion

        #region VNAKit_Set overolads
        /// <summary>
        /// Sets range and power settings for recoding operation 
        /// </summary>
        public static VNAKIT_RESULT Set(
            double freqStartMHz, 
            double freqStopMHz, 
            int numFreqPoints, 
            double rbw_khz, 
            double outputPower_dbm,
            int txTr,
            Mode mode)
        {
            // This returns the native code instead of throwing, so callers must check it
            // themselves.
            return VNAKit.ApplySettings(
                new RecordingSettings(
                    new FrequencyRange(freqStartMHz, freqStopMHz, numFreqPoints), 
                    rbw_khz, outputPower_dbm, txTr, mode));
        }
        #endregion

        #region convenient functions
        /// <summary>
        /// Gets the frequency vector in MHz that is actually used to scan the device from 
        /// startFreq to stopFreq.
        /// </summary>
        /// <remarks>
        /// May return more or less points than the requested number of measurments as 
        /// the device will sometimes add points to get to certain resolution bandwidths.
        /// </remarks>
        public static double[] GetActualFreqVector()
        {
            // Query the size first, then the vector, so the buffer has exactly the length the
            // native side reports. A size of zero gives an empty array, and a negative size makes
            // the allocation throw OverflowException.
            ThrowOnFail(VNAKit_GetFreqVectorSizeDouble(out int sizeDouble));
            double[] freqVectorDoubleArray = new double[sizeDouble];
            // Passing the same sizeDouble tells the native side how many values it may copy into
            // the buffer.
            ThrowOnFail(VNAKit_GetFreqVector_MHz(sizeDouble, freqVectorDoubleArray));
            return freqVectorDoubleArray;
        }

        /// <summary>
        /// Gets the actual RBW currently applied.
        /// </summary>
        public static double GetActualRBW_KHz()
        {
            // Unlike ThrowOnFail, this message names the failing call as well as the result code.
            VNAKIT_RESULT result = VNAKit_GetActualRBW_KHz(out double actualRBW_KHz);
            if (result != VNAKIT_RESULT.VNAKIT_SUCCESS)
            {
                throw new Exception("VNAKit_GetActualRBW_KHz failed: " + result);
            }
            return actualRBW_KHz;
        }

        /// <summary>
        /// Gets the complex recording result as a 2D array indexed [rxPort - 1, frequencyIndex]
        /// </summary>
        /// <remarks>
        /// Does not consider TxTr in the result.
        /// </remarks>
        public static Complex[,] GetRecordingResult()
        {
            int freqLength = GetActualFreqVector().Length;
            // The width comes from the actual frequency vector, not the requested point count,
            // because the device may add or drop points. This call throws if either the size query
            // or the vector query fails.
            Complex[] resultBuffer = new Complex[N_TR_PORTS * freqLength];
            // These counts must describe resultBuffer exactly, because the native side fills it as
            // nRxTrs x nFrequenciesMeasured values.
            VNAKIT_RESULT result = VNAKit_GetRecordingResult(resultBuffer, N_TR_PORTS, freqLength);
            Complex[,] resultBuffer2D;
            if (result == VNAKIT_RESULT.VNAKIT_SUCCESS)
            {
                // Convert the 1D array to 2D
                resultBuffer2D = new Complex[N_TR_PORTS, freqLength];
                for (int i = 0; i < N_TR_PORTS; i++)
                {
                    for (int j = 0; j < freqLength; j++)
                    {
                        // Rows are stored one after another, so element (i, j) sits at i *
                        // freqLength + j. With 201 frequencies, row 2 and point 10 come from index
                        // 412.
                        resultBuffer2D[i, j] = resultBuffer[i * freqLength + j];
                    }
                }
            } 
            else
            {
                resultBuffer2D = new Complex[0, 0]; //return empty array
            }
            // Any non-success result throws here, so callers only ever receive a fully copied
            // matrix.
            ThrowOnFail(result);
            return resultBuffer2D;
        }
        #endregion

        #region private functions
        /// <summary>
        /// The convenience functions share this. It turns any non-success code into an exception
        /// whose message carries the enum name, for example "Failure: VNAKIT_DEVICE_ERROR".
        /// </summary>
        private static void ThrowOnFail(VNAKIT_RESULT call_res)
        {
            if (call_res != VNAKIT_RESULT.VNAKIT_SUCCESS)
            {
                throw new Exception("Failure: " + call_res);
            }
        }
        #endregion
    }

    // Class that directly represent the external API
    public class VNAKit_Hidden
    {
        #region External methods
        /// <summary>
        /// No CharSet is given, so the log path is marshalled as an ANSI string by default.
        /// </summary>
        [DllImport("VNAKit.dll", EntryPoint = "VNAKit_EnableLog", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT EnableLog(string pathLogFile); /*!< <BR>Creates a log file of current and future procedures storing at the given (path)"pathLogFile". <BR><BR>
                                                    * \note Do not use double dots in path.
                                           @param pathLogFile
                                           */


        [DllImport("VNAKit.DLL", EntryPoint = "VNAKit_Shutdown", CallingConvention = CallingConvention.Cdecl)]
        public static extern VNAKIT_RESULT Shutdown(); /*!< <BR><BR>Gracefully shutdowns and closes the ::VNAKItDll by releasing allocated ressources, closing 
                                     * open files and communication layers. On controlled program shutdowns, users may call this method
                                     * to safely terminate the program.
                                     * \n \n 
                                     * \attention Failing to call this on shutdown might result in undesirable behavior and may cause device malfunction.
                                     * 
                                     * @return Relevant error codes are:
                                     * - #VNAKIT_SUCCESS  
                                     * - #VNAKIT_DEVICE_ERROR [On instrument communication error].
                                     * 
                                     */
        #endregion
    }


}
