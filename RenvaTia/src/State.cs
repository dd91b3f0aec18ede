/*
 * Holds measurement and output settings and fills them from a dynamic settings object, taking each
 * key's value when present and a built-in default otherwise; the parameterless constructor leaves
 * every field at its type default.
 */
using Newtonsoft.Json.Linq;

namespace RenvaTia
{
    public class State
    {
        public Wrapper.WriteFormat writeFormat;
        public string outputPath;
        public double startFreq;
        public double stopFreq;
        public int numOfPoints;
        public double RBW;
        public double powerLevel;
        public int numOfPorts;
        public int txPort;
        public int numOfRecording;
        public bool enablLogger;
        public int[] Ports;
        /// <summary>
        /// Falls back to other when the key is missing or its value member is null, then turns text
        /// equal to exactly "false" or "true" into a bool and returns anything else unchanged.
        /// </summary>
        private dynamic GetDefaultValue(dynamic jsonPath, dynamic other)
        {
            // use the json value when present, otherwise the default value
            dynamic retValue = (jsonPath != null && jsonPath.value != null) ? jsonPath.value : other;
            if (retValue.ToString() == "false")
            {
                return false;
            }
            if (retValue.ToString() == "true")
            {
                return true;
            }
            return retValue;
        }
        public State()
        { }
        public State(dynamic default_value)
        {
            // Only a write_format of exactly "mat" selects VNAKIT_MAT_FORMAT; a missing key or any other
            // value gives VNAKIT_CSV_FORMAT.
            this.writeFormat = (default_value.write_format != null && default_value.write_format.value == "mat") ? Wrapper.WriteFormat.VNAKIT_MAT_FORMAT : Wrapper.WriteFormat.VNAKIT_CSV_FORMAT;
            // Each field converts the dynamic result to its own type at runtime, so a missing
            // start_freq gives startFreq 50 and stop_freq absent gives 6000.
            this.outputPath = GetDefaultValue(default_value.output_path, "C:\\temp");
            this.startFreq = GetDefaultValue(default_value.start_freq, 50);
            this.stopFreq = GetDefaultValue(default_value.stop_freq, 6000);
            this.numOfPoints = GetDefaultValue(default_value.number_of_points, 1);
            this.RBW = GetDefaultValue(default_value.rbw, -10);
            this.txPort = GetDefaultValue(default_value.tx_port, 1);
            this.powerLevel = GetDefaultValue(default_value.power_level, -10);
            this.numOfPorts = GetDefaultValue(default_value.num_of_ports, 1);
            this.numOfRecording = GetDefaultValue(default_value.num_of_recording, 1);
            this.enablLogger = GetDefaultValue(default_value.enable_logger, false);
            // Set regardless of numOfPorts.
            Ports = new int[] { 1, 2, 3, 4, 5, 6 }; // hard code
        }
    }
}
