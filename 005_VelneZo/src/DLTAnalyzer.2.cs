/*
 * Scores how closely two equal-length series match. It takes the Pearson correlation, built from
 * population variance and covariance, and turns it into -log10(1 - R), so values closer to 1 give
 * larger scores. For example, R = 0.99 scores 2 and R = 0.999 scores 3. An empty, mismatched or
 * constant input gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelneZo
{
    internal class DLTAnalyzer
    {
        private static double CalcAverage(List<double> signal)
        {
            // An empty list gives 0.0 / 0, which is NaN.
            return signal.Sum() / signal.Count;
        }

        private static double CalcVariance(List<double> signal)
        {
            double average = CalcAverage(signal);
            double accum = 0;
            foreach (double value in signal)
            {
                accum += Math.Pow(value - average, 2);
            }

            // Divides by N, not N - 1. Covariance uses the same divisor, so the choice cancels out
            // in the correlation ratio.
            return accum / signal.Count;
        }

        private static double CalcCovariance(List<double> X, List<double> Y)
        {
            int numPoints = X.Count;
            if (numPoints == 0)
            {
                return 0;
            }

            double averX = CalcAverage(X);
            double averY = CalcAverage(Y);
            double accum = 0;

            for (int i = 0; i < numPoints; i++)
            {
                accum += (X[i] - averX) * (Y[i] - averY);
            }

            return accum / numPoints;
        }

        /// <summary>
        /// Returns null when the lists are empty, differ in length, or either one has zero
        /// variance, which would otherwise divide by zero.
        /// </summary>
        public static double? CalcRxy(List<double> X, List<double> Y)
        {
            if (X.Count == 0 || X.Count != Y.Count)
            {
                return null;
            }

            double varianceX = CalcVariance(X);
            double varianceY = CalcVariance(Y);
            if (varianceX == 0 || varianceY == 0)
            {
                return null;
            }

            double Rxy = CalcCovariance(X, Y) / Math.Sqrt(varianceX * varianceY);

            // As R approaches 1 the logarithm grows without bound, so the score is capped at 10,
            // which is -log10(1e-10). A negative R gives a score below zero, for example R = -1
            // gives about -0.301.
            if (1 - Rxy < Math.Pow(10, -10))
            {
                return 10;
            }

            return -Math.Log10(1 - Rxy);
        }
    }
}
