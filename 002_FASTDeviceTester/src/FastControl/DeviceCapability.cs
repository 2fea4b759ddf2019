/*
 * Wraps one native capability record for a HID control. The constructor copies the usage, page,
 * absolute flag, value range and control number from a DeviceCapabilityStructure, and ToStringFull
 * formats them as a one-line description. Identity, hashing and ordering all come from the
 * DeviceHidEntry base, so two capabilities with the same page, usage and control number hash and
 * sort alike whatever their ranges.
 */
using System;

namespace FastControl
{
    public class DeviceCapability : DeviceHidEntry, IComparable<DeviceCapability>
    {
        /// <summary>
        /// Copied from the native structure.
        /// </summary>
        public byte bAbsolute;
        /// <summary>
        /// Range of raw values the control reports, copied unchanged from the native record.
        /// </summary>
        public Int64 ValueMin;
        public Int64 ValueMax;

        public DeviceCapability(DeviceCapabilityStructure devSt)
        {
            this.usage = devSt.usage;
            this.usagePage = devSt.usagePage;
            this.bAbsolute = devSt.bAbsolute;
            this.ValueMin = devSt.ValueMin;
            this.ValueMax = devSt.ValueMax;
            this.ControlNo = devSt.ControlNo;

            switch ((UsagePage)this.usagePage)
            {
                case UsagePage.GENERIC:
                    {
                        break;
                    }
                case UsagePage.SIMULATION:
                    {
    
                        break;
                    }
                case UsagePage.VR:
                    {
                        break;
                    }
                case UsagePage.SPORT:
                    {
                        break;
                    }
                case UsagePage.GAME:
                    {
                    
                        break;
                    }
            }
        }

        public string ToStringFull()
        {
            string ret;
            try
            {
                // A page that is not a named UsagePage member prints as its decimal number.
                ret = " " + (UsagePage)usagePage + " ";
            }
            catch (Exception)
            {
                ret = " UsagePage" + usagePage.ToString() + " ";
            }
       

            string rets;
            UsagePage ups;
            try
            {
                ups = (UsagePage)usagePage;
                // Pages with their own usage enum print the usage name, and buttons print their
                // number, e.g. usage 3 gives " Button3 ". Any other page throws into the catch
                // below, which prints " Usage:" followed by the number.
                switch (ups)
                {
                    case UsagePage.GENERIC:
                        rets = " " + (UsageGeneric)usage + " ";
                        break;
                    case UsagePage.SIMULATION:
                        rets = " " + (UsageSimulation)usage + " ";
                        break;
                    case UsagePage.BUTTON:
                        rets = " Button" + usage + " ";
                        break;
                    case UsagePage.GAME:
                        rets = " " + (UsageGame)usage + " ";
                        break;
                    default:
                        throw new Exception();
                }
            }
            catch (Exception)
            {
                rets = " Usage:" + usage.ToString() + " ";
            }


            // Example: a generic X axis with absolute flag 1 and range 0 to 1023 gives " GENERIC
            // X  absolute:1 min:0 max:1023", with the byte flag printed as a number.
            return ret + rets +
                " absolute:" + bAbsolute +
                " min:" + ValueMin +
                " max:" + ValueMax;
        }

        /// <summary>
        /// Hashing uses only page, usage and control number from the base, so the range and the
        /// absolute flag play no part.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Orders capabilities like any entry: by page, then usage, then control number.
        /// </summary>
        public int CompareTo(DeviceCapability other)
        {
            return base.CompareTo(other);
        }
    }
}
