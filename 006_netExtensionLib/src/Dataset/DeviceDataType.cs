/*
 * Defines byte-sized codes for device value types and a packed threshold record whose byte layout
 * follows its field order.
 */
using System;
using System.Runtime.InteropServices;
namespace netExtensionLib.Dataset
{
    public enum DeviceDataType : byte
    {
        Float = 0,
        Byte = 1,
        SByte = 2,
        Short = 3,
        UShort = 4,
        Int = 5,
        Uint = 6,
        AsciiString = 253,
        FloatArray = 254,
        ByteArray = 255
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MDThreshold
    {
        /// <summary>
        /// With Pack = 1 and Flags fixed at 2 bytes, the record marshals to 2+2+2+4+4+4 = 18 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Flags;
        public ushort Group;
        public ushort Address;
        public float Reference;
        public float A;
        public float B;
    }
}
