using RenvaTia.ViewModel;
using System;
using System.Windows;

namespace RenvaTia.View
{
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow(ProgressBarViewModel progressBar)
        {
            InitializeComponent();
            DataContext = progressBar;
            EventHandler close = (s, e) => Close();
            progressBar.CloseRequest += close;
            // Abort closes the window while the run finishes its sweep and asks to close again.
            Closed += (s, e) => progressBar.CloseRequest -= close;
            Loaded += (s, e) => progressBar.InitWindowCommand.Execute(null);
        }
    }
}
