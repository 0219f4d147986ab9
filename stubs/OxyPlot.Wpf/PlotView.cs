// Stands in for OxyPlot.Wpf's PlotView: a plain WPF control that holds a PlotModel and draws it on a Canvas.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        private readonly Canvas canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };
        private PlotModel model;

        public PlotView()
        {
            Content = canvas;
        }

        public PlotModel Model
        {
            get { return model; }
            set { model = value; InvalidatePlot(); }
        }

        public PlotModel ActualModel
        {
            get { return model; }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (model == null) return;
            ((IPlotModel)model).Update(updateData);
            Render();
        }

        public void ResetAllAxes()
        {
            model?.ResetAllAxes();
            InvalidatePlot(false);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Render();
        }

        private void Render()
        {
            canvas.Children.Clear();
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0) return;
            ((IPlotModel)model).Render(new CanvasRenderContext(canvas), new OxyRect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
