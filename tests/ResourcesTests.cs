/*
 * Checks that the config_params JSON embedded in the assembly's resources builds a State that
 * matches the expected defaults. Defaults is read as Json.NET dynamic, in the same form State's
 * constructor takes.
 */
using Newtonsoft.Json;
using RenvaTia.Wrapper;
using System.Resources;
using Xunit;

namespace RenvaTia.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EmbeddedConfigParamsGiveTheirOwnDefaults()
        {
            // The name that Properties/Resources.Designer.cs asks for.
            string json = new ResourceManager("RenvaTia.Properties.Resources", typeof(State).Assembly).GetString("config_params");
            // The cast to dynamic makes the Defaults member access resolve at run time, and the
            // parsed object stays dynamic so State can read its keys by name.
            dynamic defaults = ((dynamic)JsonConvert.DeserializeObject(json)).Defaults;

            State state = new State(defaults);

            Assert.Equal(WriteFormat.VNAKIT_CSV_FORMAT, state.writeFormat);
            Assert.Equal("C:\\VNAKit\\Recordings", state.outputPath);
            Assert.Equal(100, state.startFreq);
            Assert.Equal(3000, state.stopFreq);
            Assert.Equal(201, state.numOfPoints);
            Assert.Equal(100, state.RBW);
            Assert.Equal(0, state.powerLevel);
            Assert.Equal(2, state.numOfPorts);
            // The recording count limits are read from the JSON itself and not from State, so this
            // checks that number_of_recordings carries min and max.
            Assert.Equal(1, (int)defaults.number_of_recordings.min);
            Assert.Equal(100, (int)defaults.number_of_recordings.max);
        }
    }
}
