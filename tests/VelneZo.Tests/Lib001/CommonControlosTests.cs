/*
 * Checks the axis limits that PlotDrawer.More, Less and Increase give for a value and a step,
 * including one value that More returns unchanged.
 */
using JalvaRel.CommonControlos;
using Xunit;

namespace VelneZo.Tests.Lib001
{
    public class CommonControlosTests
    {
        [Fact]
        public void PlotAxisLimitsSnapToTheStep()
        {
            Assert.Equal(440, PlotDrawer.More(437, 50), 6);
            Assert.Equal(390, PlotDrawer.Less(437, 50), 6);
            Assert.Equal(30, PlotDrawer.More(30, 50));
            Assert.Equal(1250, PlotDrawer.Increase(1234.2, 25));
        }
    }
}
