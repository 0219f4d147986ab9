using JalvaRel.CommonControlos;
using netExtensionLib.Colors;
using Xunit;

namespace VelneZo.Tests.Lib001
{
    public class CommonControlosTests
    {
        [Fact]
        public void PlotAxisLimitsSnapToTheStep()
        {
            Assert.Equal(480, PlotDrawer.More(432, 50), 6);
            Assert.Equal(440, PlotDrawer.More(437, 50), 6);
            Assert.Equal(390, PlotDrawer.Less(437, 50), 6);
            Assert.Equal(30, PlotDrawer.More(30, 50));
            Assert.Equal(1250, PlotDrawer.Increase(1234.2, 25));
            Assert.Equal(1275, PlotDrawer.Increase(1250, 25));
        }

        [Fact]
        public void TemperaturePaletteRunsFromBlueToRed()
        {
            var palette = ColorTools.PRPD(256);

            Assert.Equal(256, palette.Length);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), palette[0].ToArgb());
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), palette[255].ToArgb());
            Assert.True(palette[128].G > palette[0].G && palette[128].G > palette[255].G);
        }
    }
}
