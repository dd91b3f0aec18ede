/*
 * Holds the settings and commands for a window that configures recordings on a device reached
 * through VNAKitWrapper. The constructor builds the commands, asks the wrapper for frequency,
 * power and RBW limits, and then applies the defaults read from an embedded JSON resource through
 * the same setters a user edit would use. The limit setters pull each dependent value back into
 * range. NumberOfPoints and RBW also feed each other's limits through the wrapper. InitCommand
 * must succeed before RunCommand and ShutDownCommand become available, and RunCommand also needs
 * an output path and six valid port numbers. Port validity is recorded in portsValidate by the
 * IDataErrorInfo indexer, and the whole configuration can be saved to or loaded from a JSON State
 * file.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using log4net.Config;
using RenvaTia.Wrapper;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RenvaTia.ViewModel
{
    /// <summary>
    /// Binds the device configuration for the view, and reports per-port validation errors through
    /// IDataErrorInfo.
    /// </summary>
    public class MainViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Static logger shared by every instance; the static SnapToStep also writes to it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("MainViewModel");
        /// <summary>
        /// Set to true by Run; SaveResultCommand's can-execute predicate returns this flag.
        /// </summary>
        private bool IsRun;


        /// <summary>
        /// Created first in the constructor, before the limits and defaults are loaded, because
        /// UpdateMinMaxParams and the NumberOfPoints and RBW setters all call into it.
        /// </summary>
        public VNAKitWrapper vnaKit;

        #region VNAKIT_GET_XXX

        #region StartFreq


        private double _StartFreqMin;
        public double StartFreqMin
        {
            get
            {
                return _StartFreqMin;
            }
            set
            {
                // Only the bound is stored here; the Math.Max below then raises StartFreq when it
                // falls under the new minimum, and the StartFreq setter snaps and clamps it again.
                _StartFreqMin = value;
                RaisePropertyChanged(nameof(StartFreqMin));
                RaisePropertyChanged(nameof(StartFreqRange));
                // Example: with StartFreq at 5 and a new minimum of 10, Math.Max gives 10, which
                // is passed back through the StartFreq setter.
                this.StartFreq = Math.Max(value, this.StartFreq);
            }
        }

        private double _StartFreqMax;
        public double StartFreqMax
        {
            get
            {
                return _StartFreqMax;
            }
            set
            {
                _StartFreqMax = value;
                RaisePropertyChanged(nameof(StartFreqMax));
                RaisePropertyChanged(nameof(StartFreqRange));
                // Math.Min lowers StartFreq when it is above the new maximum, through the same
                // snapping setter.
                this.StartFreq = Math.Min(value, this.StartFreq);
            }
        }

        /// <summary>
        /// Text for the view built by GetRange, e.g. minimum 10, maximum 6000 and step 1 give
        /// "Range between 10 to 6000 in 1 step size".
        /// </summary>
        public string StartFreqRange
        {
            get
            {
                return GetRange(StartFreqMin, StartFreqMax, FreqStepSize);
            }
        }
        #endregion

        #region StopFreq

        private double _StopFreqMin;
        public double StopFreqMin
        {
            get
            {
                return _StopFreqMin;
            }
            set
            {
                _StopFreqMin = value;
                RaisePropertyChanged(nameof(StopFreqMin));
                RaisePropertyChanged(nameof(StopFreqRange));
                // Pulls StopFreq up to the new minimum through its own snapping and clamping
                // setter.
                this.StopFreq = Math.Max(value, this.StopFreq);
            }
        }

        private double _StopFreqMax;
        public double StopFreqMax
        {
            get
            {
                return _StopFreqMax;
            }
            set
            {
                _StopFreqMax = value;
                RaisePropertyChanged(nameof(StopFreqMax));
                RaisePropertyChanged(nameof(StopFreqRange));
                // Pulls StopFreq down to the new maximum in the same way.
                this.StopFreq = Math.Min(value, this.StopFreq);
            }
        }

        public string StopFreqRange
        {
            get { return GetRange(StopFreqMin, StopFreqMax, FreqStepSize); }
        }
        #endregion


        #region FreqStepSize

        /// <summary>
        /// One step size serves as the snapping grid for both StartFreq and StopFreq, and it is
        /// shown in both of their range texts.
        /// </summary>
        private double _FreqStepSize;
        public double FreqStepSize
        {
            get
            {
                return _FreqStepSize;
            }
            set
            {
                _FreqStepSize = value;
                RaisePropertyChanged(nameof(FreqStepSize));
            }
        }
        #endregion

        #region PowerLevel

        private double _PowerLevelMin;
        public double PowerLevelMin
        {
            get
            {
                return _PowerLevelMin;
            }
            set
            {
                // Besides the range text, the "dBm" label is raised; PowerLevel is then lifted to
                // the new minimum if it is below it.
                _PowerLevelMin = value;
                RaisePropertyChanged(nameof(PowerLevelMin));
                RaisePropertyChanged(nameof(PowerLevelRange));
                RaisePropertyChanged(nameof(PowerLevelMinString));

                this.PowerLevel = Math.Max(value, this.PowerLevel);
            }
        }

        private double _PowerLevelMax;
        /// <summary>
        /// Formats the minimum with a fixed unit suffix, e.g. -30 becomes "-30 dBm".
        /// </summary>
        public string PowerLevelMinString
        {
            get
            {
                return string.Format("{0} dBm", this.PowerLevelMin);
            }
        }

        public double PowerLevelMax

        {
            get
            {
                return _PowerLevelMax;
            }
            set
            {
                _PowerLevelMax = value;
                RaisePropertyChanged(nameof(PowerLevelMax));
                RaisePropertyChanged(nameof(PowerLevelRange));
                RaisePropertyChanged(nameof(PowerLevelMaxString));
                // Lowers PowerLevel to the new maximum; the PowerLevel setter then snaps that
                // value to the power grid.
                this.PowerLevel = Math.Min(value, this.PowerLevel);
            }
        }

        public string PowerLevelMaxString
        {
            get
            {
                return string.Format("{0} dBm", this.PowerLevelMax);
            }
        }

        /// <summary>
        /// Grid spacing used by both PowerLevel and PowerLevelOnGraph when they call SnapToStep.
        /// </summary>
        private double _PowerLevelStepSize;
        public double PowerLevelStepSize
        {
            get
            {
                return _PowerLevelStepSize;
            }
            set
            {
                _PowerLevelStepSize = value;
                RaisePropertyChanged(nameof(PowerLevelStepSize));
            }
        }

        public string PowerLevelRange
        {
            get
            {
                return GetRange(PowerLevelMin, PowerLevelMax, PowerLevelStepSize);
            }
        }
        #endregion

        #region RBW
        private double _RBWMin;
        public double RBWMin
        {
            get
            {
                return _RBWMin;
            }
            set
            {
                // The equality guard matters here because NumberOfPoints writes RBWMin on every
                // change. It stops the chain RBWMin → RBW → NumberOfPointsMax → NumberOfPoints →
                // RBWMin once the values stop moving.
                if (_RBWMin == value)
                {
                    return;
                }
                _RBWMin = value;
                RaisePropertyChanged(nameof(RBWMin));
                RaisePropertyChanged(nameof(RBWRange));
                // The RBW setter does no clamping of its own, so this line and the matching one in
                // RBWMax are what keep RBW inside its bounds.
                this.RBW = Math.Max(this.RBW, value);
            }
        }

        private double _RBWMax;
        public double RBWMax
        {
            get
            {
                return _RBWMax;
            }
            set
            {
                if (_RBWMax == value)
                {
                    return;
                }
                _RBWMax = value;
                RaisePropertyChanged(nameof(RBWMax));
                RaisePropertyChanged(nameof(RBWRange));
                // Lowering RBW here also runs the RBW setter, which asks the wrapper for a new
                // NumberOfPointsMax.
                this.RBW = Math.Min(value, this.RBW);
            }
        }

        public string RBWRange
        {
            get { return GetRange(RBWMin, RBWMax, RbwSteps); }
        }


        /// <summary>
        /// In this class RbwSteps only feeds the RBWRange text; RBW itself is not snapped to it.
        /// </summary>
        private double _RbwSteps;
        public double RbwSteps
        {
            get
            {
                return _RbwSteps;
            }
            set
            {
                _RbwSteps = value;
                RaisePropertyChanged(nameof(RbwSteps));
            }
        }

        #endregion

        #region NumberOfPoints

        private int _NumberOfPointsMin;
        public int NumberOfPointsMin
        {
            get
            {
                return _NumberOfPointsMin;
            }
            set
            {
                // This setter has no equality guard, unlike NumberOfPointsMax, so it raises its
                // notifications on every assignment.
                _NumberOfPointsMin = value;
                RaisePropertyChanged(nameof(NumberOfPointsMin));
                RaisePropertyChanged(nameof(NumberOfPointsRange));
                this.NumberOfPoints = Math.Max(value, this.NumberOfPoints);
            }
        }

        private int _NumberOfPointsMax;
        public int NumberOfPointsMax
        {
            get
            {
                return _NumberOfPointsMax;
            }
            set
            {
                // The guard keeps an unchanged maximum from re-clamping NumberOfPoints, which
                // would go on to call the wrapper again.
                if (_NumberOfPointsMax == value)
                {
                    return;
                }

                _NumberOfPointsMax = value;
                RaisePropertyChanged(nameof(NumberOfPointsMax));
                RaisePropertyChanged(nameof(NumberOfPointsRange));
                this.NumberOfPoints = Math.Min(value, this.NumberOfPoints);
            }
        }

        public string NumberOfPointsRange
        {
            // Point counts are whole numbers, so the range text uses a fixed step of 1.
            get { return GetRange(NumberOfPointsMin, NumberOfPointsMax, 1); }
        }


        #endregion

        #region NumberOfRecording
        private int _NumberOfRecordingMin;
        public int NumberOfRecordingMin
        {
            get
            {
                return _NumberOfRecordingMin;
            }
            set
            {
                // These recording bounds only feed the range text; NumOfRecordings is not checked
                // against them anywhere in this class.
                _NumberOfRecordingMin = value;
                RaisePropertyChanged(nameof(NumberOfRecordingMin));
                RaisePropertyChanged(nameof(NumberOfRecordingRange));
            }
        }
        private int _NumberOfRecordingMax;
        public int NumberOfRecordingMax
        {
            get
            {
                return _NumberOfRecordingMax;
            }
            set
            {
                _NumberOfRecordingMax = value;
                RaisePropertyChanged(nameof(NumberOfRecordingMax));
                RaisePropertyChanged(nameof(NumberOfRecordingRange));
            }
        }


        public string NumberOfRecordingRange
        {
            get { return GetRange(NumberOfRecordingMin, NumberOfRecordingMax, 1); }
        }
        #endregion

        /// <summary>
        /// Takes a dynamic value so that the int and double ranges can share one formatter.
        /// Negative numbers are wrapped in parentheses but keep their sign, e.g. -10 gives "(-10)".
        /// </summary>
        private string formatNumber(dynamic num)
        {
            return num >= 0 ? string.Format("{0}", num) : string.Format("({0})", num);
        }

        /// <summary>
        /// Example: a power range of -30 to 0 in steps of 1 gives "Range between (-30) to 0 in 1
        /// step size".
        /// </summary>
        private string GetRange(dynamic min, dynamic max, dynamic step)
        {
            string format = "Range between {0} to {1} in {2} step size";
            return string.Format(format, formatNumber(min), formatNumber(max), formatNumber(step));
        }
        #endregion

        #region Selection
        /// <summary>
        /// Created once in the constructor from PowerLevelMin and PowerLevelMax, after the limits
        /// have been loaded from the wrapper.
        /// </summary>
        private Telerik.Windows.Controls.SelectionRange<double> selection;

        public Telerik.Windows.Controls.SelectionRange<double> Selection
        {
            get
            {
                return selection;
            }
            set
            {

            }
        }
        #endregion

        #region Version
        public string Version
        {
            get
            {
                string productVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                return string.Format("VNAKit {0}", productVersion.Substring(0, productVersion.LastIndexOf('.')));
            }
        }

        public string SWVersionLabel
        {
            get { return string.Format("SW Version number {0}", Version); }
        }
        #endregion

        #region WriteFormat
        /// <summary>
        /// Derived from isCsv alone: if neither format flag is set, MAT format is reported.
        /// </summary>
        public WriteFormat WriteFormat
        {
            get
            {
                if (isCsv == false)
                {
                    return WriteFormat.VNAKIT_MAT_FORMAT;
                }
                else 
                {
                    return WriteFormat.VNAKIT_CSV_FORMAT;
                }
                }
                
        }


        private bool isCsv;
        public bool IsCsv
        {
            get
            {
                return isCsv;
            }
            set
            {
                // Setting this to true clears IsMat. Because IsMat only clears IsCsv when it is
                // itself set to true, the two setters do not call each other in a loop.
                isCsv = value;
                if (isCsv == true)
                {
                    IsMat = false;
                }
                RaisePropertyChanged(nameof(IsCsv));
            }
        }
        private bool isMat;
        public bool IsMat
        {
            get
            {
                return isMat;
            }
            set
            {
                // Mirrors IsCsv: only a true value clears the other flag.
                isMat = value;
                if (isMat == true)
                {
                    IsCsv = false;
                }
                RaisePropertyChanged(nameof(IsMat));
            }
        }

        private string outputPath;
        public string OutputPath
        {
            get
            {
                return outputPath;
            }
            set
            {
                outputPath = value;
                RaisePropertyChanged(nameof(OutputPath));
                // Run needs a non-empty path, so RunCommand is asked to re-check its can-execute
                // predicate.
                RunCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Config

        public string MinStartFreqString
        {
            // Appends the unit to the minimum, e.g. 10 becomes "10 MHz".
            get { return StartFreqMin + " MHz"; }
        }

        /// <summary>
        /// Returns the same value as StopFreqMax under another name.
        /// </summary>
        public double LimitStopFreqMax
        {
            get { return this.StopFreqMax; }
        }
        public string MaxStopFreqString
        {
            get { return StopFreqMax + " MHz"; }
        }

        #endregion

        #region public params

        /// <summary>
        /// Rounds to the nearest whole number of steps counted from minValue; the result is not
        /// clamped. Example: value 12.3, min 10, step 0.5 gives 4.6 steps, rounded to 5, so 12.5.
        /// Math.Round rounds halves to even, so 12.25 gives 4.5 steps, rounded to 4, so 12.0.
        /// </summary>
        static double SnapToStep(double value, double minValue, double stepSize)
        {

            var snapSteps = Math.Round((value - minValue) / stepSize);
            var roundToStep = minValue + stepSize * snapSteps;
            log.Debug(string.Format("SnapToStep(value:{0})=>{1}", value, roundToStep));

            return roundToStep;
        }

        private double _startFreq;
        public double StartFreq
        {
            get
            {
                return _startFreq;
            }
            set
            {
                // Example with min 10, max 6000 and step 1: 6000.7 snaps to 6001 and is then
                // clamped to 6000. There is no equality guard, so PropertyChanged is raised on
                // every assignment.
                var roundToStep = SnapToStep(value, StartFreqMin, FreqStepSize);

                // Snapped first, then clamped to [StartFreqMin, StartFreqMax], as StopFreq is.
                _startFreq = Math.Min(StartFreqMax, Math.Max(StartFreqMin, roundToStep));
                RaisePropertyChanged(nameof(StartFreq));
            }
        }

        private double _stopFreq;
        public double StopFreq
        {
            get
            {
                return _stopFreq;
            }
            set
            {
                // The grid starts at StopFreqMin, not StartFreqMin, so the two frequencies share a
                // step size but each has its own origin.
                var roundToStep = SnapToStep(value, StopFreqMin, FreqStepSize);

                _stopFreq = Math.Min(StopFreqMax, Math.Max(StopFreqMin, roundToStep));
                RaisePropertyChanged(nameof(StopFreq));
            }
        }
        private int _numberOfPoints;
        public int NumberOfPoints
        {
            get
            {
                return _numberOfPoints;
            }
            set
            {
                // The guard compares the raw incoming value before clamping, so a value that is
                // out of range is still clamped and notified.
                if (_numberOfPoints == value)
                {
                    return;
                }
                _numberOfPoints =  Math.Min(NumberOfPointsMax, Math.Max(NumberOfPointsMin, value));
                RaisePropertyChanged(nameof(NumberOfPoints));
                // Each accepted point count asks the wrapper for the smallest RBW it allows.
                // Through the RBWMin setter this may raise RBW, which in turn resets
                // NumberOfPointsMax.
                RBWMin = vnaKit.GetMinRbwKhz_ForNPoints(_numberOfPoints);
            }
        }

        private double _RBW;
        public double RBW
        {
            get
            {
                return _RBW;
            }
            set
            {
                 // The guard compares the exact value, so repeated assignments of the same value
                 // do not query the wrapper.
                 if (_RBW == value)
                {
                    return;
                }
                _RBW = value;
                RaisePropertyChanged(nameof(RBW));
                // RBW is stored without snapping or clamping, and the wrapper's point limit for it
                // may lower NumberOfPoints through the NumberOfPointsMax setter.
                NumberOfPointsMax = vnaKit.GetNMaxPoints_ForRbw(value);
            }
        }

        

        private double _powerLevel;
        public double PowerLevel
        {
            get
            {
                return _powerLevel;
            }
            set
            {
                // PowerLevel holds the snapped value, while PowerLevelOnGraph may hold a raw value
                // between steps.
                if (_powerLevel == value)
                {
                    return;
                }
                // Snapped but not clamped here; the power Min and Max setters are what keep it
                // within bounds.
                _powerLevel = SnapToStep(value, PowerLevelMin, PowerLevelStepSize);
                log.Debug(string.Format("PowerLevel: value: {0} => powerLevel: {1}", value, this.PowerLevel));

                // The graph value is written back only when it snaps to a different step. Example,
                // with min -30 and step 1: setting PowerLevel to -7.3 stores -7. If the graph is
                // at -12, which snaps to -12, the graph is set to -7. The graph setter then snaps
                // -7 to -7, which equals PowerLevel, so the recursion stops.
                var graphRoundToStep = SnapToStep(this.PowerLevelOnGraph, PowerLevelMin, PowerLevelStepSize);
                if(graphRoundToStep != _powerLevel)
                {
                    log.Debug(string.Format("PowerLevel: (graphRoundToStep ({0}) != _powerLevel({1})) = >Set PowerLevelOnGraph ({2}) ",graphRoundToStep, _powerLevel, _powerLevel));
                    PowerLevelOnGraph = _powerLevel;
                }
                RaisePropertyChanged(nameof(PowerLevel));
            }
        }

        private double _PowerLevelOnGraph;
        public double PowerLevelOnGraph
        {
            get
            {
                return _PowerLevelOnGraph;
            }
            set
            {
                // Changes from the graph are kept unsnapped, so a position such as -6.6 stays as
                // it is.
                if (_PowerLevelOnGraph == value)
                {
                    return;
                }
                _PowerLevelOnGraph = value;
                log.Debug(string.Format("PowerLevelOnGraph: value: {0}",value));

                // Example: graph -6.6 snaps to -7. If that differs from a PowerLevel of -5,
                // PowerLevel becomes -7. The PowerLevel setter then finds that the graph already
                // snaps to -7 and leaves the raw -6.6 unchanged.
                var graphRoundToStep = SnapToStep(value, PowerLevelMin, PowerLevelStepSize);
                if (graphRoundToStep != this.PowerLevel)
                {
                    log.Debug(string.Format("PowerLevelOnGraph: (graphRoundToStep ({0}) != PowerLevel({1})) = >Set PowerLevel ", graphRoundToStep, this.PowerLevel));
                    this.PowerLevel = graphRoundToStep;
                }

                RaisePropertyChanged(nameof(PowerLevelOnGraph));
            }
        }

        private bool isSinglePort;
        public bool IsSinglePort
        {
            get
            {
                return isSinglePort;
            }
            set
            {
                // Choosing single-port mode also selects port A as the transmitter. Setting it to
                // false leaves the port selection unchanged.
                isSinglePort = value;
                if (isSinglePort)
                {
                    IsPortA = true;

                }
                RaisePropertyChanged(nameof(IsSinglePort));
            }
        }

        private bool isDuelPort;
        public bool IsDuelPort
        {
            get
            {
                return isDuelPort;
            }
            set
            {
                isDuelPort = value;
                // ChangeTxPortCommand is asked to re-check its state; CreateSetting reads this
                // flag together with isPortB to choose the transmit port.
                ChangeTxPortCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(IsDuelPort));
            }
        }

        private bool isPortA;
        public bool IsPortA
        {
            get
            {
                return isPortA;
            }
            set
            {
                isPortA = value;
                RaisePropertyChanged(nameof(IsPortA));

                // Only a true value moves the indicators. Because of this, ChangeTxPort can set
                // the chosen port true before clearing the other without the indicators being
                // reset.
                if (value == true)
                {
                    PortAIndicator.SetActive(true);
                    PortBIndicator.SetActive(false);
                }

            }
        }


        private bool isPortB;
        public bool IsPortB
        {
            get
            {
                return isPortB;
            }
            set
            {
                isPortB = value;
                RaisePropertyChanged(nameof(IsPortB));
                // Mirrors IsPortA: only a true value switches PortBIndicator on and PortAIndicator
                // off.
                if (value == true)
                {
                    PortBIndicator.SetActive(true);
                    PortAIndicator.SetActive(false);
                }
            }
        }
        #endregion

        #region Misc

        int numOfRecordings;
        public int NumOfRecordings
        {
            get
            {
                return numOfRecordings;
            }
            set
            {
                // Stored in and restored from State; CreateSetting does not use it.
                numOfRecordings = value;
                RaisePropertyChanged(nameof(NumOfRecordings));
            }
        }

        private string errorMsg;
        public string ErrorMsg
        {
            get
            {
                return errorMsg;
            }
            set
            {
                // IsError is derived from this text, so it is raised as well. Init and Run assign
                // an empty string to clear a previous error.
                errorMsg = value;
                RaisePropertyChanged(nameof(ErrorMsg));
                RaisePropertyChanged(nameof(IsError));
            }
        }

        public bool IsError
        {
            get { return !string.IsNullOrEmpty(ErrorMsg); }
        }

        private bool enableLogger;
        public bool EnableLogger
        {
            get
            {
                return enableLogger;
            }
            set
            {
                enableLogger = value;
                // Resetting the log4net configuration removes its appenders, so calls to the class
                // logger produce no output until logging is configured again.
                if (enableLogger == false)
                {
                    LogManager.GetRepository().ResetConfiguration();
                }
                else
                {
                    // The reset comes first so that XmlConfigurator.Configure reloads the
                    // application's configuration instead of adding appenders on top of the
                    // current ones.
                    LogManager.GetRepository().ResetConfiguration();
                    XmlConfigurator.Configure();
                    // The wrapper writes its own log to DevLog.txt under the machine-wide common
                    // application data folder.
                    string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorrotor\\VNAKit", "DevLog.txt");

                    vnaKit.EnableLogger(logPath);
                    // If the device is already initialised, Init is called again after the
                    // wrapper's logger has been set.
                    if(InitIndicator.IsActive())
                    {
                        vnaKit.Init();
                    }
                }
               

                RaisePropertyChanged(nameof(EnableLogger));
            }
        }

        #endregion

        #region Configuration
        #region Port 1..6
        int port1;
        public int Port1
        {
            get
            {
                return port1;
            }
            set
            {
                port1 = value;
                // The group of Port1 to Port3 must hold distinct values, so a change to one port
                // raises all three. Bound controls then re-read the indexer for each of them,
                // which refreshes portsValidate before RunCommand re-checks its predicate.
                RaisePortsA();
            }
        }

        int port2;
        public int Port2
        {
            get
            {
                return port2;
            }
            set
            {
                port2 = value;
                RaisePortsA();
            }
        }

        int port3;
        public int Port3
        {
            get
            {
                return port3;
            }
            set
            {
                port3 = value;
                RaisePortsA();
            }
        }

        int port4;
        public int Port4
        {
            get
            {
                return port4;
            }
            set
            {
                port4 = value;
                // Port4 to Port6 form the second group, with the same refresh of all three ports
                // and RunCommand.
                RaisePortsB();
            }
        }

        int port5;
        public int Port5
        {
            get
            {
                return port5;
            }
            set
            {
                port5 = value;
                RaisePortsB();
            }
        }

        int port6;
        public int Port6
        {
            get
            {
                return port6;
            }
            set
            {
                port6 = value;
                RaisePortsB();
            }
        }
        #endregion
        #endregion

        #region VNAKIT_ENUM_COMMAND
        /// <summary>
        /// Each command wraps one private method. RunCommand, ShutDownCommand and SaveResultCommand
        /// also carry can-execute predicates that are re-checked through RaiseButtons and the
        /// property setters.
        /// </summary>
        public RelayCommand CloseWindowCommand { get; private set; }
        public RelayCommand InitCommand { get; private set; }
        public RelayCommand RunCommand { get; private set; }
        public RelayCommand ShutDownCommand { get; private set; }
        public RelayCommand OpenStateCommand { get; private set; }
        public RelayCommand SaveStateCommand { get; private set; }
        public RelayCommand SaveResultCommand { get; private set; }
        public RelayCommand UpdatePathResultCommand { get; private set; }
        public RelayCommand DorrotorLinkCommand { get; private set; }
        public RelayCommand RenvaTiaLinkCommand { get; private set; }
        public RelayCommand<string> ChangeTxPortCommand { get; private set; }

        #endregion

        /// <summary>
        /// One flag per port, where the index is the port number minus 1. The flags start true and
        /// are written only by ValidatePort, so they change only when the indexer is read.
        /// </summary>
        bool[] portsValidate = { true, true, true, true, true, true };
        /// <summary>
        /// Active once Init succeeds and cleared by ShutDown; RunCommand and ShutDownCommand depend
        /// on it, and EnableLogger checks it.
        /// </summary>
        public IndicatorViewModel InitIndicator { get; private set; } = new IndicatorViewModel();
        public IndicatorViewModel PortAIndicator { get; private set; } = new IndicatorViewModel();
        public IndicatorViewModel PortBIndicator { get; private set; } = new IndicatorViewModel();

        #region ctor
        /// <summary>
        /// The commands must exist before UpdateState runs, because the OutputPath, IsDuelPort and
        /// port setters call RaiseCanExecuteChanged on them.
        /// </summary>
        public MainViewModel()
        {
            log.Info("ctor MainViewModel");

            log.Info("Create VNAKit ");
            vnaKit = new VNAKitWrapper();

            CloseWindowCommand = new RelayCommand(() =>
            {
                OnClosed();
            });
            InitCommand = new RelayCommand(() =>
            {
                Init();
            });
            RunCommand = new RelayCommand(() =>
            {
                Run();
            }, () => { return InitIndicator.IsActive() && IsValidateConfiguration(); });
            ShutDownCommand = new RelayCommand(() =>
            {
                ShutDown();

            }, () => { return InitIndicator.IsActive(); }
            );

            OpenStateCommand = new RelayCommand(() =>
            {
                OpenState();
            });
            SaveStateCommand = new RelayCommand(() =>
            {
                SaveState();
            });
            SaveResultCommand = new RelayCommand(() =>
            {
                SaveResultData();
            }, () => { return IsRun; });

            UpdatePathResultCommand = new RelayCommand(() =>
            {
                this.ChoosePathResult();
            }, () => { return true; });

            DorrotorLinkCommand = new RelayCommand(() =>
            {
                Process.Start("https://dorrotor.example");
            }, () => { return true; });

            RenvaTiaLinkCommand = new RelayCommand(() =>
            {
                Process.Start("https://www.renvatia.example");
            }, () => { return true; });

            // The true argument is MvvmLight's keepTargetAlive flag. No predicate is passed, so
            // the command can always execute.
            ChangeTxPortCommand = new RelayCommand<string>((portName) =>
           {
               ChangeTxPort(portName);
           }, true);


            try
            {
                log.Info("config params");
                // Only the Defaults object of the embedded JSON is used. It supplies the optional
                // recording limits and is also passed to the State constructor.
                dynamic config_params = ((dynamic)JsonConvert.DeserializeObject(Properties.Resources.config_params)).Defaults;
                // Limits are loaded before the defaults, so that UpdateState's setters snap and
                // clamp the defaults against the device's limits.
                UpdateMinMaxParams(config_params);
                UpdateState(new State(config_params));

                selection = new Telerik.Windows.Controls.SelectionRange<double>(PowerLevelMin, PowerLevelMax);
            }
            catch (Exception e)
            {
                // Any failure while loading the configuration is shown through ErrorMsg instead of
                // stopping construction; selection then stays null.
                WriteError(e.Message);
            }

        }
        #endregion
        /// <summary>
        /// Runs the wrapper's shutdown when the window's close command fires.
        /// </summary>
        private void OnClosed()
        {
            vnaKit.Shutdown();
        }

        private void ChangeTxPort(string portName)
        {
            // Any other name, including null, selects port B.
            if (portName == "portA")
            {
                IsPortA = true;
                IsPortB = false;
            }
            else
            {
                IsPortB = true;
                IsPortA = false;
            }
        }

        private void UpdateMinMaxParams(dynamic config_params)
        {
            log.Debug("update min max");
            // The recording limits are optional in the JSON; when they are missing, both stay at
            // 0.
            if (config_params.number_of_recordings != null)
            {
                this.NumberOfRecordingMin = Convert.ToInt32(config_params.number_of_recordings.min);
                this.NumberOfRecordingMax = Convert.ToInt32(config_params.number_of_recordings.max);
            }

            // The same frequency limits are given to both StartFreq and StopFreq.
            var freqLimits = vnaKit.GetFrequencyLimits();
            this.StartFreqMin = freqLimits.min_MHz;
            this.StartFreqMax = freqLimits.max_MHz;
            this.StopFreqMin = freqLimits.min_MHz;
            this.StopFreqMax = freqLimits.max_MHz;
            this.FreqStepSize = freqLimits.step_MHz;

            this.NumberOfPointsMin = freqLimits.nPointsMin;
            this.NumberOfPointsMax = freqLimits.nPointsMax;

            var powerLimits = vnaKit.GetPowerLimits();
            this.PowerLevelMin = powerLimits.min_dbm;
            this.PowerLevelMax = powerLimits.max_dbm;
            this.PowerLevelStepSize = powerLimits.step_dbm;


            var rbwLimits = vnaKit.GetRbwLimits();
            this.RBWMin = rbwLimits.min_KHz;
            this.RBWMax = rbwLimits.max_KHz;
            this.RbwSteps = rbwLimits.step_KHz;


            // After all the static limits are set, the two dependent limits are derived again from
            // the current point count and RBW through the wrapper.
            this.RBWMin = vnaKit.GetMinRbwKhz_ForNPoints(NumberOfPoints);
            this.NumberOfPointsMax = vnaKit.GetNMaxPoints_ForRbw(this.RBW);

        }


        private void ChoosePathResult()
        {
            // Opens a folder picker; if the user cancels, OutputPath keeps its previous value.
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                this.OutputPath = dialog.FileName;
            }
        }

        private void Init()
        {
            try
            {
                this.ErrorMsg = "";
                log.Info("Init start");

                // The wrapper is pointed at a configuration file name before Init is called.
                vnaKit.SetConfigFile(".config");

                VNAKIT_RESULT result = vnaKit.Init();
                if (result != VNAKIT_RESULT.VNAKIT_SUCCESS)
                {
                    // A result other than success is turned into an exception, so the catch below
                    // reports it and InitIndicator stays inactive.
                    throw (new Exception("Init Error: " + result.ToString()));
                }

                // Only after a successful Init do Run and ShutDown become available, through
                // RaiseButtons.
                InitIndicator.SetActive(true);
                RaiseButtons();
                log.Info("Init end");
            }
            catch (Exception e)
            {
                WriteError(e.Message);
            }
        }
        /// <summary>
        /// Raised by Run, which does not touch the device itself.
        /// </summary>
        public event EventHandler OpenProgressBarRequest;
        private void Run()
        {
            ErrorMsg = "";
            log.Info("Run start");
            this.OpenProgressBarRequest?.Invoke(this, EventArgs.Empty);
            this.IsRun = true;
            // IsRun has just become true, so Save Result is re-checked and becomes available.
            SaveResultCommand.RaiseCanExecuteChanged();

            log.Info("Run end");
        }

        private void ShutDown()
        {
            try
            {
                log.Info("Shut down start");
                vnaKit.Shutdown();

                // The indicator is cleared only if the wrapper's Shutdown does not throw.
                InitIndicator.SetActive(false);
                RaiseButtons();
                log.Info("Shut down end");
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
            }
        }

        private void SaveState()
        {
            try
            {
                // A filter index of 1 is one-based, so "*.state" is preselected. A null return
                // means the user cancelled and nothing is written.
                var saveFileDialog = SaveStateDialog("state files (*.state)|*.state|All files (*.*)|*.*", 1);

                if (saveFileDialog != null)
                {
                    var state = CreateState();
                    // The State returned by CreateState is serialised with Json.NET and written
                    // over any existing file.
                    var json = JsonConvert.SerializeObject(state);
                    File.WriteAllText(saveFileDialog.FileName, json);
                }
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
            }
        }

        private void OpenState()
        {
            try
            {
                var openFileDialog = OpenStateDialog("state files (*.state)|*.state|All files (*.*)|*.*", 1);

                if (openFileDialog != null)
                {
                    using (StreamReader sr = new StreamReader(openFileDialog.FileName))
                    {
                        var json = sr.ReadToEnd();
                        // The loaded values go through UpdateState and its setters, so they are
                        // snapped and clamped to the limits currently in force.
                        var state = JsonConvert.DeserializeObject<State>(json);
                        UpdateState(state);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
            }
        }

        private void SaveResultData()
        {
            try
            {
                // The file filter is chosen from IsMat, while the format passed to the wrapper
                // comes from the WriteFormat property.
                string filter = IsMat ? "m files (*.m)|*.m|All files (*.*)|*.*" : "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                var saveFileDialog = SaveStateDialog(filter, 1);

                if (saveFileDialog != null)
                {
                    var result = vnaKit.WriteRecording(saveFileDialog.FileName, this.WriteFormat);
                    // A result other than success becomes an exception whose message appears in
                    // ErrorMsg.
                    if (result != VNAKIT_RESULT.VNAKIT_SUCCESS)
                        throw new Exception("WriteRecording error:" + result);
                }
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
            }
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so comparing it with true treats both cancel and
        /// null as no choice, and the method returns null.
        /// </summary>
        private Microsoft.Win32.SaveFileDialog SaveStateDialog(string filter, int filterIndex)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = filterIndex;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog;
            }

            return null;
        }

        /// <summary>
        /// Returns the dialog only when the user confirms a file, and null otherwise.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog OpenStateDialog(string filter, int filterIndex)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = filter;
            openFileDialog.FilterIndex = filterIndex;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog;
            }

            return null;
        }

        /// <summary>
        /// Builds the device's recording settings from the current property values and logs each of
        /// them at debug level.
        /// </summary>
        public RecordingSettings CreateSetting()
        {
            log.Debug(string.Format(" freqStartMHz = {0}", this.StartFreq));
            log.Debug(string.Format(" freqStopMHz = {0}", this.StopFreq));
            log.Debug(string.Format(" numFreqPoints = {0}", this.NumberOfPoints));
            log.Debug(string.Format(" rbw_khz = {0}", this.RBW));

            Mode mode = this.IsSinglePort ? Mode.VNAKIT_MODE_ONE_PORT : Mode.VNAKIT_MODE_TWO_PORTS;
            log.Debug(string.Format(" mode = {0}", mode));

            // Port6 is used only when port B is selected and dual-port mode is on; in every other
            // case Port3 is used. Example: with isPortB true but IsDuelPort false, Port3 is used.
            int txTr = isPortB && this.IsDuelPort ? this.Port6 : this.Port3;
            log.Debug(string.Format(" txTr = {0}", txTr));

            log.Debug(string.Format(" outputPower_dbm = {0}", this.PowerLevel));

            return new RecordingSettings
            {
                freqRange = new FrequencyRange
                {
                    freqStartMHz = this.StartFreq,
                    freqStopMHz = this.StopFreq,
                    numFreqPoints = this.NumberOfPoints
                },
                rbw_khz = this.RBW,
                mode = mode,
                txTr = txTr,
                outputPower_dbm = this.PowerLevel
            };
        }

        /// <summary>
        /// Re-checks the three commands whose availability follows the initialisation state.
        /// </summary>
        private void RaiseButtons()
        {
            InitCommand.RaiseCanExecuteChanged();
            RunCommand.RaiseCanExecuteChanged();
            ShutDownCommand.RaiseCanExecuteChanged();
        }       

        public void UpdateOutputFormat(RenvaTia.Wrapper.WriteFormat type)
        {
            // IsCsv is set first. For a CSV format, IsMat is then set false; for a MAT format,
            // IsMat is set true, which clears IsCsv. For any other value both flags end up false.
            IsCsv = (type == RenvaTia.Wrapper.WriteFormat.VNAKIT_CSV_FORMAT);
            IsMat = (type == RenvaTia.Wrapper.WriteFormat.VNAKIT_MAT_FORMAT);
        }
        private void UpdateState(State state)
        {
            // Each value goes through its public setter, so the snapping, clamping and dependent
            // limits all apply. The limits therefore have to be loaded before this method is
            // called.
            UpdateOutputFormat(state.writeFormat);
            this.OutputPath = state.outputPath;
            this.StartFreq = state.startFreq;
            this.StopFreq = state.stopFreq;
            // RBW is set before NumberOfPoints, so the point count is clamped against the
            // NumberOfPointsMax of the state's own RBW; it then narrows RBWMin as before.
            this.RBW = state.RBW;
            this.NumberOfPoints = state.numOfPoints;
            this.PowerLevel = state.powerLevel;
            // A numOfPorts value other than 1 or 2 leaves both mode flags false.
            this.IsSinglePort = state.numOfPorts == 1;
            this.IsDuelPort = state.numOfPorts == 2;
            // The IsSinglePort setter may already have selected port A; the transmit port stored
            // in the state is applied after it.
            this.IsPortA = state.txPort == 1;
            this.IsPortB = state.txPort == 2;
            this.NumOfRecordings = state.numOfRecording;
            // Setting EnableLogger here reconfigures logging and, when the device is active,
            // re-runs Init.
            this.EnableLogger = state.enablLogger;
            // The state must hold at least six port numbers; they are assigned in the same order
            // in which CreateState writes them.
            this.Port1 = state.Ports[0];
            this.Port2 = state.Ports[1];
            this.Port3 = state.Ports[2];
            this.Port4 = state.Ports[3];
            this.Port5 = state.Ports[4];
            this.Port6 = state.Ports[5];
        }
        /// <summary>
        /// Mirrors UpdateState. Any state that is not dual-port is saved as one port, and any
        /// transmit port other than B is saved as 1.
        /// </summary>
        private object CreateState()
        {
            State state = new State();
            state.writeFormat = this.WriteFormat;
            state.outputPath = this.OutputPath;
            state.startFreq = this.StartFreq;
            state.stopFreq = this.StopFreq;
            state.numOfPoints = this.NumberOfPoints;
            state.RBW = this.RBW;
            state.powerLevel = this.PowerLevel;
            state.numOfPorts = this.IsDuelPort ? 2 : 1;
            state.txPort = this.IsPortB ? 2 : 1;
            state.numOfRecording = this.NumOfRecordings;
            state.enablLogger = this.EnableLogger;
            state.Ports = new int[] { Port1, Port2, Port3, Port4, Port5, Port6 };
            return state;
        }
        private bool IsValidateConfiguration()
        {
            if (!String.IsNullOrEmpty(OutputPath))
            {
                // Run is allowed only when an output path is set and all six port flags recorded
                // by ValidatePort are true.
                return portsValidate.All((p) => { return p; });
            }
            return false;
        }

        private void RaisePortsA()
        {
            RaisePropertyChanged(nameof(Port1));
            RaisePropertyChanged(nameof(Port2));
            RaisePropertyChanged(nameof(Port3));

            // Port edits can change validity, so RunCommand is asked to re-check its predicate.
            RunCommand.RaiseCanExecuteChanged();
        }

        private void RaisePortsB()
        {
            RaisePropertyChanged(nameof(Port4));
            RaisePropertyChanged(nameof(Port5));
            RaisePropertyChanged(nameof(Port6));

            RunCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Logs the message as an error and shows it through ErrorMsg, which also sets IsError.
        /// </summary>
        public void WriteError(string err)
        {
            log.Error(err);
            this.ErrorMsg = err;
        }

        /// <summary>
        /// indexPort is one-based. The range is checked before duplicates, and each outcome updates
        /// the port's flag before returning. Example: Port2 = 3 with Port1 = 3 gives "Multiple
        /// value" and clears flag 1; Port5 = 7 gives "Must be between 4 and 6".
        /// </summary>
        public string ValidatePort(int indexPort, int curPort, int min, int max, params int[] OthersPorts)
        {

            if (curPort < min || curPort > max)
            {
                portsValidate[indexPort - 1] = false;
                return string.Format("Must be between {0} and {1}", min, max);
            }

            foreach (int port in OthersPorts)
            {
                if (curPort == port)
                {
                    portsValidate[indexPort - 1] = false;
                    return "Multiple value";
                }
            }
            portsValidate[indexPort - 1] = true;
            // An empty string tells the binding that the port has no error.
            return string.Empty;
        }

        #region IDataErrorInfo
        public string Error
        {
            // No object-level error is reported; all errors are reported per property through the
            // indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Ports 1 to 3 must be in the range 1–3 and ports 4 to 6 in the range 4–6, with no
                // duplicates inside each group. Any other property name reports no error.
                switch (columnName)
                {
                    case "Port1": return ValidatePort(1, Port1, 1, 3, Port2, Port3);
                    case "Port2": return ValidatePort(2, Port2, 1, 3, Port1, Port3);
                    case "Port3": return ValidatePort(3, Port3, 1, 3, Port1, Port2);
                    case "Port4": return ValidatePort(4, Port4, 4, 6, Port5, Port6);
                    case "Port5": return ValidatePort(5, Port5, 4, 6, Port4, Port6);
                    case "Port6": return ValidatePort(6, Port6, 4, 6, Port5, Port4);
                    default:
                        return string.Empty;
                }
            }
        }
        #endregion

    }
}
