using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace RenvaTia.ViewModel {
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator() {
            // Logging is configured before any view model exists, since SimpleIoc builds them only
            // on first request.
            log4net.Config.XmlConfigurator.Configure();

            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ProgressBarViewModel>();
        }

        public MainViewModel Main {
            get {
                // SimpleIoc hands back one shared instance per type, so every binding sees the
                // same view model.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public ProgressBarViewModel ProgressBar {
            get {
                return ServiceLocator.Current.GetInstance<ProgressBarViewModel>();
            }
        }

        public static void Cleanup() {
        }
    }
}
