/*
 * Checks CorrelationAnalysis.Run on amplitude curves. Each pair of signals gets one result, with
 * an Rxy value and a conclusion for every frequency band and a total conclusion for the pair. The
 * band list is static state on CorrelationAnalysis, and the last test appends a band to it, so
 * each test first resets it with DefaultFreqSettings.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static VelneZo.DeformationType;

namespace VelneZo.Tests.Analysis
{
    public class CorrelationAnalysisTests
    {
        /// <summary>
        /// Samples y from 2 kHz upward, 10% per step, while below 1 MHz, which gives 66 points with
        /// the last one near 980.6 kHz.
        /// </summary>
        static List<DataPoint> Curve(Func<double, double> y)
        {
            var points = new List<DataPoint>();
            for (double f = 2000; f < 1e6; f *= 1.1)
                points.Add(new DataPoint(f, y(f)));
            return points;
        }

        /// <summary>
        /// A roll-off above 300 kHz plus a sine in ln f, so the curve keeps varying over the whole
        /// grid and not only where the roll-off starts.
        /// </summary>
        static double Db(double f) => -20 * Math.Log10(1 + Math.Pow(f / 3e5, 2)) + 3 * Math.Sin(4 * Math.Log(f));

        static List<AnalysisTotalResult> Run(params List<DataPoint>[] curves) =>
            CorrelationAnalysis.Run(curves.Select((c, i) => new AnalyzedSignal { Name = "S" + i, Data = c }).ToList());

        [Fact]
        public void EqualAndScaledCurvesAreNormalInEveryBand()
        {
            CorrelationAnalysis.DefaultFreqSettings();
            // Curve 2 is a positive linear rescaling of the other two, so every pair correlates
            // with r = 1 and -log10(1 - r) has no finite value; the test expects 10 in its place.
            var res = Run(Curve(Db), Curve(Db), Curve(f => 2 * Db(f) - 5));

            Assert.Equal(new[] { "1-2", "1-3", "2-3" }, res.Select(r => r.Id));
            Assert.Equal("S0 - S2", res[1].Name);
            foreach (var r in res)
            {
                Assert.Equal(new[] { "LF", "MF", "HF" }, r.Results.Select(b => b.Name));
                Assert.All(r.Results, b => Assert.Equal((10.0, NormalWinding), (b.Value.Value, b.Conclusion)));
                Assert.Equal(NormalWinding, r.Conclusion);
            }
        }

        // Four points per band: y = +-1 alternating, the second curve adds s * (+1, +1, -1, -1), so Rxy = -log10(1 - 1/sqrt(1 + s^2)).
        [Theory]
        [InlineData(0.5, ObviousDeformation, SlightDeformation, NormalWinding, ObviousDeformation)]
        [InlineData(2.0, SevereDeformation, ObviousDeformation, NoData, SevereDeformation)]
        public void DistortedCurveGetsTheBandCriteriaConclusion(double s, DeformationType lf, DeformationType mf, DeformationType hf, DeformationType total)
        {
            CorrelationAnalysis.DefaultFreqSettings();
            var x = new[] { 2e3, 3e3, 4e3, 5e3, 2e5, 3e5, 4e5, 5e5, 7e5, 8e5, 9e5, 9.5e5 };
            var a = x.Select((f, i) => new DataPoint(f, i % 2 == 0 ? 1 : -1)).ToList();
            var b = a.Select((p, i) => new DataPoint(p.X, p.Y + (i % 4 < 2 ? s : -s))).ToList();

            var res = Run(a, b).Single();

            // Every group of four repeats the same pattern, so all bands get the same Rxy and
            // their conclusions differ only by each band's limits: s = 0.5 gives r ≈ 0.894 and Rxy
            // ≈ 0.976, and s = 2 gives r ≈ 0.447 and Rxy ≈ 0.257.
            Assert.Equal(-Math.Log10(1 - 1 / Math.Sqrt(1 + s * s)), res.Results[0].Value.Value, 9);
            Assert.Equal(new[] { lf, mf, hf }, res.Results.Select(r => r.Conclusion));
            // In each row the expected total is the most severe band conclusion, and HF's NoData
            // at s = 2 does not replace it.
            Assert.Equal(total, res.Conclusion);
        }

        [Fact]
        public void EmptyCurveAndBandOutsideTheCurveGiveNoData()
        {
            CorrelationAnalysis.DefaultFreqSettings();
            // This band lies wholly above the last point of the curves, so it holds no data.
            CorrelationAnalysis.FrequencySettings.Add(new FrequencySettings("Beyond", "BF", 2e6, 1e7, null, 0.6));

            var res = Run(Curve(Db), Curve(Db), new List<DataPoint>());

            Assert.Equal(((double?)null, NoData), (res[0].Results[3].Value, res[0].Results[3].Conclusion));
            // A band with no data leaves this pair's total at Normal.
            Assert.Equal(NormalWinding, res[0].Conclusion);
            Assert.All(res[1].Results, r => Assert.Equal(((double?)null, NoData), (r.Value, r.Conclusion)));
            Assert.Equal(NoData, res[2].Conclusion);
        }
    }
}
