/*
 * Solves a square linear system by Gaussian elimination with row pivoting, then back substitution.
 * The constructor works on its own copies of a and b and keeps the solution for GetX.
 */
namespace netExtensionLib.Asqr
{
    public class Gauss
    {
        #region Class variables

        private readonly double[,] _ta;
        private readonly double[] _tb;
        private readonly double[] _tx;
        private readonly int _ts;
        #endregion

        #region Constructor

        public Gauss(double[,] a, double[] b, int size)
        {
            _ta = new double[size, size];
            _tb = new double[size];
            _tx = new double[size];

            for (var i = 0; i < size; i++)
            {
                for (var j = 0; j < size; j++)
                {
                    _ta[i, j] = a[i, j];
                }
                _tb[i] = b[i];
            }

            _ts = size;

            Solve();
        }
        #endregion

        private void Solve()
        {
            // Each pass picks a pivot, swaps that row into place in both the matrix and the
            // right-hand side, then zeroes column k below it.
            for (var k = 0; k < _ts - 1; k++)
            {
                var index = k;

                // The pivot is the row at or below k whose absolute value in column k is greatest.
                for (var i = k; i < _ts; i++)
                {
                    if (System.Math.Abs(_ta[i, k]) > System.Math.Abs(_ta[index, k]) && _ta[i, k] != 0)
                        index = i;
                }

                if (index != k)
                {
                    double temp;

                    for (var i = 0; i < _ts; i++)
                    {
                        temp = _ta[index, i];
                        _ta[index, i] = _ta[k, i];
                        _ta[k, i] = temp;
                    }

                    temp = _tb[index];
                    _tb[index] = _tb[k];
                    _tb[k] = temp;
                }

                // Columns left of k are already zero in these rows, so the update starts at column
                // k. A zero pivot, as in a singular matrix, gives infinities or NaN rather than an
                // exception.
                for (var i = k + 1; i < _ts; i++)
                {
                    var r = _ta[i, k] / _ta[k, k];
                    for (var j = k; j < _ts; j++)
                        _ta[i, j] -= _ta[k, j] * r;
                    _tb[i] -= _tb[k] * r;
                }
            }

            // Rows are handled from the last one up, so every x[j] with j > i is known before row
            // i uses it.
            for (var i = _ts - 1; i >= 0; i--)
            {
                for (var j = i + 1; j < _ts; j++)
                    _tb[i] -= _tx[j] * _ta[i, j];

                _tx[i] = _tb[i] / _ta[i, i];
            }
        }

        /// <summary>
        /// An index outside 0..size-1 returns 0 rather than throwing.
        /// </summary>
        public double GetX(int index)
        {
            if (index >= 0 && index < _ts)
                return _tx[index];
            return 0;
        }

    }
}
