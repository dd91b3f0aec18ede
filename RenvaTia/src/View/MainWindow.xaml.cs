using RenvaTia.ViewModel;
using System.Windows;

namespace RenvaTia.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var main = (MainViewModel)DataContext;
            // A new progress view model per run, so a run still finishing its sweep after Abort keeps its own flag.
            main.OpenProgressBarRequest += (s, e) => new ProgressBarWindow(new ProgressBarViewModel(main)) { Owner = this }.ShowDialog();
            Closed += (s, e) => main.CloseWindowCommand.Execute(null);
        }
    }
}
