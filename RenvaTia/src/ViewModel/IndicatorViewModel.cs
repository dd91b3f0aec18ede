using GalaSoft.MvvmLight;

namespace RenvaTia.ViewModel
{
    /// <summary>
    /// On/off state shown beside Init and the Tx port buttons; Active is what a window binds.
    /// </summary>
    public class IndicatorViewModel : ViewModelBase
    {
        private bool active;
        public bool Active
        {
            get
            {
                return active;
            }
        }

        public void SetActive(bool isActive)
        {
            active = isActive;
            RaisePropertyChanged(nameof(Active));
        }

        public bool IsActive()
        {
            return active;
        }
    }
}
