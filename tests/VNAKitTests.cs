/*
 * Tests the VNAKit class directly. A sweep that is set and then recorded gives an evenly spaced
 * frequency vector, the set RBW, and a result matrix of N_TR_PORTS rows by point count. That
 * matrix must equal, element by element, the flat buffer filled by the private
 * VNAKit_GetRecordingResult. Asking for a result before any recording throws.
 */
using System;
using System.Reflection;
using VNAKit;
using Xunit;
using Kit = VNAKit.VNAKit;

namespace RenvaTia.Tests
{
    // The kit holds one device state per process, so its tests share a collection and run in turn.
    [Collection("Kit")]
    public class VNAKitTests
    {
        /// <summary>
        /// Shutdown followed by Init gives each test a freshly initialised kit, which the
        /// no-recording test relies on.
        /// </summary>
        public VNAKitTests()
        {
            VNAKit_Hidden.Shutdown();
            Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, Kit.Init());
        }

        [Fact]
        public void RecordingGivesTheSetSweep()
        {
            Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, Kit.Set(100, 200, 11, 2, -10, 1, Mode.VNAKIT_MODE_TWO_PORTS));
            Assert.Equal(VNAKIT_RESULT.VNAKIT_SUCCESS, Kit.Record());

            // Eleven points from 100 to 200 give a step of (200 - 100) / (11 - 1) = 10.
            Assert.Equal(new double[] { 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200 }, Kit.GetActualFreqVector());
            Assert.Equal(2, Kit.GetActualRBW_KHz());

            Complex[,] result = Kit.GetRecordingResult();
            Assert.Equal(Kit.N_TR_PORTS, result.GetLength(0));
            Assert.Equal(11, result.GetLength(1));
            var buffer = new Complex[Kit.N_TR_PORTS * 11];
            // The buffer is laid out row by row: row r, point i sits at r * 11 + i, and the loops
            // compare that slot with result[r, i].
            typeof(Kit).GetMethod("VNAKit_GetRecordingResult", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { buffer, Kit.N_TR_PORTS, 11 });
            for (int row = 0; row < Kit.N_TR_PORTS; row++)
                for (int i = 0; i < 11; i++)
                    Assert.Equal(buffer[row * 11 + i], result[row, i]);
        }

        [Fact]
        public void ResultBeforeARecordingThrows()
        {
            // Set's result is not checked here; the test is about the missing recording.
            Kit.Set(100, 200, 11, 2, -10, 1, Mode.VNAKIT_MODE_ONE_PORT);

            var error = Assert.Throws<Exception>(() => Kit.GetRecordingResult());
            Assert.Equal("Failure: VNAKIT_USERERR__NO_RECORDING", error.Message);
        }
    }
}
