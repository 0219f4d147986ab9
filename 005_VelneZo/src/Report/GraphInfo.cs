/*
 * Holds a rendered graph's PNG data together with the graph's name.
 */
using System.IO;

namespace VelneZo.Report
{
    public class GraphInfo
    {
        public MemoryStream PngStream { get; set; }

        public string GraphName { get; set; }
    }
}
