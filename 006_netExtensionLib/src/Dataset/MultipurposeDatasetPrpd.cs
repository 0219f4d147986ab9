/*
 * Holds the grid GetPrpd builds: Data indexed [x, y] with Mx and My as its sizes, the Min/Max
 * range, and three stats left NaN when absent.
 */
namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetPrpd
    {
        public ushort[,] Data { get; set; }


        public int Mx { get; set; }
        public int My { get; set; }


        public double Min { get; set; }
        public double Max { get; set; }


        public double Amplitude { get; set; } = double.NaN;
        public double Frequency { get; set; } = double.NaN;
        public double Duration { get; set; } = double.NaN;

        public int Channel { get; set; }
    }
}
