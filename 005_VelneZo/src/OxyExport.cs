/*
 * Renders an OxyPlot model onto a new white WPF Canvas of the given size and returns it. The
 * canvas is measured and arranged before drawing, so it already has a laid-out size when the model
 * renders into it.
 */
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelneZo
{
    /// <summary>
    /// Двумерный график.
    /// </summary>
    public static class OxyExport
    {
        /// <summary>
        /// Получить изображение двумерного графика.
        /// </summary>
        /// <param name="model">График</param>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        /// <returns>Изображение графика</returns>
        public static Canvas WriteCanvas(this IPlotModel model, double width, double height)
        {
            var canvas = new Canvas()
            {
                Width = width,
                Height = height,
                Background = Brushes.White
            };
            // Measure and Arrange give the canvas an actual layout size, which it would otherwise
            // lack because it is not in any visual tree.
            canvas.Measure(new Size(width, height));
            canvas.Arrange(new Rect(0, 0, width, height));
            var rc = new CanvasRenderContext(canvas)
            {
                TextFormattingMode = TextFormattingMode.Ideal
            };
            // Passing true also refreshes the model's data before rendering, not just its layout.
            model.Update(true);
            var rect = new OxyRect(0, 0, width, height);
            model.Render(rc, rect);
            canvas.UpdateLayout();
            return canvas;
        }
    }

}
