/*
 * Finds a root of a one-variable function with Newton's method, estimating the derivative by a
 * forward difference and giving up after 50 steps.
 */
using System;

namespace netExtensionLib.Equations
{
    public class NewtonOne
    {
        private const int MaxIters = 50;

        private static double Derivative(Func<double, double> f, double x, double Eps)
        {
            // The step Eps is also the tolerance on |f(x)|, so a smaller Eps tightens both.
            return (f(x + Eps) - f(x)) / Eps;
        }


        public static double? TrySolve(Func<double, double> f, double x, double Eps = 0.00001)
        {
            try
            {
                var result = NewtonMethod(f, x, Eps);

                // NaN from the solver, or any exception from f, becomes null.
                return double.IsNaN(result) ? default(double?) : result;
            }
            catch 
            {
                return default(double?);
            }
        }


        public static double NewtonMethod(Func<double, double> f, double x, double Eps = 0.00001)
        {
            if (f == null) throw new ArgumentNullException(nameof(f));

            int iters = 0;

            //first guess is our initial X
            double y_val = f(x);


            //loop until y is within desired precision of 0
            while (Math.Abs(y_val) > Eps)
            {
                if (iters >= MaxIters)
                    return double.NaN;

                // Example: f(x) = x*x - 2 started at x = 1 gives a derivative near 2 and a next x
                // near 1.5, then moves toward about 1.41421.
                x = x - (y_val / Derivative(f, x, Eps));
                y_val = f(x);
                iters += 1;
            }

            return x;
        }

    }
}
