using FastControl;

namespace FASTDeviceTester
{
    /// <summary>
    /// One line of the events table: the event name, its value and its time.
    /// </summary>
    public class HidEvent
    {
        public HidEvent(string strEvent, string strValue, string strTime)
        {
            Event = strEvent;
            Value = strValue;
            TimeMs = strTime;
        }

        public HidEvent(string strEvent, string strValue, uint uTime)
            : this(strEvent, strValue, uTime.ToString())
        {
        }

        public HidEvent(DeviceInputValue inputValue)
            : this(inputValue.StrName, inputValue.StrValue, inputValue.StrTime)
        {
        }

        public string Event { get; private set; }

        public string Value { get; private set; }

        public string TimeMs { get; private set; }
    }
}
