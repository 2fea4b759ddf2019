/*
 * Holds one reported control value, both raw and scaled, with the time it was recorded. A value is
 * built empty, from a native DeviceValuesStructure, or by copying another value. ToString renders
 * it as a "name,value,time" line. The keyboard subclass replaces the button name with one looked
 * up through TmHidRaw.
 */
using System;


namespace FastControl
{
    /// <summary>
    /// Inherits page, usage and control number identity from DeviceHidEntry and adds the reading
    /// and its timestamp.
    /// </summary>
    public class DeviceInputValue : DeviceHidEntry, IComparable<DeviceInputValue>
    {
        public int value;
        public int scaledValue;
        /// <summary>
        /// Local clock time, unless the caller supplies the timestamp.
        /// </summary>
        public DateTime eventTime;

        /// <summary>
        /// Builds a zeroed entry stamped with the local time at construction.
        /// </summary>
        public DeviceInputValue()
        {
            eventTime = DateTime.Now;
            usage = 0;
            usagePage = 0;
            value = 0;
            scaledValue = 0;
            ControlNo = 0;
        }

        public DeviceInputValue(DeviceValuesStructure devSt)
        {
            eventTime = DateTime.Now;
            usage = devSt.usage;
            usagePage = devSt.usagePage;
            value = devSt.value;
            scaledValue = devSt.scaledValue;
            ControlNo = devSt.ControlNo;

        }

        /// <summary>
        /// Uses the caller's timestamp, so values built in one pass can carry the same time.
        /// </summary>
        public DeviceInputValue(DeviceValuesStructure devSt, System.DateTime  crtTime)
        {
            eventTime = crtTime; 
            usage = devSt.usage;
            usagePage = devSt.usagePage;
            value = devSt.value;
            scaledValue = devSt.scaledValue;
            ControlNo = devSt.ControlNo;

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// When compared as DeviceInputValue, entries order by raw value only, e.g. 10 before 200,
        /// regardless of page or usage.
        /// </summary>
        public int CompareTo(DeviceInputValue other)
        {
            return value.CompareTo(other.value);
        }

        /// <summary>
        /// Buttons get a "Button" prefix on the base name, e.g. usage 3 gives "Button3". Every
        /// other control keeps the base name.
        /// </summary>
        public virtual string StrName
        {
            get
            {
                if (IsButton)
                {
                    return "Button" + base.ToString();
                }
                return base.ToString();
            }
        }
        
        public string StrValue
        {
            get
            {
                return value.ToString();
            }
        }

        public string StrTime
        {
            get
            {
                // The hour has at least one digit, so hour 0 prints "0". Minutes, seconds and
                // milliseconds are zero-padded, for example 9:05:07.042.
                string ret = string.Format("{0:0}:{1:00}:{2:00}.{3:000}",
                    this.eventTime.Hour, 
                    this.eventTime.Minute,
                    this.eventTime.Second,
                    this.eventTime.Millisecond);
                return ret;
            }
        }



        /// <summary>
        /// Example: button usage 3 with value 1 recorded at 9:05:07.042 gives
        /// "Button3,1,9:05:07.042".
        /// </summary>
        public override string ToString()
        {
            return StrName + "," + StrValue + "," + StrTime;
        }
    }

    /// <summary>
    /// Copies every field of an existing value, timestamp included, so only the naming changes.
    /// </summary>
    public class KeyboardInputValue : DeviceInputValue
    {
        public KeyboardInputValue(DeviceInputValue val)
        {
            eventTime = val.eventTime;
            usage = val.usage;
            usagePage = val.usagePage;
            value = val.value;
            scaledValue = val.scaledValue;
            ControlNo = val.ControlNo;
        }

        /// <summary>
        /// Keyboard buttons are named by the native library from the usage number, and a failed
        /// lookup gives an empty name. Non-button entries keep the base name.
        /// </summary>
        public override string StrName
        {
            get 
            {
                if (IsButton)
                {
                    return TmHidRaw.TmHRDirectInputGetVirtualKeyboardBtnsNameEx(usage);
                }
               return base.StrName;
            }
        }
    }

}
