// Stands in for OxyPlot.Wpf's CanvasRenderContext: draws OxyPlot lines, polygons and text as WPF shapes on a Canvas.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OxyPlot.Wpf
{
    public class CanvasRenderContext : ClippingRenderContext
    {
        private readonly Canvas canvas;
        private Canvas target;

        public CanvasRenderContext(Canvas canvas)
        {
            this.canvas = this.target = canvas;
        }

        public TextFormattingMode TextFormattingMode { get; set; }

        protected override void SetClip(OxyRect clippingRectangle)
        {
            target = new Canvas { Clip = new RectangleGeometry(ToRect(clippingRectangle)) };
            canvas.Children.Add(target);
        }

        protected override void ResetClip()
        {
            target = canvas;
        }

        /// <summary>
        /// The edgeRenderingMode argument is ignored here and in DrawPolygon, so shapes keep WPF's
        /// default anti-aliased edges. OxyPlot.Wpf applies the requested edge mode to each shape.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Add(new Polyline { Points = ToPoints(points) }, OxyColors.Undefined, stroke, thickness, dashArray, lineJoin);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Add(new Polygon { Points = ToPoints(points) }, fill, stroke, thickness, dashArray, lineJoin);
        }

        /// <summary>
        /// maxSize is ignored in this stub, so text is never clipped to it. OxyPlot.Wpf limits the
        /// drawn text to that size.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text)) return;
            var size = MeasureText(text, fontFamily, fontSize, fontWeight);
            double dx = halign == HorizontalAlignment.Left ? 0 : halign == HorizontalAlignment.Center ? -size.Width / 2 : -size.Width;
            double dy = valign == VerticalAlignment.Top ? 0 : valign == VerticalAlignment.Middle ? -size.Height / 2 : -size.Height;
            var tb = new TextBlock { Text = text, Foreground = ToBrush(fill), FontSize = fontSize, FontWeight = FontWeight.FromOpenTypeWeight((int)fontWeight) };
            if (fontFamily != null) tb.FontFamily = new FontFamily(fontFamily);
            TextOptions.SetTextFormattingMode(tb, TextFormattingMode);
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(dx, dy));
            transform.Children.Add(new RotateTransform(rotation));
            transform.Children.Add(new TranslateTransform(p.X, p.Y));
            tb.RenderTransform = transform;
            target.Children.Add(tb);
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)fontWeight), FontStretches.Normal);
            var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, null, TextFormattingMode, 1.0);
            return new OxySize(ft.WidthIncludingTrailingWhitespace, ft.Height);
        }

        private void Add(Shape shape, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            shape.Fill = ToBrush(fill);
            shape.Stroke = ToBrush(stroke);
            shape.StrokeThickness = thickness;
            shape.StrokeLineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            if (dashArray != null && thickness > 0) shape.StrokeDashArray = new DoubleCollection(dashArray.Select(d => d / thickness));
            target.Children.Add(shape);
        }

        private static Brush ToBrush(OxyColor c)
        {
            return c.IsVisible() ? new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)) : null;
        }

        private static PointCollection ToPoints(IList<ScreenPoint> points)
        {
            return new PointCollection(points.Select(p => new Point(p.X, p.Y)));
        }

        private static Rect ToRect(OxyRect r)
        {
            return new Rect(r.Left, r.Top, r.Width, r.Height);
        }
    }
}
