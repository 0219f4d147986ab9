// Stands in for OxyPlot.Wpf's PlotView: a plain WPF control that holds a PlotModel and draws it on a Canvas.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        private PlotModel model;

        public PlotModel Model
        {
            get { return model; }
            set { model = value; InvalidatePlot(); }
        }

        public PlotModel ActualModel
        {
            get { return model; }
        }

        /// <summary>
        /// Renders at once on the calling thread, while OxyPlot.Wpf's PlotView queues rendering on
        /// the dispatcher. This stub also attaches no mouse controller or tracker.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (model == null) return;
            ((IPlotModel)model).Update(updateData);
            if (ActualWidth > 0 && ActualHeight > 0) Render();
        }

        public void ResetAllAxes()
        {
            model?.ResetAllAxes();
            InvalidatePlot(false);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (model != null) Render();
        }

        private void Render()
        {
            var canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };
            ((IPlotModel)model).Render(new CanvasRenderContext(canvas), new OxyRect(0, 0, ActualWidth, ActualHeight));
            Content = canvas;
        }
    }
}
