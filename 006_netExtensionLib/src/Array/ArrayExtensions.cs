/*
 * Converts between two-dimensional arrays and flat one-dimensional arrays by copying each element
 * into a new array.
 */
namespace netExtensionLib.Array
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The outer loop runs over the second index, so the first index changes fastest: a 2x3
        /// array yields [0,0],[1,0],[0,1],[1,1],[0,2],[1,2].
        /// </summary>
        public static T[] MultiToSingle<T>(this T[,] array)
        {
            int index = 0;
            var xl = array.GetLength(0);
            var yl = array.GetLength(1);
            var result = new T[xl * yl];
            for (int j = 0; j < yl; j++)
            {
                for (int i = 0; i < xl; i++)
                {
                    result[index] = array[i, j];
                    index++;
                }
            }
            return result;
        }
        /// <summary>
        /// The second index changes fastest here, so xl=2, yl=3 puts items 0..2 in row 0. The
        /// source needs at least xl*yl items.
        /// </summary>
        public static T[,] SingleToMulti<T>(this T[] array, int xl, int yl)
        {
            int index = 0;
            var result = new T[xl, yl];
            for (int j = 0; j < xl; j++)
            {
                for (int i = 0; i < yl; i++)
                {
                    result[j, i] = array[index];
                    index++;
                }
            }
            return result;
        }
    }
}
