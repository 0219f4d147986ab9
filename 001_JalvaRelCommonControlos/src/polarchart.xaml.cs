/*
 * Shows time-stamped polar readings as a scatter of coloured dots in a WPF user control. Each
 * Polar is converted to screen-oriented X/Y and mapped from the square [-MaxValue, MaxValue] onto
 * the size of root. It is thinned on a coarse grid, coloured from a 512-entry palette by its
 * radius relative to WarningLevel and AlarmLevel, and drawn through a DrawingVisual into a
 * RenderTargetBitmap shown by image. After each draw ResetBlocks rewrites the 40 axis labels and
 * the threshold rings. Zoom changes MaxValue and redraws; a timer-driven hover search fills a
 * popup, and a left click raises PointSelected with the nearest reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalvaRel.CommonControlos
{

    internal static class DoubleTools
    {
        /// <summary>
        /// Extension form of the clamped linear map: values outside [min,max] clamp, and a
        /// zero-width source range returns minScale. Used forwards (data to pixels) and backwards
        /// (pixels to data, by swapping the ranges).
        /// </summary>
        public static double Scale(this double value, double min, double max, double minScale, double maxScale)
        {
            var result = minScale + ((value - min) / (max - min) * (maxScale - minScale));

            if (double.IsNaN(result) || double.IsInfinity(result))
                return minScale;

            if (result < minScale)
            {
                return minScale;
            }
            if (result > maxScale)
            {
                return maxScale;
            }
            return result;
        }
    }


    /// <summary>
    /// A single reading: angle in degrees, radius and the time it was taken, as a mutable value
    /// type.
    /// </summary>
    public struct Polar
    {
        private DateTime _time;

        /// <summary>
        /// Угол в градусах
        /// </summary>
        private double _angle;

        private double _radius;

        public Polar(double angle, double radius, DateTime time)
        {
            _time = time;
            _angle = angle;
            _radius = radius;
        }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public double Angle { get => _angle; set => _angle = value; }
        public double Radius { get => _radius; set => _radius = value; }

        private static double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// Помимо вычисления X и Y из полярных координат, инвертирует Y координату, 
        /// чтобы не делать этого при рисовании
        /// </summary>
        public Point3D ToRectangular()
        {
            double resY = 0;
            // Subtracting 90 puts angle 0 at the top of a downward-growing screen axis and makes
            // angles run clockwise. Example: angle 0, radius 5 gives (0, -5); angle 90 gives (5,
            // 0). The radius rides along in Z so callers can colour by it.
            var resX = _radius * Math.Cos(ConvertToRadians((_angle - 90) % 360));
            resY = _radius * Math.Sin(ConvertToRadians((_angle - 90) % 360));
            return new Point3D(resX, resY, Radius);
        }

        public override string ToString()
        {
            // Example: angle 45, radius 3.2 formats as 45.00°:3.20, with the decimal separator of
            // the current culture.
            return $"{_angle:0.00}°:{_radius:0.00}";
        }
    }

    /// <summary>
    /// Carries the reading chosen by a click to PointSelected handlers.
    /// </summary>
    public class PolarChartData
    {
        public PolarChartData(Polar polar)
        {
            Polar = polar;
        }
        public Polar Polar { get; private set; }

    }


    public partial class PolarChart : UserControl
    {
        /// <summary>
        /// Restarted on every mouse move, so the hover search runs only after the pointer rests for
        /// 500 ms.
        /// </summary>
        private readonly DispatcherTimer _toolTipTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
        /// <summary>
        /// Pixel size of root, overwritten by DrawPolar on every draw.
        /// </summary>
        private double _bx = 128;
        private double _by = 128;
        /// <summary>
        /// Axis labels: indexes 0-19 lie on the horizontal line and 20-39 on the vertical line,
        /// both without the centre slot; ResetBlocks relies on this order.
        /// </summary>
        private readonly List<TextBlock> _blocks = new List<TextBlock>();
        private readonly object _lock = new object();
        private string _units = "%";
        private double _alarmLevel = 10;
        private double _warningLevel = 5;
        private double _maxValue = 10;
        /// <summary>
        /// Created in OnRender; DrawPolar does nothing while it is null.
        /// </summary>
        RenderTargetBitmap buffer;

        /// <summary>
        /// Colour table: index 0 is used below WarningLevel, the last index above AlarmLevel.
        /// </summary>
        private static readonly System.Drawing.Color[] palette = netExtensionLib.Colors.ColorTools.PRPD(512);
        /// <summary>
        /// Reused for every draw; each RenderOpen replaces its previous content.
        /// </summary>
        private DrawingVisual drawingVisual = new DrawingVisual();

        public PolarChart()
        {
            InitializeComponent();
            // Labels are created once here and get their text from ResetBlocks after a draw.
            InitTextBlocks();
            _toolTipTimer.Tick += _toolTipTimer_Tick;
        }

        private void InitTextBlocks()
        {
            //Floor
            for (int p = 0; p < 21; p++)
            {
                // Slot 10 of 0-20 is the centre where both axes cross, so it gets no label,
                // leaving 20 per axis.
                if (p != 10)
                {
                    TextBlock txt = new TextBlock()
                    {
                        LayoutTransform = new RotateTransform()
                    };
                    cancas.Children.Add(txt);
                    // Horizontal labels sit on the line Top = 500, spread over the canvas width;
                    // the vertical set below uses Left = 500 and the same width for spacing.
                    Canvas.SetTop(txt, 500);
                    Canvas.SetLeft(txt, Scale(p, 0, 20, 0, cancas.Width));
                    _blocks.Add(txt);
                }
            }
            //Right
            for (int p = 0; p < 21; p++)
            {
                if (p != 10)
                {
                    TextBlock txt = new TextBlock()
                    {
                        LayoutTransform = new RotateTransform()
                    };
                    cancas.Children.Add(txt);
                    Canvas.SetLeft(txt, 500);
                    Canvas.SetTop(txt, Scale(p, 0, 20, 0, cancas.Width));
                    _blocks.Add(txt);
                }
            }
        }
        internal void ResetBlocks()
        {
            try
            {
                int decimals = 1;
                // Precision grows as MaxValue shrinks: (0.1,1] gives 2 decimals, (0.01,0.1] gives
                // 3, (0.001,0.01] gives 4, and every other value, larger ones included, gives 1.
                if (MaxValue <= 1 && MaxValue > 0.1)
                {
                    decimals = 2;
                }
                else if (MaxValue <= 0.1 && MaxValue > 0.01)
                {
                    decimals = 3;
                }
                else if (MaxValue <= 0.01 && MaxValue > 0.001)
                {
                    decimals = 4;
                }
                //Floor
                for (int p = 0; p < 10; p++)
                {
                    // Block p shows (10-p)/10 of MaxValue, so labels fall from MaxValue at the
                    // edge towards the centre. Example: MaxValue 10 gives 10, 9, … 1.
                    _blocks[p].Text = $"{Math.Round(((10.0 - p).Scale(0, 10, 0, MaxValue)), decimals)} {_units}";
                }
                for (int p = 0; p < 10; p++)
                {
                    // Mirror half: block 10+p shows (p+1)/10 of MaxValue, rising from the centre
                    // out to MaxValue.
                    _blocks[10 + p].Text = $"{Math.Round(((p + 1.0).Scale(0, 10, 0, MaxValue)), decimals)} {_units}";
                }
                //Right
                for (int p = 0; p < 10; p++)
                {
                    // The vertical labels take the same values: MaxValue at the top, falling to
                    // the centre, then rising to the bottom.
                    _blocks[20 + p].Text = $"{Math.Round(((10.0 - p).Scale(0, 10, 0, MaxValue)), decimals)} {_units}";
                }
                for (int p = 0; p < 10; p++)
                {
                    _blocks[30 + p].Text = $"{Math.Round(((p + 1.0).Scale(0, 10, 0, MaxValue)), decimals)} {_units}";
                }
                // Ellipses tagged with a double are the rings from the previous call, while other
                // ellipses stay. ToArray is needed because the loop changes the collection.
                foreach (var el in cancas.Children.OfType<Ellipse>().Where(e => e.Tag is double).ToArray())
                {
                    cancas.Children.Remove(el);
                }
                // A ring is drawn only when its level lies inside the visible range.
                if (_warningLevel < MaxValue)
                {
                    AddThresholdEllipse(_warningLevel, Brushes.Gold);
                }
                if (_alarmLevel < MaxValue)
                {
                    AddThresholdEllipse(_alarmLevel, Brushes.Red);
                }
            }
            catch { }
        }

        private void AddThresholdEllipse(double value, Brush stroke)
        {
            // The diameter is the level's share of MaxValue on a 1000-unit square, centred by
            // equal top and left offsets. Example: MaxValue 10, level 5 gives diameter 500 and
            // offset 250.
            var width = DoubleTools.Scale(value, 0, MaxValue, 0, 1000);
            Ellipse ellipse = new Ellipse
            {
                Width = width,
                Height = width,
                Tag = value,
                Stroke = stroke,
                StrokeThickness = 2
            };
            var edge = (1000 - width) / 2;
            Canvas.SetTop(ellipse, edge);
            Canvas.SetLeft(ellipse, edge);
            cancas.Children.Add(ellipse);
        }

        public string Units
        {
            get => _units;
            // A new value shows in the labels only on the next ResetBlocks.
            set => _units = value;
        }
        public IEnumerable<Polar> ItemsSource
        {
            get
            {
                return (IEnumerable<Polar>)this.GetValue(ItemsSourceProperty);
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// ItemsSourceChanged runs when a new sequence is assigned; changes inside the same
        /// sequence raise no notification.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<Polar>), typeof(PolarChart), new FrameworkPropertyMetadata(null, ItemsSourceChanged));

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PolarChart control)
            {
                control.ItemsSourceChanged();
            }
        }

        internal void ItemsSourceChanged()
        {
            // A null source clears the image; otherwise the current buffer is redrawn with the new
            // data.
            if (this.ItemsSource == null)
            {
                image.Source = null;
                return;
            }

            image.Source = this.buffer;
            this.DrawPolar();
        }

        /// <summary>
        /// The setters do not redraw; new levels take effect on the next draw.
        /// </summary>
        public double AlarmLevel { get => _alarmLevel; set => _alarmLevel = value; }
        public double WarningLevel { get => _warningLevel; set => _warningLevel = value; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Each render pass creates a fresh 96 DPI buffer sized to root, truncated to whole
            // pixels, and fills it right away.
            this.buffer = new RenderTargetBitmap((int)this.root.ActualWidth, (int)this.root.ActualHeight, 96, 96, PixelFormats.Pbgra32);

            this.image.Source = this.buffer;

            this.DrawPolar();
        }

        private void DrawPolar()
        {
            try
            {
                if (this.buffer == null)
                {
                    return;
                }

                // RenderTargetBitmap.Render draws over existing content, so the buffer is cleared
                // first.
                this.buffer.Clear();

                using (var context = drawingVisual.RenderOpen())
                {
                    _bx = root.ActualWidth;
                    _by = root.ActualHeight;
                    if (ItemsSource != null)
                    {
                        // Example: 800×600 gives a dot radius of 3.5 px, cells of 2.625 px and a
                        // 304×228 grid; cells are smaller than dots, so neighbouring dots still
                        // overlap.
                        var size = (_bx + _by) / 2 / 100 / 2;// радиус кружка
                        var nx = (int)(_bx / (size * 0.75));
                        var ny = (int)(_by / (size * 0.75));
                        bool[,] tbl = new bool[nx, ny];
                        // Both axes span [-MaxValue, MaxValue], so the plot stretches when root is
                        // not square.
                        double t = (MaxValue * -1);
                        double t1 = (MaxValue);
                        System.Drawing.Color last = palette[0];
                        foreach (var item in ItemsSource.Select(polar => polar.ToRectangular()))
                        {
                            // x и y округляем до сотен,  и сравниваем с предыдущими, дабы не рисовать одно и
                            // тоже по сто раз на одну и ту же точку
                            int k = (int)item.X.Scale(t, t1, 0, nx - 1), kk = (int)(item.Y.Scale(t, t1, 0, ny - 1));
                            // Each grid cell is drawn at most once, by the first reading that
                            // falls into it; later readings there are skipped even if their radius
                            // differs.
                            if (!tbl[k, kk])
                            {
                                tbl[k, kk] = true;
                                // Colour from radius (Z): below WarningLevel the first entry,
                                // above AlarmLevel the last, and in between a linear index.
                                // Example: levels 5 and 10 with radius 7.5 give index 255.
                                if (item.Z < WarningLevel)
                                {
                                    last = palette[0];
                                }
                                else if (item.Z > AlarmLevel)
                                {
                                    last = palette[palette.Length - 1];
                                }
                                else
                                {
                                    last = palette[(int)item.Z.Scale(WarningLevel, AlarmLevel, 0, palette.Length - 1)];
                                }

                                SolidColorBrush br = new SolidColorBrush(System.Windows.Media.Color.FromArgb(last.A, last.R, last.G, last.B));
                                var tx = (item.X).Scale(t, t1, 0, _bx);
                                var ty = (item.Y).Scale(t, t1, 0, _by);
                                // Readings beyond ±MaxValue clamp to 0 or to _bx/_by and are not
                                // drawn, although their grid cell is still marked.
                                if (tx < _bx && ty < _by && tx != 0 && ty != 0)
                                {
                                    context.DrawEllipse(br, null, new Point(tx, ty), size, size);
                                }
                            }
                        }
                    }
                }
                // The visual is rendered only after the using block has closed the DrawingContext;
                // ResetBlocks then matches labels and rings to the current MaxValue.
                buffer.Render(drawingVisual);
                ResetBlocks();
            } catch (Exception x)
            {
                OutDebugMessage(x);
            }
        }

        void OutDebugMessage(Exception exc)
        {
         
        }

        /// <summary>
        /// Same clamped map as DoubleTools.Scale, used here for label placement.
        /// </summary>
        private static double Scale(double value, double min, double max, double minScale, double maxScale)
        {
            var result = minScale + ((value - min) / (max - min) * (maxScale - minScale));

            if (double.IsNaN(result) || double.IsInfinity(result))
                return minScale;

            if (result < minScale)
            {
                return minScale;
            }
            if (result > maxScale)
            {
                return maxScale;
            }
            return result;
        }

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.Zoom(e.Delta);
            // Marking the event handled keeps the wheel from also scrolling an enclosing
            // container.
            e.Handled = true;
        }

        private void Zoom(double delta)
        {
            try
            {
                if (this.ItemsSource != null)
                {
                    double percent = 1;
                    // The step is 15% of the span from _minValue to MaxValue. A negative delta
                    // raises MaxValue, shrinking the plot, and a positive one lowers it. Example:
                    // MaxValue 10, _minValue 0, positive delta gives 8.5.
                    percent = (Math.Abs((MaxValue) - (_minValue))) * 0.15;
                    percent = delta < 0 ? percent : percent * -1;
                    this.MaxValue += percent;
                    this.DrawPolar();
                }
            }
            catch { }
        }

        private void zoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Only the sign matters: positive zooms in, negative zooms out.
            this.Zoom(1);
        }

        private void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.Zoom(-1);
        }

        MouseEventArgs _mouseArgs;
        double _minValue;

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Stored for the timer tick, which reads the position later.
            _mouseArgs = e;
            // запускаем таймер перерисовки
            this._toolTipTimer.Stop();
            this._toolTipTimer.Start();
        }
        public string Angle { get; set; }
        public string Radius { get; set; }
        public double MaxValue { get => _maxValue; set => _maxValue = value; }

        private void _toolTipTimer_Tick(object sender, EventArgs e)
        {
            // Выключаем
            this._toolTipTimer.Stop();
            if (this._mouseArgs != null && this.ItemsSource != null)
            {
                try
                {
                    var mousePoint = this._mouseArgs.GetPosition(this.root);
                    // The mouse pixel is mapped back into data units over the drawing square, then
                    // the nearest reading within a quarter of MaxValue is taken. Example: MaxValue
                    // 10 accepts readings up to 2.5 units away.
                    double t = (MaxValue * -1);
                    double t1 = (MaxValue);
                    var nx = mousePoint.X.Scale(0, (root.ActualWidth), t, t1);
                    var ny = mousePoint.Y.Scale(0, (root.ActualHeight), t, t1);
                    double max = (MaxValue * 0.25);
                    // Every reading is converted and sorted on each tick, so the cost grows with
                    // the size of ItemsSource.
                    var res = ItemsSource.Select(i => new { S = i, R = i.ToRectangular() }).
                         Select(i => new { I = i, D = Distance(i.R.X, i.R.Y, nx, ny) }).OrderBy(i => i.D).
                         FirstOrDefault(i => i.D < max);
                    if (res != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Radius and Angle here are caption strings set by the host, shown before
                        // the values.
                        sb.AppendLine($"{Radius}: {res.I.S.Radius:0.00} {Units}");
                        sb.AppendLine($"{Angle}: {res.I.S.Angle:0.0}°");
                        sb.Append($"{res.I.S.Time.ToLongDateString()} {res.I.S.Time.ToShortTimeString()}");
                        this.popupLabel.Text = sb.ToString();
                        // Closing before reopening makes the popup call PlacePopup again for the
                        // new mouse position.
                        this.popup.IsOpen = false;
                        this.popup.CustomPopupPlacementCallback =
                                new CustomPopupPlacementCallback(this.PlacePopup);
                        this.popup.IsOpen = true;
                    }
                    else if (this.popup.IsOpen)
                    {
                        this.popup.IsOpen = false;
                    }
                }
                catch
                {
                }
            }
        }

        private static double Distance(double x0, double y0, double x1, double y1)
        {
            return Math.Sqrt(Math.Pow(x0 - x1, 2) + Math.Pow(y0 - y1, 2));
        }

        public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                // Puts the popup's top-left corner at the last mouse position relative to
                // popupRoot, and returns null if that position cannot be read.
                CustomPopupPlacement placement1 = new CustomPopupPlacement(_mouseArgs.GetPosition(popupRoot), PopupPrimaryAxis.None);
                return new CustomPopupPlacement[] { placement1 };
            }
            catch
            {
                return null;
            }
        }

        public event PolarChartDataEventHandler PointSelected;
        public void OnPointSelected(PolarChartData data)
        {
            // Nothing is raised for null data or when no handler is attached.
            if (data != null && PointSelected != null)
            {
                PointSelected.Invoke(this, data);
            }
        }
        private void root_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The left button selects; any other button only closes the popup.
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.popup.IsOpen = false;
                    var mousePoint = e.GetPosition(this.root);
                    double t = (MaxValue * -1);
                    double t1 = (MaxValue);
                    var nx = mousePoint.X.Scale(0, (root.ActualWidth), t, t1);
                    var ny = mousePoint.Y.Scale(0, (root.ActualHeight), t, t1);
                    // A click accepts a wider radius than hovering, 40% of MaxValue, which is 4
                    // units for MaxValue 10. Without ItemsSource, Select throws and the catch
                    // below absorbs it.
                    double max = (MaxValue * 0.4);
                    var res = ItemsSource.Select(i => new { S = i, R = i.ToRectangular() }).
                         Select(i => new { I = i, D = Distance(i.R.X, i.R.Y, nx, ny) }).OrderBy(i => i.D).
                         FirstOrDefault(i => i.D < max);
                    if (res != null)
                    {
                        OnPointSelected(new PolarChartData(res.I.S));
                    }
                }
                else
                {
                    this.popup.IsOpen = false;
                }
            }
            catch { }
        }
    }
}
