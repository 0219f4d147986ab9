/*
 * Computes a correlation-based score between two equal-length value series, using population
 * statistics that divide by the count, and turns the Pearson coefficient into a log-scale figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelneZo
{
    internal class DLTAnalyzer
    {
        // Вычисление среднего
        private static double CalcAverage(List<double> signal)
        {
            return signal.Sum() / signal.Count;
        }

        // Вычисление дисперсии
        private static double CalcVariance(List<double> signal)
        {
            var avg = CalcAverage(signal);
            var result = 0.0;
            foreach (var val in signal)
            {
                result += Math.Pow(val - avg, 2);
            }
            return result / signal.Count;
        }

        // Вычисление ковариации
        private static double CalcCovariance(List<double> X, List<double> Y)
        {
            var size = X.Count;
            if (size == 0)
                return 0;
            var avgX = CalcAverage(X);
            var avgY = CalcAverage(Y);
            var result = 0.0;
            for (var i = 0; i < size; ++i)
            {
                result += (X[i] - avgX) * (Y[i] - avgY);
            }

            return result / size;
        }

        // Вычисление Rxy
        public static double? CalcRxy(List<double> X, List<double> Y)
        {
            // Empty or mismatched series, and constant ones with zero variance below, give null
            // instead of a score.
            if (X.Count == 0 || X.Count != Y.Count)
                return null;
            var varX = CalcVariance(X);
            var varY = CalcVariance(Y);
            if (varX == 0 || varY == 0)
                return null;
            var ro = CalcCovariance(X, Y) / Math.Sqrt(varX * varY);
            // The score is -log10(1 - ro): ro 0.9 gives 1 and ro 0.99 gives 2. When ro is within
            // 1e-10 of 1 the log would blow up, so the score is capped at 10.
            if (1.0 - ro < Math.Pow(10, -10))
            {
                return 10;
            }
            return -Math.Log10(1.0 - ro);
        }
    }
}
