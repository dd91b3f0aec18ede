/*
 * Tests VNAKitWrapper on the same shared kit. ApplySettings rejects a start frequency above the
 * stop frequency. Each Record and WriteRecording pair leaves files of the chosen format in the
 * output folder. The limit queries come back in the wrapper's own structs.
 */
using RenvaTia.Wrapper;
using System.IO;
using Xunit;

namespace RenvaTia.Tests
{
    /// <summary>
    /// This class shares the Kit collection with VNAKitTests, so the two classes never drive the
    /// one device state at the same time.
    /// </summary>
    [Collection("Kit")]
    public class VNAKitWrapperTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a new wrapper as well as
        /// the Shutdown and Init below.
        /// </summary>
        private readonly VNAKitWrapper vnaKit = new VNAKitWrapper();

        public VNAKitWrapperTests()
        {
            vnaKit.Shutdown();
            Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, vnaKit.Init());
        }

        /// <summary>
        /// Builds 21-point settings over the given range, with the other arguments fixed, so only
        /// start and stop vary between tests.
        /// </summary>
        private static RecordingSettings Settings(double startMHz, double stopMHz)
        {
            return new RecordingSettings(new FrequencyRange(startMHz, stopMHz, 21), 3, 0, 1, Mode.VNAKIT_MODE_TWO_PORTS);
        }

        [Fact]
        public void StartAboveStopIsInvalid()
        {
            // A range from 300 to 200 MHz puts start above stop, which ApplySettings reports as
            // invalid settings.
            Assert.Equal(VNAKIT_RESULT.VNAKIT_INPUTERR__INVALID_SETTINGS, vnaKit.ApplySettings(Settings(300, 200)));
        }

        // Run's path: settings once, then a recording and a write for each sweep.
        [Theory]
        [InlineData(WriteFormat.VNAKIT_CSV_FORMAT, "*.csv", 3)]
        [InlineData(WriteFormat.VNAKIT_MAT_FORMAT, "*.mat", 1)]
        public void EachSweepLeavesItsFormatsFiles(WriteFormat format, string pattern, int filesPerSweep)
        {
            // A random subfolder of the temp path keeps each run's files apart from other runs.
            string outDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, vnaKit.ApplySettings(Settings(100, 300)));
            for (int sweep = 0; sweep < 2; sweep++)
            {
                Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, vnaKit.Record());
                Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, vnaKit.WriteRecording(outDir, format));
            }

            // CSV writes three files per sweep and MAT writes one, so two sweeps give 6 or 2. The
            // next assertion shows that no file of any other type appears.
            Assert.Equal(2 * filesPerSweep, Directory.GetFiles(outDir, pattern).Length);
            Assert.Equal(2 * filesPerSweep, Directory.GetFiles(outDir).Length);
            // The recursive delete removes the folder together with the files just counted.
            Directory.Delete(outDir, true);
        }

        [Fact]
        public void LimitsArriveInTheWrappersTypes()
        {
            FrequencyLimits freq = vnaKit.GetFrequencyLimits();
            PowerLimits power = vnaKit.GetPowerLimits();
            RbwLimits rbw = vnaKit.GetRbwLimits();

            // Each struct's fields are packed into an array in a fixed order, so one assertion
            // compares them all.
            Assert.Equal(new double[] { 50, 6000, 1, 1, 1001 }, new double[] { freq.min_MHz, freq.max_MHz, freq.step_MHz, freq.nPointsMin, freq.nPointsMax });
            Assert.Equal(new double[] { -40, 10, 0.5 }, new double[] { power.min_dbm, power.max_dbm, power.step_dbm });
            Assert.Equal(new double[] { 1, 1000, 1 }, new double[] { rbw.min_KHz, rbw.max_KHz, rbw.step_KHz });
        }
    }
}
