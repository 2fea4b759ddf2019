/*
 * Defines three serializable classes with sequential, Unicode-charset layout so they can be
 * marshaled as plain structures: a device index, one control's capability data, and one control's
 * current raw and scaled value. Each implements Clone through MemberwiseClone.
 */
using System;
using System.Runtime.InteropServices;


namespace FastControl
{
    #region constants and data structures

    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DeviceIndexStructure : ICloneable
    {
        public uint devIndex;

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy; every field here is a value type, so the copy
            // does not share state with the original.
            return this.MemberwiseClone();
        }

    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DeviceCapabilityStructure : ICloneable
    {
        public ushort usage;
        public ushort usagePage;
        public byte bAbsolute;
        public uint ValueMin;
        public uint ValueMax;
        public Int32 ControlNo;

        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DeviceValuesStructure : ICloneable
    {
        public ushort usage;
        public ushort usagePage;
        public Int32 value;
        public Int32 scaledValue;
        public Int32 ControlNo;

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    #endregion
}
