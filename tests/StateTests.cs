/*
 * Tests how State reads each setting from a Json.NET object whose keys hold { value: ... }
 * objects. It covers every key being present, write_format picking the output format, and missing
 * keys or null values falling back to fixed values.
 */
using Newtonsoft.Json;
using RenvaTia.Wrapper;
using Xunit;

namespace RenvaTia.Tests
{
    public class StateTests
    {
        // As MainViewModel hands it on: the Defaults object that Json.NET gives as dynamic.
        private static State FromJson(string json)
        {
            return new State(JsonConvert.DeserializeObject(json));
        }

        [Fact]
        public void EachKeyGivesItsValue()
        {
            // Every value here differs from the fallbacks checked below, so each assertion shows
            // that its key was actually read.
            var state = FromJson(@"{
                ""write_format"": { ""value"": ""mat"" }, ""output_path"": { ""value"": ""out"" },
                ""start_freq"": { ""value"": 100 }, ""stop_freq"": { ""value"": 200 },
                ""number_of_points"": { ""value"": 11 }, ""rbw"": { ""value"": 2 },
                ""tx_port"": { ""value"": 2 }, ""power_level"": { ""value"": -5.5 },
                ""num_of_ports"": { ""value"": 2 }, ""num_of_recording"": { ""value"": 3 },
                ""enable_logger"": { ""value"": ""true"" } }");

            // The string "mat" maps to the MAT format. Any other string, or no key at all, gives
            // CSV, as the theory below checks.
            Assert.Equal(WriteFormat.VNAKIT_MAT_FORMAT, state.writeFormat);
            Assert.Equal("out", state.outputPath);
            Assert.Equal(100, state.startFreq);
            Assert.Equal(200, state.stopFreq);
            Assert.Equal(11, state.numOfPoints);
            Assert.Equal(2, state.RBW);
            Assert.Equal(2, state.txPort);
            Assert.Equal(-5.5, state.powerLevel);
            Assert.Equal(2, state.numOfPorts);
            Assert.Equal(3, state.numOfRecording);
            // enable_logger is given as the string "true", not as a JSON boolean, and still comes
            // out true.
            Assert.True(state.enablLogger);
            // Ports is expected as 1 through 6 here, while num_of_ports is set to 2.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, state.Ports);
        }

        [Theory]
        [InlineData(@"{ ""write_format"": { ""value"": ""csv"" } }")]
        [InlineData(@"{ }")]
        public void AnotherOrMissingWriteFormatGivesCsv(string json)
        {
            Assert.Equal(WriteFormat.VNAKIT_CSV_FORMAT, FromJson(json).writeFormat);
        }

        [Fact]
        public void MissingKeyOrNullValueGivesTheFallback()
        {
            // Both forms of absence are covered: start_freq has a null value inside its object,
            // stop_freq is null itself, and every other key is missing.
            var state = FromJson(@"{ ""start_freq"": { ""value"": null }, ""stop_freq"": null,
                ""enable_logger"": { ""value"": ""false"" } }");

            Assert.Equal("C:\\temp", state.outputPath);
            Assert.Equal(50, state.startFreq);
            Assert.Equal(6000, state.stopFreq);
            Assert.Equal(1, state.numOfPoints);
            // RBW and powerLevel both fall back to -10.
            Assert.Equal(-10, state.RBW);
            Assert.Equal(-10, state.powerLevel);
            Assert.Equal(1, state.numOfRecording);
            Assert.False(state.enablLogger);
        }
    }
}
