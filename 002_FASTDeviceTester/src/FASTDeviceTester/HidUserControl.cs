using System.Windows.Controls;
using FastControl;

namespace FASTDeviceTester
{
    /// <summary>
    /// Base of the controls that show one HID input (axis, button, hat) or a device's events.
    /// </summary>
    public class HidUserControl : UserControl
    {
        private bool _recordSelected;
        private int _value;

        public HidUserControl()
        {
            CanRecord = true;
        }

        /// <summary>
        /// The capability the control shows.
        /// </summary>
        public object HidAssociatedData { get; set; }

        /// <summary>
        /// False for display-only controls, whose values are still logged but never recorded.
        /// </summary>
        public bool CanRecord { get; set; }

        /// <summary>
        /// True when the user chose to record this control to the log file.
        /// </summary>
        public virtual bool RecordSelected
        {
            get { return _recordSelected && CanRecord; }
            set { _recordSelected = value; }
        }

        /// <summary>
        /// Takes the value when it differs from the last one taken (0 at start, as the controls
        /// show) and returns true; a repeated value returns false.
        /// </summary>
        public virtual bool UpdateValue(DeviceInputValue value)
        {
            if (value.value == _value)
            {
                return false;
            }
            _value = value.value;
            return true;
        }
    }
}
