/*
 * Draws a temperature profile along a distance axis as a bar chart into an off-screen bitmap shown
 * by the image element, with alarm, warning and average lines, text labels, a marker at the
 * hottest reading and joint icons along a cable strip. OnRender sizes the bitmap to root and calls
 * Redraw; until then _buffer is null and Redraw only rebuilds the joint icons. Setting Values,
 * Warning, Alarm or FixedColor redraws at once, UpdateScale queues a redraw on the dispatcher, and
 * a size change of root reallocates the bitmap through CheckScale. Redraw bins readings into
 * distance slots, stretches them to 512 columns and scales heights to a padded temperature range.
 * It then calls SetupCable, which places the overlay elements in the same horizontal scale.
 */
using netExtensionLib.Colors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using JalvaRel.CommonControlos.Properties;
namespace JalvaRel.CommonControlos
{
    /// <summary>
    /// Interaction logic for TemperatureScale.xaml
    /// </summary>
    public partial class TemperatureScale : UserControl
    {
        /// <summary>
        /// Readings at or below this value count as missing: they are left out of the bars, the
        /// averages and the maximum, and runs of them form the cut region.
        /// </summary>
        const double NULL_TEMPERATURE = -273.15;
        /// <summary>
        /// 256 colours, picked by a reading's place in the colour range when FixedColor is off;
        /// Redraw indexes it from 0 to 255.
        /// </summary>
        System.Drawing.Color[] _palette = ColorTools.PRPD(256);
        double? _min;
        double? _max;
        /// <summary>
        /// Only changes the distance shown in the maximum label, which is then measured from
        /// MinDistance.
        /// </summary>
        public bool ScaleFromZero { get; set; }
        /// <summary>
        /// Lower bound of the colour range, used only when Max is also set; otherwise the palette
        /// spans the lowest to highest valid reading. Setting Min or Max does not redraw.
        /// </summary>
        public double? Min
        {
            get { return _min; }
            set { _min = value; }
        }
        public double? Max
        {
            get { return _max; }
            set { _max = value; }
        }
        /// <summary>
        /// Threshold for the orange line and, with FixedColor, the level above which bars turn
        /// gold.
        /// </summary>
        double _warning = 65;
        public double Warning
        {
            get { return _warning; }
            set {
                // Equal values return early, so assigning the same threshold again does not
                // redraw.
                if (_warning == value)
                    return;
                _warning = value;
                Redraw();
            }
        }

        /// <summary>
        /// Threshold for the red line and for red bars with FixedColor; the top of the vertical
        /// range is raised to at least this value.
        /// </summary>
        double _alarm = 90;

        public double Alarm
        {
            get { return _alarm; }
            set {
                if (_alarm == value)
                    return;
                _alarm = value;
                Redraw();
            }
        }
        /// <summary>
        /// Joint markers drawn on the cable. Replacing the list does not redraw, and Redraw
        /// rebuilds the icons only when their number differs from the number of joints.
        /// </summary>
        List<TemperatureScaleJoint> _voids = new List<TemperatureScaleJoint>();

        public List<TemperatureScaleJoint> Voids
        {
            get { return _voids; }
            set { _voids = value; }
        }
        /// <summary>
        /// Bitmap at the pixel size of root, recreated by Render and null until the first render
        /// where root has a size.
        /// </summary>
        RenderTargetBitmap _buffer;
        public TemperatureScale()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates one icon per joint, with the picture chosen by joint type, and keeps the joint
        /// in Tag so SetupCable can place the icon by distance.
        /// </summary>
        void AddJoints()
        {
            try
            {
                jointRoot.Children.Clear();
                for (int i = 0; i < _voids.Count; i++)
                {
                    string uri;
                    switch (_voids[i].Type)
                    {
                        case TemperatureScaleJointType.Start:
                            uri = @"joint_e_s.png";
                            break;
                        case TemperatureScaleJointType.End:
                            uri = @"joint_e_f.png";
                            break;
                        default:
                            uri = @"joint_e.png";
                            break;
                    }
                    var image = new Image { ClipToBounds = true, Stretch = Stretch.Fill, ToolTip = _voids[i].Name, HorizontalAlignment = HorizontalAlignment.Left, Tag = _voids[i], Height = 12, Width = 10, Source = GetImage(uri) };
                    jointRoot.Children.Add(image);
                    // Hovering dims an icon to 70% opacity and leaving restores it.
                    image.MouseEnter += source_MouseEnter;
                    image.MouseLeave += source_MouseLeave;
                }
            }
            catch { }
        }

        private void source_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as FrameworkElement).Opacity = 1.0;
        }

        private void source_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as FrameworkElement).Opacity = 0.7;
        }
        /// <summary>
        /// Loads a picture from the Images folder of this assembly through a pack URI.
        /// </summary>
        ImageSource GetImage(string uri)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(@"pack://application:,,,/JalvaRel.CommonControlos;component/Images/" + uri);
            image.EndInit();
            return image;
        }


        /// <summary>
        /// Fills gaps in a list sorted by distance with one entry per unit step, repeating the last
        /// value seen; exact distance matches keep the original entries. For distances 0, 1, 3 with
        /// values 10, 11, 13 the result is 0:10, 1:11, 2:11, 3:13. Steps start at the first entry's
        /// distance, so only the first and last entries fix the span and entries off those steps
        /// are not matched.
        /// </summary>
        public static List<TemperatureScaleValue> AverageValues(List<TemperatureScaleValue> value)
        {
            List<TemperatureScaleValue> result = new List<TemperatureScaleValue>();
            if (value.Count == 0)
                return result;
            var start = value[0].Distance;
            var end = value[value.Count - 1].Distance;
            result = new List<TemperatureScaleValue>();
            TemperatureScaleValue lastSetted = null;
            for (double i = start; i <= end; i++)
            {
                var item = value.FirstOrDefault(v => v.Distance == i);
                if (item != null)
                {
                    result.Add(item);
                    lastSetted = item;
                }
                else if (lastSetted != null)
                {
                    result.Add(new TemperatureScaleValue { Distance = i, Value = lastSetted.Value });
                }
            }
            return result;
        }

        List<TemperatureScaleValue> _values = new List<TemperatureScaleValue>();

        public List<TemperatureScaleValue> Values
        {
            get { return _values; }
            set
            {
                _values = value;
                // If root's size no longer matches the bitmap, CheckScale reallocates and redraws
                // it, so the setter skips its own redraw.
                if (CheckScale())
                    return;
                Redraw();
            }
        }
        /// <summary>
        /// Reused by each redraw; RenderOpen replaces its previous content before it is rendered
        /// into _buffer.
        /// </summary>
        DrawingVisual drawingVisual = new DrawingVisual();
        /// <summary>
        /// Each render pass allocates a fresh bitmap and redraws into it; when root has no size yet
        /// nothing is drawn and base rendering is skipped.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            try
            {
                if (!Render())
                    return;
                base.OnRender(drawingContext);
            }
            catch
            {
                base.OnRender(drawingContext);
            }
        }


        /// <summary>
        /// Returns false when root is zero in either dimension and leaves the current bitmap in
        /// place; otherwise the new 96 DPI bitmap is shown by image and filled by Redraw.
        /// </summary>
        private bool Render()
        {
            if ((int)root.ActualWidth == 0 || (int)root.ActualHeight == 0)
                return false;
            _buffer = new RenderTargetBitmap((int)root.ActualWidth, (int)root.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            image.Source = _buffer;
            Redraw();
            return true;
        }
        /// <summary>
        /// Maps value linearly from min..max to minScale..maxScale, clamping at both ends; a NaN or
        /// infinite result falls back to minScale, and when min equals max a value at that point
        /// gives minScale. Example: Scale(50, 0, 100, 0, 200) gives 100 and Scale(150, 0, 100, 0,
        /// 200) gives 200.
        /// </summary>
        static double Scale(double value, double min, double max, double minScale, double maxScale)
        {
            if (value <= min)
                return minScale;
            if (value >= max)
                return maxScale;
            var result = minScale + ((value - min) / (max - min)) * (maxScale - minScale);
            if (double.IsNaN(result) || double.IsInfinity(result))
                return minScale;
            if (result < minScale) return minScale;
            if (result > maxScale) return maxScale;
            return result;
        }
        double? _dMin;
        double? _dMax;
        /// <summary>
        /// Fixes the distance window used for binning and for the cable in place of the readings'
        /// extent; the redraw runs later at background priority on the dispatcher.
        /// </summary>
        public void UpdateScale(double min, double max)
        {
            _dMin = min;
            _dMax = max;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Redraw();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// ActualMin and ActualMax expose the padded temperature range of the last redraw that had
        /// readings; they keep their old values when the list is empty.
        /// </summary>
        double _actualMin;
        public double ActualMin
        {
            get { return _actualMin; }
        }
        double _actualMax;
        public double ActualMax
        {
            get { return _actualMax; }
        }
        /// <summary>
        /// The forced range applies only when both ForceActualMin and ForceActualMax are set; it
        /// replaces the data range for bar heights and lines, while ActualMin and ActualMax still
        /// report the data range. Setting either does not redraw.
        /// </summary>
        double? _forceActualMin;
        public double? ForceActualMin
        {
            get { return _forceActualMin; }
            set
            {
                if (_forceActualMin == value)
                    return;
                _forceActualMin = value;
            }
        }
        double? _forceActualMax;
        public double? ForceActualMax
        {
            get { return _forceActualMax; }
            set
            {
                if (_forceActualMax == value)
                    return;
                _forceActualMax = value;
            }
        }
        /// <summary>
        /// Switches bars from the palette to green, gold and red chosen by Warning and Alarm.
        /// </summary>
        bool _fixedColor;

        public bool FixedColor
        {
            get { return _fixedColor; }
            set {
                if (_fixedColor == value)
                    return;
                _fixedColor = value;
                Redraw();
            }
        }
        /// <summary>
        /// MinDistance and MaxDistance give the cable's span when UpdateScale has not been called;
        /// MinDistance also offsets the maximum label when ScaleFromZero is set.
        /// </summary>
        double? _minDistance;

        public double? MinDistance
        {
            get { return _minDistance; }
            set { _minDistance = value; }
        }

        double? _maxDistance;

        public double? MaxDistance
        {
            get { return _maxDistance; }
            set { _maxDistance = value; }
        }
        bool _useMinAsStart;

        public bool UseMinAsStart
        {
            get { return _useMinAsStart; }
            set { _useMinAsStart = value; }
        }



        /// <summary>
        /// A run of consecutive missing readings from C0 to C1; a run at a single distance has C0
        /// equal to C1 and is ignored.
        /// </summary>
        class Cut
        {
            public bool CanUse()
            {
                return C0 < C1;
            }

            public double C0 { get; set; }
            public double C1 { get; set; }
        }
        /// <summary>
        /// Hottest valid reading of the last redraw; SetupCable moves the poly marker to its
        /// distance.
        /// </summary>
        TemperatureScaleValue _maxValue;
        private void Redraw()
        {
            try
            {
                // Cleared so SetupCable leaves the marker untouched unless this redraw finds a
                // maximum.
                _maxValue = null;
                if (_voids != null && jointRoot.Children.Count != _voids.Count)
                {
                    AddJoints();
                }
                // Before the first successful Render there is nowhere to draw, so only the joint
                // icons are updated.
                if (_buffer == null)
                    return;
                var resolution = 512;
                _buffer.Clear();
                using (var context = drawingVisual.RenderOpen())
                {
                    var width = _buffer.Width;
                    var height = _buffer.Height;


                    // When Values is null nothing is drawn and the cleared bitmap is rendered
                    // empty.
                    if (Values != null)
                    if (Values.Count > 0 && Values.Any())
                    {
                            // Valid readings only; missing ones stay in Values and the binning
                            // loop turns them into cuts.
                            var nonNullValues = Values.Where(v => v.Value > NULL_TEMPERATURE).ToArray();
                            _actualMin = 0;
                            _actualMax = Alarm;
                            // The slot count starts at the number of readings, capped at 512.
                            resolution = Math.Min(Values.Count, resolution);
                        var maxT = nonNullValues.OrderByDescending(v => v.Value).FirstOrDefault();
                            double min = 0;
                            double max = 0;
                            if (maxT != null)
                                _actualMax = maxT.Value;
                            // With both Min and Max set the palette uses them while the bottom of
                            // the vertical range still comes from the data; otherwise both come
                            // from the lowest and highest valid readings and stay 0 when there are
                            // none.
                            if (Min.HasValue && Max.HasValue)
                            {
                                min = Min.Value;
                                max = Max.Value;
                                if (nonNullValues.Length > 0)
                                    _actualMin = nonNullValues.Min(i => i.Value);
                            }
                            else
                            {
                                var minT = nonNullValues.OrderBy(v => v.Value).FirstOrDefault();
                                if (minT != null)
                                {
                                    min = minT.Value;
                                    _actualMin = minT.Value;
                                }
                                if (maxT != null)
                                    max = maxT.Value;
                            }
                            // Mean of all valid readings, used for the dashed line and its label;
                            // the average text further down counts only readings inside the
                            // distance window.
                            double? avgValue = null;
                            if (nonNullValues.Length != 0)
                                avgValue = nonNullValues.Average(v => v.Value);
                            double dMax, dMin;
                            // The window from UpdateScale wins when set; otherwise it is the span
                            // of all readings, missing ones included.
                            if (_dMin.HasValue && _dMax.HasValue)
                            {
                                dMax = _dMax.Value;
                                dMin = _dMin.Value;
                            }
                            else
                            {
                                dMax = Values.Max(v => v.Distance);
                                dMin = Values.Min(v => v.Distance);
                            }

                            // One slot per distance unit at most, never more than the number of
                            // values or 512, and at least 2. For example, 300 values over 1000 m give 300 slots
                            // of about 3.3 m each.
                            resolution = Math.Max(2, Math.Min((int)Math.Abs(dMax - dMin), resolution));
                            int m = 0;
                            // Each slot holds the highest reading binned into it; NaN marks an
                            // empty slot, which draws no bar.
                            double[] array = new double[resolution];
                            for (int i = 0; i < resolution; i++)
                            {
                                array[i] = double.NaN;
                            }
                            double w;
                            var c = _palette.Length - 1;
                            // Readings up to 5 units outside the window are still used; Scale
                            // clamps them into the first or last slot.
                            var valRight = dMax + 5;
                            var valLeft = dMin - 5;
                            List<Cut> cuts = new List<Cut>();
                            Cut current = null;
                            double summ = 0, count = 0;
                            // pmin and pmax track the distance of every reading, including those
                            // outside the window; pmax ends the cut band.
                            double pmin = double.MaxValue, pmax = double.MinValue;
                            foreach (var item in _values)
                            {
                                pmin = Math.Min(pmin, item.Distance);
                                pmax = Math.Max(pmax, item.Distance);
                                if (item.Distance < valLeft || item.Distance > valRight)
                                    continue;
                                // A missing reading opens a cut if none is open and moves its end
                                // to this distance; a valid reading closes it, so each run between
                                // valid readings becomes its own Cut.
                                if (item.Value <= NULL_TEMPERATURE)
                                {
                                    if (current == null)
                                    {
                                        current = new Cut { C0 = item.Distance };
                                        cuts.Add(current);
                                    }
                                    current.C1 = item.Distance;
                                }
                                else
                                {
                                    if (current != null)
                                        current = null; ;
                                    summ += item.Value;
                                    count++;
                                    // Slot index is the rounded place of the distance in the
                                    // window. Example: a 0 to 1000 window with 300 slots puts
                                    // distance 500 at round(500 / 1000 × 299) = round(149.5) =
                                    // 150.
                                    m = (int)Math.Round(Scale(item.Distance, dMin, dMax, 0, resolution - 1), 0);
                                    if (double.IsNaN(array[m]))
                                    {
                                        array[m] = item.Value;
                                    }
                                    else
                                    {
                                        array[m] = Math.Max(array[m], item.Value);
                                    }
                                }
                            }
                            // Fewer than 512 slots are stretched to 512 by linear interpolation,
                            // and gaps stay gaps.
                            if (resolution < 512)
                            {
                                array = Interpolate(array, 512);
                                resolution = 512;
                            }
                            var interval = width / resolution;
                            double res2 = 0;
                            var brush = Brushes.Green;

                            // The top is raised to at least Alarm, then the range gets 20% of its
                            // size below and 5% above. Example: lowest 20, highest 80 and Alarm 90
                            // give 20 to 90, diff 70, and a final range of 6 to 93.5.
                            _actualMax = Math.Max(_alarm, _actualMax);
                            var diff = Math.Abs(_actualMax - _actualMin);
                            _actualMin -= diff * 0.2;
                            _actualMax += diff * 0.05;

                            var rmin = _actualMin;
                            var rmax = _actualMax;
                            // The stored forced maximum is itself raised to Alarm, so the property
                            // reads back the raised value.
                            if (_forceActualMin.HasValue && _forceActualMax.HasValue)
                            {
                                _forceActualMax = Math.Max(_forceActualMax.Value, _alarm);
                                diff = Math.Abs(_forceActualMax.Value - _forceActualMin.Value);
                                rmin = _forceActualMin.Value - diff * 0.2;
                                rmax = _forceActualMax.Value + diff * 0.05;
                            }
                            context.DrawRectangle(Brushes.WhiteSmoke, null, new System.Windows.Rect(0, 0, width, height));
                            for (int i = 0; i < resolution; i++)
                            {
                                m = 0;
                                // With FixedColor a reading above Warning is gold and above Alarm
                                // red; otherwise the palette index is its place between min and
                                // max, truncated to 0..255.
                                if (!double.IsNaN(array[i]))
                                {
                                    if (FixedColor)
                                    {
                                        brush = Brushes.Green;
                                        if (array[i] > Warning)
                                            brush = Brushes.Gold;
                                        if (array[i] > Alarm)
                                            brush = Brushes.Red;
                                    }
                                    else
                                    {
                                        m = (int)Scale(array[i], min, max, 0, c);
                                        brush = _palette[m].ToWpfBrush();
                                    }
                                    // Bar height is the reading's place in the padded range, drawn
                                    // upward from the bottom edge because WPF y grows downward.
                                    res2 = Scale(array[i], rmin, rmax, 0, height);
                                    // x is the slot's place across the full width; each bar is
                                    // interval wide, so neighbouring bars meet.
                                    w = Scale(i, 0, resolution, 0, width);
                                    context.DrawRectangle(brush, new System.Windows.Media.Pen(brush, 1), new System.Windows.Rect(w, height - res2, interval, res2));
                                }
                            }
                            // Threshold lines use the same vertical mapping as the bars.
                            var line = height - Scale(_alarm, rmin, rmax, 0, height);
                            context.DrawLine(new System.Windows.Media.Pen(Brushes.Red, 1), new System.Windows.Point(0, line), new System.Windows.Point(width, line));
                            line = height - Scale(_warning, rmin, rmax, 0, height);
                            context.DrawLine(new System.Windows.Media.Pen(Brushes.Orange, 1), new System.Windows.Point(0, line), new System.Windows.Point(width, line));
                            if (avgValue.HasValue)
                            {
                                var l = Scale(avgValue.Value, rmin, rmax, 0, height);
                                line = height - l;
                                context.DrawLine(new System.Windows.Media.Pen(Brushes.Blue, 1) { DashStyle = new DashStyle(new double[] { 5 }, 5) }, new System.Windows.Point(0, line), new System.Windows.Point(width, line));
                                // The bottom margin centres the average label on the dashed line;
                                // its text shows whole degrees.
                                zeroBox.Margin = new Thickness(0, 0, 0, l - zeroBox.ActualHeight / 2);
                                zeroBox.Text = string.Format("{0:0}°C", avgValue.Value);
                            }
                            else
                            {
                                zeroBox.Text = null;
                            }
                            aBox.Text = string.Format("{0:0}°C", _alarm);

                            _maxValue = maxT;
                            // A blank band bordered in grey runs from the start of the earliest
                            // usable cut to the farthest reading, covering bars and lines already
                            // drawn there; cutBox sits just right of the band's start.
                            if (cuts.Any(cut => cut.CanUse()))
                            {
                                var cutStart = Scale(cuts.Where(cut => cut.CanUse()).Min(cut => cut.C0), dMin, dMax, 0, width);
                                var end = Scale(pmax, dMin, dMax, 0, width);
                                context.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(cutStart, 0, end - cutStart, height));
                                context.DrawLine(new Pen(Brushes.Gray, 1), new System.Windows.Point(cutStart, 0), new System.Windows.Point(cutStart, height));
                                context.DrawLine(new Pen(Brushes.Gray, 1), new System.Windows.Point(end, 0), new System.Windows.Point(end, height));

                                cutBox.Margin = new Thickness(cutStart + width * 0.01, 0, 0, 0);
                                if (cutBox.Visibility != System.Windows.Visibility.Visible)
                                    cutBox.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                if (cutBox.Visibility != System.Windows.Visibility.Collapsed)
                                    cutBox.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            // Runs after _maxValue is set, so the marker follows this redraw's
                            // maximum.
                            SetupCable(width);
                            // This average counts only valid readings inside the distance window,
                            // rounded to one decimal.
                            if (count > 0)
                                minBlock.Text = string.Format("{0} {1}°C", Properties.Resources.AverageValue, Math.Round(summ / count, 1));
                            else
                                minBlock.Text = string.Format("{0} ~", Properties.Resources.AverageValue);
                            if (maxT != null)
                            {
                                var distance = maxT.Distance;
                                // With ScaleFromZero the label shows the distance measured from
                                // MinDistance.
                                if (ScaleFromZero && MinDistance.HasValue)
                                    distance -= MinDistance.Value;
                                maxBlock.Text = string.Format("{0} {1}°C, L={2:0}м", Properties.Resources.MaxValue, Math.Round(maxT.Value, 1), distance);
                            }
                            else
                            {
                                maxBlock.Text = string.Format("{0} ~", Properties.Resources.MaxValue);
                            }
                        }
                        else
                    {
                        // With no readings the overlays are still placed and the labels show
                        // placeholders.
                        SetupCable(width);
                        zeroBox.Text = null;

                        aBox.Text = string.Format("{0:0}°C", _alarm);
                        minBlock.Text = string.Format("{0} ~", Properties.Resources.AverageValue);
                        maxBlock.Text = string.Format("{0} ~", Properties.Resources.MaxValue);
                        context.DrawRectangle(Brushes.WhiteSmoke, null, new System.Windows.Rect(0, 0, width, height));
                    }
                }
                // Copies the visual into the bitmap shown by image; an exception above skips this
                // step and is swallowed.
                _buffer.Render(drawingVisual);
            }
            catch { }
        }

        /// <summary>
        /// Places the maximum marker, the cable strip and the joint icons across width bx, like the
        /// chart. The span comes from UpdateScale's window, else MinDistance and MaxDistance, else
        /// the readings' extent, and is shifted to start at 0. Example: span 100 to 600 with width
        /// 500 puts a maximum at 350 at x = 250. Nothing is placed when only one bound is known.
        /// </summary>
        private void SetupCable(double bx)
        {
            try
            {
                var minD = _minDistance;
                var maxD = _maxDistance;
                if (_dMin.HasValue && _dMax.HasValue)
                {
                    minD = _dMin;
                    maxD = _dMax;
                }
                if (!minD.HasValue && !maxD.HasValue && _values.Count > 0)
                {
                    minD = _values.Min(v => v.Distance);
                    maxD = _values.Max(v => v.Distance);
                }
                if (minD.HasValue && maxD.HasValue)
                {
                    double offset = minD.Value;
                    maxD = maxD - offset;
                    minD = minD - offset;
                    if (_maxValue != null)
                    {
                    var x = Scale(_maxValue.Distance - offset, minD.Value, maxD.Value, 0, bx);
                        poly.Margin = new Thickness(x, 0, 0, -6);
                        SetVisible(poly, _maxValue.Distance -offset, minD.Value, maxD.Value);
                    }


                    // After the shift the span runs from 0 to maxD, so the cable starts 2.5 from
                    // the left and is bx − 2.5 wide; a zero-length span gives width 0.
                    cable.Margin = new Thickness(Scale(0, minD.Value, maxD.Value, 0, bx) + 2.5, 2.5, 2.5, 2.5);
                    cable.Width = Math.Max(Scale(maxD.Value - minD.Value, minD.Value, maxD.Value, 0, bx) - cable.Margin.Left, 0);
                    foreach (var item in jointRoot.Children.OfType<Image>())
                    {
                        var joint = item.Tag as TemperatureScaleJoint;
                        if (joint != null)
                        {
                            var X = Scale(joint.Distance - offset, minD.Value, maxD.Value, 0, bx);
                            // Icons are centred on their joint's distance by moving them left by
                            // half their width.
                            item.Margin = new Thickness(X - item.Width / 2, 0, 0, 0);
                        }
                    }
                }
            }
            catch {

            }
        }

        /// <summary>
        /// Resamples array to count entries: source index i lands at round(i × (count − 1) /
        /// (length − 1)) and entries between landing points are filled linearly. Example: 3 entries
        /// into 512 put index 1 at 256 and index 2 at 511, so entries 0 to 255 step from array[0]
        /// towards array[1]. A segment touching NaN is filled with NaN.
        /// </summary>
        static double[] Interpolate(double[] array, int count)
        {
            if (array.Length < 2)
                return array;
            double[] result = new double[count];

            int previous = 0;
            int current = 0;
            for (int i = 1; i < array.Length; i++)
            {
                current = (int)Math.Round(Scale(i, 0, array.Length - 1, 0, count - 1), 0);
                if (double.IsNaN(array[i - 1]) || double.IsNaN(array[i]))
                {
                    for (int j = previous; j < current; j++)
                    {
                        result[j] = double.NaN;
                    }
                    previous = current;
                    continue;
                }
                var dif = (array[i] - array[i - 1]) / (current - previous);
                var v = array[i - 1];
                for (int j = previous; j < current; j++)
                {
                    result[j] = v;
                    v += dif;
                }
                previous = current;
            }
            return result;
        }

        /// <summary>
        /// Shows the element when distance lies inside the span widened by 5 units, else hides it
        /// while keeping its layout space; returns whether it ends up visible.
        /// </summary>
        private bool SetVisible(UIElement element, double distance, double minD, double maxD)
        {
            if (distance > minD - 5 && distance < maxD + 5)
                if (element.Visibility != System.Windows.Visibility.Visible)
                {
                    element.Visibility = System.Windows.Visibility.Visible;
                    return true;
                }
                else
                    return true;
            else
                if (element.Visibility != System.Windows.Visibility.Hidden)
            {
                element.Visibility = System.Windows.Visibility.Hidden;
                return false;
            }
            return false;

        }
        private System.Windows.Media.FormattedText GetFormattedText(string text)
        {
            return null;
        }

        /// <summary>
        /// Raises DetailsNeeded with the click's routed event arguments.
        /// </summary>
        private void details_Click(object sender, RoutedEventArgs e)
        {
            OnDetailsNeeded(e);
        }
        /// <summary>
        /// Reports Collapsed and ignores assignments while the details element is absent.
        /// </summary>
        public Visibility DetailsVisibility
        {
            get { if (details == null) return Visibility.Collapsed; return details.Visibility; }
            set { if (details == null) return; details.Visibility = value; }
        }

        public event EventHandler DetailsNeeded;
        protected virtual void OnDetailsNeeded(EventArgs e)
        {
            if (DetailsNeeded != null)
                DetailsNeeded(this, e);
        }

        /// <summary>
        /// A size change of root reallocates and redraws the bitmap when it no longer matches.
        /// </summary>
        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckScale();
        }

        /// <summary>
        /// Returns true only when it re-rendered at root's new size, which includes a redraw, so
        /// callers can skip their own; returns false with no bitmap yet or on an exception.
        /// </summary>
        private bool CheckScale()
        {
            try
            {
                if (_buffer == null)
                    return false;
                var width = (int)root.ActualWidth;
                var height = (int)root.ActualHeight;
                if (_buffer.Width != width || _buffer.Height != height)
                {
                    Render();
                    return true;
                }
                return false;
            }
            catch { return false; }
        }
    }
}
