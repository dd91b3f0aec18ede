/*
 * Runs a recording session on a background task and reports its progress to a bound window.
 * InitWindowCommand starts Run, which applies the main view model's settings to vnaKit, then
 * records and writes NumOfRecordings recordings, then puts the device into standby. The IsAbort
 * field is shared between the UI thread and that task. Abort sets it and asks for the window to
 * close, and the loop reads it after each written recording. Any result other than success throws,
 * is reported through MainVM.WriteError and ends in Abort.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using RenvaTia.Wrapper;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace RenvaTia.ViewModel
{
    public class ProgressBarViewModel : ViewModelBase
    {
        static readonly ILog log = LogManager.GetLogger("ProgressBarViewModel");
        public event EventHandler CloseRequest;
        private MainViewModel MainVM;
        private int progressBarValue;
        /// <summary>
        /// Abort sets this from any thread, and the Run loop reads it only after a recording has
        /// been written, so an abort lets the current iteration finish.
        /// </summary>
        private bool IsAbort;
        private string _Status;
        public int ProgressBarValue
        {
            get
            {
                return progressBarValue;
            }
            set
            {
                progressBarValue = value;
                RaisePropertyChanged("ProgressBarValue");
            }
        }
        public RelayCommand AbortCommand { get; set; }
        public RelayCommand InitWindowCommand { get; set; }

        public ProgressBarViewModel(MainViewModel mainVM)
        {
            log.Info("ctor ProgressBarViewModel");
            IsAbort = false;
            MainVM = mainVM; AbortCommand = new RelayCommand(() => { Abort(); }, () => true);
            InitWindowCommand = new RelayCommand(() =>
            {
                // Each run starts unaborted, so an earlier Abort doesn't stop this one.
                IsAbort = false;
                var runProg = new Task(() =>
                  Run(ref IsAbort)
                );
                runProg.Start();
            });
        }


        /// <summary>
        /// Runs on the task that InitWindowCommand starts, so the property setters here raise their
        /// change notifications from that task's thread. Applying settings moves the bar to 30, and
        /// the recordings fill the remaining 70.
        /// </summary>
        private void Run(ref bool isAbort)
        {
            try
            {
                log.Info("start progress bar run");
                ProgressBarValue = 30;
                log.Info("ApplySettings");
                Status = "Applying Settings...";
                var ret = MainVM.vnaKit.ApplySettings(MainVM.CreateSetting());
                if (ret != VNAKIT_RESULT.VNAKIT_SUCCESS)
                    throw new Exception("ApplySettings error:" + ret);
                for (int i = 0; i < MainVM.NumOfRecordings; i++)
                {
                    log.Info($"Iteration {i}: Recored");
                    Status = "Recording...";
                    ret = MainVM.vnaKit.Record();
                    if (ret != VNAKIT_RESULT.VNAKIT_SUCCESS)
                        throw new Exception("Recored error:" + ret);

                    log.Info($"WriteRecording({MainVM.OutputPath},{MainVM.WriteFormat})");
                    ret = MainVM.vnaKit.WriteRecording(MainVM.OutputPath, MainVM.WriteFormat);
                    if (ret != VNAKIT_RESULT.VNAKIT_SUCCESS)
                        throw new Exception("WriteRecording error:" + ret);
                    // Breaking out still falls through to setting 100, entering standby mode and
                    // Close below.
                    if (IsAbort)
                        break;

                    // Uses integer arithmetic: with 4 recordings, iteration 0 gives 30 + 70 / 4 =
                    // 47 and iteration 3 gives 30 + 280 / 4 = 100. With zero recordings the loop
                    // is skipped and the bar goes straight to 100.
                    ProgressBarValue = 30 + ((i + 1) * 70 / MainVM.NumOfRecordings);
                }
                ProgressBarValue = 100;
                ret = MainVM.vnaKit.EnterStandbyMode();
                if (ret != VNAKIT_RESULT.VNAKIT_SUCCESS)
                    throw new Exception("Enter to standby mode failed:" + ret);

                log.Info("End progress bar run");
                Close();
            }
            catch (Exception e)
            {
                MainVM.WriteError(e.Message);
                Abort();
            }
        }

        public string Status
        {
            get { return _Status; } set { _Status = value; RaisePropertyChanged("Status"); }
        }
        public void Abort()
        {
            IsAbort = true;
            Close();
        }

        /// <summary>
        /// The event is raised asynchronously on the application's UI dispatcher rather than on the
        /// worker task, because handlers may act on the window.
        /// </summary>
        private void Close()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                CloseRequest?.Invoke(this, EventArgs.Empty);
            }));
        }
    }
}
