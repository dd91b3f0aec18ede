/*
 * Holds a number bounded by Min and Max for a spin control. The Up and Down commands step it by 1,
 * and an optional callback runs after every assignment to Value. An out-of-range assignment is
 * stored and announced, then rejected by throwing after the callback has run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace RenvaTia.ViewModel
{
    public class SpinControlViewModel : ViewModelBase
    {
        private double Min;
        private double Max;
        private double _value;
        private Action UpdateProperty;
        public bool IsValid
        {
            get
            {
                if (_value >= Min && _value <= Max)
                    return true;
                return false;
            }
        }
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The value is stored and announced before it is checked, so an out-of-range value
                // stays in _value and the callback sees it. For example, with Min 0 and Max 10,
                // setting 12 leaves Value at 12 and IsValid false.
                _value = value;

                RaisePropertyChanged(nameof(Value));
                if (!IsValid)
                {
                    UpdateProperty?.Invoke();
                    throw new Exception($"Must be between {Min} and {Max}");
                }
                UpdateProperty?.Invoke();
            }
        }

        public RelayCommand UpCommand { get; set; }
        public RelayCommand DownCommand { get; set; }

        public void Up()
        {
            // Steps only when the result stays at or below Max, so a press at the upper edge does
            // nothing instead of throwing.
            if (Value + 1 <= Max)
            {
                Value += 1;
            }
        }

        private void Down()
        {
            if (Value - 1 >= Min)
            {
                Value -= 1;
            }
        }

        public SpinControlViewModel(double val, double min, double max, Action updateProperty = null)
        {
            if (updateProperty != null)
            {
                this.UpdateProperty = updateProperty;
            }
            // Bounds are set before Value so that the setter's check uses them. An initial val
            // outside them makes this constructor throw.
            Min = min;
            Max = max;
            Value = val;
            UpCommand = new RelayCommand(() => { Up(); }, () => true);
            DownCommand = new RelayCommand(() => { Down(); }, () => true);

        }
    }
}
