// LF moisture/tg: channel 1 log tg falls with slope -1 (0.01-0.1 Hz band), channel 2 rises 1 then 0.5 (0.1-1 Hz band); both lines reach tg 1e-4 at 100 Hz.
using System;
using System.Linq;
using Xunit;

namespace VelneZo.Tests.Analysis
{
    public class HumidityTests
    {
        /// <summary>
        /// Runs downward from 100 Hz; 45 and 55 Hz bracket 50 Hz.
        /// </summary>
        static readonly double[] Sweep = { 100, 55, 45, 10, 3, 1, 0.3, 0.1, 0.03, 0.01, 0.001 };

        static double LogTg(int ch, double f) =>
            ch == 1 ? -2 - Math.Log10(f) : f <= 0.1 ? -4.5 + Math.Log10(f) : -5 + 0.5 * Math.Log10(f);

        /// <summary>
        /// Builds a VelneZo-7 sweep at 30 °C with 10 nF per point, except 10.2 nF at 45 Hz and 9.8
        /// nF at 55 Hz. R[ch] is set from LogTg so that the tg found for channel ch is 10^LogTg,
        /// and R[0] stays 0.
        /// </summary>
        static Measurement Lf(double[] freqs, MeasureOption options = 0)
        {
            var m7 = new Velnezo7Measure();
            m7.header.Tenv = 30;
            m7.header.CountPoint = (uint)freqs.Length;
            m7.header.Command.Options = (uint)options;
            for (int i = 0; i < freqs.Length; i++)
            {
                double f = freqs[i], c = f == 45 ? 10.2e-9 : f == 55 ? 9.8e-9 : 10e-9;
                m7.data[i] = new Velnezo7Value
                {
                    Freq = f, Ampl = new double[3], Phase = new double[3], C = new[] { c, c, c },
                    R = new[] { 0, 100 / (2 * Math.PI * f * c * Math.Pow(10, LogTg(1, f))), 100 / (2 * Math.PI * f * c * Math.Pow(10, LogTg(2, f))) }
                };
            }
            return new Measurement(DateTime.Now, DataType.VelneZo7, m7);
        }

        [Fact]
        public void MoistureAndTg50HzOfBothChannels()
        {
            var m = Lf(Sweep);
            // 0.5109 × 2 ln 10 − 0.3646 − 0.5 ≈ 1.488 for both channels; the 0.5 comes from Tenv
            // 30 against 20.
            double hm = 0.5109 * 2 * Math.Log(10) - 0.3646 - (30 - 20) / 20.0;
            for (int ch = 1; ch < 3; ch++)
            {
                var info = new HumidityInfoCs(ch, m.Name);
                HmCalculation.GetHumidity(info, ch, m);
                Assert.Equal((30f, "Расчет прошел без ошибок."), (info.Tenv, info.ErrorMessage));
                Assert.Equal(hm, info.Humidity, 9);
                Assert.Equal(100, info.FreqPoint.PLine.Freq, 9);
                double tg50 = (Math.Pow(10, LogTg(ch, 45)) + Math.Pow(10, LogTg(ch, 55))) / 2;
                Assert.Equal(tg50, info.Tg50Hz, 12);
                // For 30 °C the divisor is 0.6449 × e^0.663 ≈ 1.25.
                Assert.Equal(tg50 / (0.6449 * Math.Exp(0.0221 * 30)), info.Tg50Hz20, 12);
                var c = m.GetSignal(ch).Where(p => p.Freq == 45 || p.Freq == 55).Average(p => p.C);
                // The expected value is in pF: the mean of 10.2 and 9.8 nF is 10 nF, which is
                // 10000.
                Assert.Equal(c * 1e12, info.Cap50Hz, 6);
            }
        }

        [Fact]
        public void GroundedNoFiftyHertzOrTooShortSweep()
        {
            var grounded = new HumidityInfoCs();
            // With channel 2 grounded nothing is filled in, not even Tenv or the message.
            HmCalculation.GetHumidity(grounded, 2, Lf(Sweep, MeasureOption.Channel_2_Grounded));
            Assert.Equal((0.0, 0f, ""), (grounded.Humidity, grounded.Tenv, grounded.ErrorMessage));

            var no50 = new HumidityInfoCs();
            // Dropping 55 Hz leaves no point above 50 Hz, so the 50 Hz values stay 0 while the
            // humidity is still computed.
            HmCalculation.GetHumidity(no50, 1, Lf(Sweep.Where(f => f < 50).ToArray()));
            Assert.Equal((0.0, 0.0, 0.0), (no50.Tg50Hz, no50.Tg50Hz20, no50.Cap50Hz));
            Assert.True(no50.Humidity > 1);

            var shortSweep = new HumidityInfoCs();
            // Leaving out 0.01 and 0.001 Hz cuts short channel 1's band; the humidity comes back
            // as double.Epsilon, but tg at 50 Hz is still found.
            HmCalculation.GetHumidity(shortSweep, 1, Lf(Sweep.Where(f => f > 0.011).ToArray()));
            Assert.Equal(double.Epsilon, shortSweep.Humidity);
            Assert.NotEqual(0, shortSweep.Tg50Hz);
        }
    }
}
