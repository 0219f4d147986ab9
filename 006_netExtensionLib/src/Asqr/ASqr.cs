/*
 * Fits a polynomial to sample points by weighted least squares. The constructor copies the points,
 * builds the normal equations and solves them with Gauss straight away, after which Tx, GetItem
 * and Fi only read the stored coefficients, constant term first.
 */
using System;

namespace netExtensionLib.Asqr
{
    public class ASqr
    {
        #region Class Variables

        private double[,] _tn;
        private double[,] _ta;
        private double[] _tb;
        private double[] _tx;
        private int _ts;
        private int _tpow;
        private double _te0;
        private double _te1;
        private double _tp;

        public double[] Tx
        {
            get
            {
                return _tx;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Row 0 of nodes holds x values and row 1 holds y values, and only the first ncount
        /// columns are read. power is the number of coefficients, one more than the degree.
        /// </summary>
        public ASqr(double[,] nodes, int ncount, double e0, double e1, double p, int power)
        {
            _tn = new double[2, ncount];
            _ta = new double[power, power];
            _tb = new double[power];
            _tx = new double[power];

            for (var i = 0; i < ncount; i++)
            {
                _tn[0, i] = nodes[0, i];
                _tn[1, i] = nodes[1, i];
            }

            _ts = ncount;
            _te0 = e0;
            _te1 = e1;
            _tp = p;
            _tpow = power;

            Solve();
        }

        #endregion

        void Solve()
        {
            for (var i = 0; i < _tpow; i++)
            {
                for (var j = 0; j < _tpow; j++)
                {
                    double temp = 0;

                    for (var k = 0; k < _ts; k++)
                        temp += Weight(_tn[0, k]) * Math.Pow(_tn[0, k], i + j);

                    _ta[i, j] = temp;
                }

                double tb = 0;

                for (var k = 0; k < _ts; k++)
                    tb += Weight(_tn[0, k]) * _tn[1, k] * Math.Pow(_tn[0, k], i);

                _tb[i] = tb;
            }

            var gauss = new Gauss(_ta, _tb, _tpow);

            for (var i = 0; i < _tpow; i++)
                _tx[i] = gauss.GetX(i);
        }

        public double Fi(double x)
        {
            double result = 0;

            for (var i = 0; i < _tpow; i++)
                result += _tx[i] * Math.Pow(x, i);

            return result;
        }

        /// <summary>
        /// There is no range check, so a pow outside 0..power-1 throws.
        /// </summary>
        public double GetItem(int pow)
        {
            return _tx[pow];
        }

        double Weight(double x)
        {
            // The weight is e0 + (e1 - e0) * x^p. With e0 = e1 = 1 every point weighs 1; with e0 =
            // 1, e1 = 3, p = 1 and x = 0.5 it is 2.
            return (_te1 - _te0) * Math.Pow(x, _tp) + _te0;
        }
    }
}
