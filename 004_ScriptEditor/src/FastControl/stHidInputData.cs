/*
 * Holds one joystick's state in a sequential, Unicode-marshalled layout whose arrays are inlined
 * as fixed-size blocks of 16-bit values, so the object can be marshalled to or from a native
 * buffer. Clone gives a copy that shares no arrays with the original.
 */
using System.Runtime.InteropServices;
using System;

namespace FastControl
{
    // структура за един джойстик
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class stHidInputData : ICloneable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I2)]
        public short[] buttons;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.I2)]
        public short[] axis;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I2)]
        public short[] hat;

        public ushort index;

        public byte numButtons;
        public byte numAxes;
        public byte numHat;

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies the index and counts but would share the arrays, so each
            // array is copied separately; null arrays stay null.
            stHidInputData clone = (stHidInputData)MemberwiseClone();

            clone.buttons = buttons == null ? null : (short[])buttons.Clone();
            clone.axis = axis == null ? null : (short[])axis.Clone();
            clone.hat = hat == null ? null : (short[])hat.Clone();

            return clone;
        }

        #endregion
    }
}
