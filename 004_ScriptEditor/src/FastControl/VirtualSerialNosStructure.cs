/*
 * Maps one native serial-number record, a single uint, as a sequentially laid out class. This lets
 * Marshal.PtrToStructure fill an existing instance, and Clone copies that field.
 */
using System;
using System.Runtime.InteropServices;

namespace FastControl
{
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VirtualSerialNosStructure : ICloneable
    {
        public uint SerialNo;

        public object Clone()
        {
            VirtualSerialNosStructure copy = new VirtualSerialNosStructure();
            copy.SerialNo = this.SerialNo;

            return copy;
        }
    }
}
