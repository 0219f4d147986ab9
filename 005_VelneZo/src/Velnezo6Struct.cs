using System;
using System.Runtime.InteropServices;
using VelneZo.interfaces;
using System.Numerics;

namespace VelneZo
{
    /// <summary>
    /// structure for starting a measurement
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Velnezo6Command
    {
        /// <summary>
        /// Marshals to 64 bytes with Pack = 2 and is embedded in Velnezo6Header, so changing a field
        /// here shifts every header field after Command.
        /// </summary>
        public uint Magic;
        public uint Command;
        public double F0;
        public double FN;

        public double Voltage;

        public uint PD;

        public uint Options;

        public byte Gain0;
        public byte Gain1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserv2;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] Reserv;

        public ushort Align;

        public ushort CRC;

        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Command));
        }

    }
    /// <summary>
    /// device measurement data header structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Velnezo6Header : IVelnezoHeader
    {
        public uint Mode;

        public uint DT;
        public Velnezo6Command Command;

        /// <summary>
        /// number of frequency band points
        ///</summary>
        public uint CountPoint;

        /// <summary>
        /// With this array Velnezo6Header marshals to 512 bytes, the exact count ReadMeasure requests
        /// for the header.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 108)] public uint[] Reserv1;

        public ushort Align;
        public ushort CRC;
        public uint GetCountPoint()
        {
            return CountPoint;
        }

        public uint GetDT()
        {
            return DT;
        }

        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Header));
        }
    }

    /// <summary>
    /// measurement data structure from VelneZo-6
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Velnezo6Value : IVelnezoValue
    {
        /// <summary>
        /// measuring frequency
        /// </summary>
        public double Freq;

        /// <summary>
        /// Re[0] - real part of channel 1, Re[1] - real part of channel 2
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] Re;

        /// <summary>
        /// Im[0] - imaginary part of channel 1, Im[1] - imaginary part of channel 2
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] Im;

        /// <summary>
        /// for calibration: real
        /// </summary>
        public double CalibrationRe;

        /// <summary>
        /// for calibration: imaginary
        /// </summary>
        public double CalibrationIm;

        /// <summary>
        /// elapsed time after starting the measurement
        /// </summary>
        public uint DT;

        /// <summary>
        /// not used
        /// </summary>
        public uint Reserv;

        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Value));
        }

        /// <summary>
        /// получает фазу измеренной частоты
        /// </summary>
        /// <returns>возвращает значение фазы в градусах</returns>
        public double Phase
        {
            get
            {
                var U1 = new Complex(Re[0], Im[0]);
                var U2 = new Complex(Re[1], Im[1]);
                var cal = new Complex(CalibrationRe, CalibrationIm);
                // Phase is taken from channel 2 over channel 1, multiplied by the calibration only
                // when it is non-zero, and then sign-inverted. U1 = 1 and U2 = i give an angle of
                // π/2, which returns -90.
                var res = U2 / U1;
                if (cal.Magnitude != 0)
                    res *= cal;
                return -res.Phase * 180 / Math.PI;
            }
        }

        /// <summary>
        /// получает абсолютное усиление по амплитуде измеренной частоты
        /// </summary>
        public double Ampl
        {
            get
            {
                var U1 = new Complex(Re[0], Im[0]);
                var U2 = new Complex(Re[1], Im[1]);
                var cal = new Complex(CalibrationRe, CalibrationIm);
                var res = U2 / U1;
                if (cal.Magnitude != 0)
                    res *= cal;
                double magnitude = res.Magnitude;
                // An exact zero gives 0; any other magnitude below 1e-7 gives -140. A magnitude of
                // 0.1 gives -20 dB.
                if (magnitude == 0)
                    return 0;
                if (magnitude < Velnezo6GlConst.MIN_AMPL_VAL)
                    return Velnezo6GlConst.MIN_AMPL;
                return 20 * Math.Log10(magnitude);
            }
        }

        /// <summary>
        /// получает модуль импеданса измеренной частоты
        /// </summary>
        public double Imp
        {
            get
            {
                if (Re[1] == 0 && Im[1] == 0)
                    return 0;
                // The result equals 50 × |U1 − U2| / |U2|, computed as (U1 − U2) × conj(U2) over
                // |U2|². U1 = 2 and U2 = 1 give 50. A zero U2 returns 0 before the division.
                double z2_magn = Math.Pow(Re[1], 2) + Math.Pow(Im[1], 2);

                double z_Re = (Re[0] - Re[1]) * Re[1] + (Im[0] - Im[1]) * Im[1];
                double z_Im = (Im[0] - Im[1]) * Re[1] - (Re[0] - Re[1]) * Im[1];

                return 50 * Math.Sqrt(Math.Pow(z_Re, 2) + Math.Pow(z_Im, 2)) / z2_magn;
            }
        }
    }

    /// <summary>
    ///  measurement results container
    /// </summary>
    public class Velnezo6Measure
    {
        public Velnezo6Header header;
        /// <summary>
        /// Only the first header.CountPoint entries are filled. The rest stay default with null Re
        /// and Im, so Phase, Ampl and Imp throw NullReferenceException on them.
        /// </summary>
        public Velnezo6Value[] data = new Velnezo6Value[Velnezo6GlConst.MAX_COUNT_SFRA];
    }
}
