/*
 * Declares the fixed binary records that measurement reads decode: a header with an embedded
 * command block and a point count, and one value record per point. Sizes come from Marshal.SizeOf
 * over the default sequential layout, with ByValArray fixing the inline array lengths. Field order
 * and SizeConst values therefore set the byte counts the communicator requests and the offsets it
 * slices. Velnezo6Value also derives a phase, a level in dB and an impedance figure from its two
 * complex readings.
 */
using System;
using System.Runtime.InteropServices;

namespace VelneZo
{
    public struct Velnezo6Command
    {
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

        public UInt16 Align;
        public UInt16 CRC;

        /// <summary>
        /// Returns the marshaled size rather than the managed one. The size does not depend on the
        /// instance, so a default value gives the same result.
        /// </summary>
        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Command));
        }

    }

    public struct Velnezo6Header
    {
        public uint Mode;
        public uint DT;

        public Velnezo6Command Command;

        public uint CountPoint;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 108)]
        public uint[] Reserv1;

        public UInt16 Align;
        public UInt16 CRC;

        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Header));
        }

    }

    public struct Velnezo6Value
    {
        public double Freq;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] Re;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] Im;

        public double CalibrationRe;
        public double CalibrationIm;

        public uint DT;
        public uint Reserv;

        public int Lenght()
        {
            return Marshal.SizeOf(typeof(Velnezo6Value));
        }

        /// <summary>
        /// Takes the ratio of (Re[1], Im[1]) over (Re[0], Im[0]), multiplies it by the calibration
        /// value unless that value's magnitude is zero, and returns the phase in degrees with the
        /// sign flipped. For example, 1+0i and 0+1i give ratio i, phase 90°, result -90.
        /// </summary>
        public double Phase
        {
            get
            {
                var pillow = new netExtensionLib.CustomMath.Complex(Re[0], Im[0]);
                var signal = new netExtensionLib.CustomMath.Complex(Re[1], Im[1]);
                var correction = new netExtensionLib.CustomMath.Complex(CalibrationRe, CalibrationIm);
                var mult = signal / pillow;

                if (correction.Magnitude != 0)
                {
                    mult *= correction;
                }
                
                return -(mult.Phase * 180 / Math.PI);
            }
        }

        /// <summary>
        /// Uses the same calibrated ratio, expressed in dB: a magnitude of 0.1 gives -20. A
        /// magnitude below 1e-7 is clamped to -140, and exactly 0 returns 0.
        /// </summary>
        public double Ampl
        {
            get
            {
                var pillow = new netExtensionLib.CustomMath.Complex(Re[0], Im[0]);
                var signal = new netExtensionLib.CustomMath.Complex(Re[1], Im[1]);
                var correction = new netExtensionLib.CustomMath.Complex(CalibrationRe, CalibrationIm);
                var mult = signal / pillow;

                if (correction.Magnitude != 0)
                {
                    mult *= correction;
                }

                var ampl = mult.Magnitude;

                if (ampl == 0)
                {
                    return 0;
                }
                else if (ampl < Velnezo6GlConst.MIN_AMPL_VAL)
                {
                    return Velnezo6GlConst.MIN_AMPL;
                }
                else
                {
                    return 20 * Math.Log10(ampl);
                }
            }
        }

        public double Imp
        {
            get
            {
                if (Re[1] == 0 && Im[1] == 0)
                {
                    return 0;
                }
                else
                {
                    // Equals 50·|Z0−Z1|/|Z1| with Zk = Re[k]+i·Im[k], computed as
                    // |(Z0−Z1)·conj(Z1)|/|Z1|². For example, Z0=2 and Z1=1 give 50. Calibration is
                    // not applied.
                    var denom = Math.Pow(Re[1], 2) + Math.Pow(Im[1], 2);
                    var numRe = (Re[0] - Re[1]) * Re[1] + (Im[0] - Im[1]) * Im[1];
                    var numIm = (Im[0] - Im[1]) * Re[1] - (Re[0] - Re[1]) * Im[1];
                    var imp = 50 * Math.Sqrt(Math.Pow(numRe, 2) + Math.Pow(numIm, 2)) / denom;

                    return imp;
                }
                
            }
        }
    }
}
