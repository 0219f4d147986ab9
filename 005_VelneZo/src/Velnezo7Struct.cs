// VelneZo7 (LF) measurement: header, point record and container, laid out like the Velnezo6 structs.
using System;
using System.Runtime.InteropServices;
using VelneZo.interfaces;

namespace VelneZo
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Velnezo7Header : IVelnezoHeader
    {
        public uint Mode;
        public uint DT;
        public Velnezo6Command Command;
        public uint CountPoint;
        public double F0;
        public double FN;
        public uint Skip45_55Hz;
        public float Tenv;
        public float Hm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)] public uint[] Reserv1;
        public ushort Align;
        public ushort CRC;

        public uint GetCountPoint() => CountPoint;
        public uint GetDT() => DT;
        public int Lenght() => Marshal.SizeOf(typeof(Velnezo7Header));
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Velnezo7Value : IVelnezoValue
    {
        public double Freq;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public TVelnezo7DoubleComplex[] Vector;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public TVelnezo7DoubleComplex[] Calibration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] Ampl;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] Phase;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] R;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] C;
        public uint DT;
        public uint Reserv;

        public int Lenght() => Marshal.SizeOf(typeof(Velnezo7Value));

        public double Rx1 => R[1];
        public double Cx1 => C[1];
        public double Tg1 => 100 / (2 * Math.PI * Freq * R[1] * C[1]);
        public double Rx2 => R[2];
        public double Cx2 => C[2];
        public double Tg2 => 100 / (2 * Math.PI * Freq * R[2] * C[2]);
    }

    public class Velnezo7Measure
    {
        public Velnezo7Header header;
        public Velnezo7Value[] data = new Velnezo7Value[Velnezo6GlConst.MAX_COUNT_SFRA];
    }
}
