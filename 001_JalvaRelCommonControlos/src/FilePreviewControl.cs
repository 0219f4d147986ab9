/*
 * Previews the file whose path is set in Value inside the root panel. PDFs open in a WebBrowser
 * that is reused between PDFs. PNG, JPEG and BMP files open as an Image in a clipping Border that
 * can be zoomed, panned and reset by mouse or touch. Every change of Value goes through the static
 * callback to ValueChanged, which rebuilds root's children; a null or missing path disposes and
 * removes them, and other extensions leave the current children alone. The EXIF orientation of an
 * image becomes a rotation on root's LayoutTransform, which the drag handler undoes so panning
 * follows the pointer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using netExtensionLib.Wpf;

namespace JalvaRel.CommonControlos
{
    /// <summary>
    /// Interaction logic for FilePreviewControl.xaml
    /// </summary>
    public partial class FilePreviewControl : UserControl, IDisposable
    {
        public FilePreviewControl()
        {
            InitializeComponent();
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(FilePreviewControl), new FrameworkPropertyMetadata(null, ValueChanged));

        /// <summary>
        /// The static property callback only forwards to the instance method for this control.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ret = d as FilePreviewControl;
            if (ret != null)
            {
                ret.ValueChanged();
            }
        }

        /// <summary>
        /// Translate offset at the moment a mouse drag began; each move adds the pointer offset to
        /// it.
        /// </summary>
        Point origin;
        /// <summary>
        /// Pointer position, relative to this control, where the current drag began.
        /// </summary>
        Point start;

        internal void ValueChanged()
        {
            try
            {
                // Dispose runs before Clear so that a WebBrowser still in root is disposed, not
                // just detached.
                if (this.Value == null || !File.Exists(this.Value))
                {
                    Dispose();
                    this.root.Children.Clear();
                    return;
                }

                var fi = new FileInfo(this.Value);
                // A WebBrowser already shown is kept for the next PDF, and only its Source
                // changes.
                var browser = this.root.Children.OfType<WebBrowser>().FirstOrDefault();
                switch (fi.Extension.ToLowerInvariant())
                {
                    case ".pdf":
                        if (browser == null)
                        {
                            root.Children.Clear();
                            browser = new WebBrowser();
                            root.Children.Add(browser);
                        }
                        browser.Source = new Uri(string.Format("file:///{0}", this.Value.Replace("\\", "/")));
                        break;
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                        // Switching to an image disposes any browser before it is removed from
                        // root.
                        if (browser != null)
                        {
                            browser.Dispose();
                        }
                        root.Children.Clear();
                        // Drops the previous image's rotation, so an image without orientation
                        // data is not shown turned.
                        root.LayoutTransform = null;

                        // The group holds a ScaleTransform and a TranslateTransform; the pan and
                        // zoom handlers find each by type.
                        var control = new Image
                        {
                            RenderTransformOrigin = new Point(0.5, 0.5),
                            RenderTransform = new TransformGroup
                            {
                                Children = new TransformCollection
                                {
                                    new ScaleTransform(),
                                    new TranslateTransform()
                                }
                            },
                        };

                        int? angle = null;
                        control.Source = FromFile(this.Value, out angle);
                        if (angle != null)
                        {
                            var rotateTransform = new RotateTransform
                            {
                                Angle = (double)angle
                            };
                            // The rotation goes on root's LayoutTransform, so layout is measured
                            // on the turned image and a 90 degree photo fits the panel in portrait
                            // shape.
                            root.LayoutTransform = rotateTransform;
                        }

                        // A transparent background makes empty border area hit-testable for
                        // double-click and touch, and ClipToBounds keeps a zoomed image inside the
                        // border.
                        var border = new Border
                        {
                            IsManipulationEnabled = true,
                            Background = Brushes.Transparent,
                            ClipToBounds = true,
                            Child = control
                        };

                        HandlePanZoom(control, border);

                        root.Children.Add(border);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box titled with the owning window's title.
                MessageBox.Show(ex.Message, Window.GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Remembers earlier taps so that TouchDown can recognise a double tap.
        /// </summary>
        private TouchUtils _touchUtils = new TouchUtils();

        /// <summary>
        /// Restores scale 1, offset 0 and a centred origin, undoing both mouse and touch pan and
        /// zoom.
        /// </summary>
        private void ResetPanZoom(Image image)
        {
            ScaleTransform scale = (ScaleTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is ScaleTransform);
            TranslateTransform translateTransform = (TranslateTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is TranslateTransform);
            scale.ScaleX = scale.ScaleY = 1;
            translateTransform.X = translateTransform.Y = 0;
            image.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        private void HandlePanZoom(Image image, Border border)
        {
            image.MouseWheel += delegate(object s, MouseWheelEventArgs e)
            {
                // Each wheel event changes scale by a fixed 0.2, whatever the size of Delta.
                var zoom = e.Delta > 0 ? .2 : -.2;

                Point p = e.GetPosition(image);

                ScaleTransform scale = (ScaleTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is ScaleTransform);
                scale.ScaleX += zoom;
                scale.ScaleY += zoom;
                // Scale never drops below 0.2; e.g. zooming out from 0.3 gives 0.1, which is
                // raised to 0.2.
                scale.ScaleX = Math.Max(scale.ScaleX, .2);
                scale.ScaleY = Math.Max(scale.ScaleY, .2);

                // Above the floor, the zoom origin moves to the pointer: at (100, 50) on a 400 by
                // 200 image it becomes (0.25, 0.25). At the floor the origin stays where it is.
                if (scale.ScaleX > 0.2 && scale.ScaleY > 0.2)
                {
                    image.RenderTransformOrigin = new Point(p.X / image.ActualWidth, p.Y / image.ActualHeight);
                }

                e.Handled = true;
            };

            // Double-clicking the border area outside the image also resets the view.
            border.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                if (e.ClickCount == 2)
                    ResetPanZoom(image);
            };

            // A double-click resets the view; a single press captures the mouse and records where
            // the drag began and the offset it began from.
            image.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                if (e.ClickCount == 2)
                {
                    ResetPanZoom(image);
                }
                else
                {
                    image.CaptureMouse();
                    TranslateTransform tt = (TranslateTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is TranslateTransform);
                    start = e.GetPosition(this);
                    origin = new Point(tt.X, tt.Y);
                }
                e.Handled = true;
            };

            image.MouseMove += delegate(object s, MouseEventArgs e)
            {
                // Panning happens only while the image holds capture, between left button down and
                // up.
                if (!image.IsMouseCaptured) return;

                TranslateTransform tt = ((TranslateTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is TranslateTransform));
                // Current position minus start, e.g. a move from (10, 10) to (30, 15) gives an
                // offset of (20, 5).
                Vector v = start - e.GetPosition(this);

                var x = -v.X;
                var y = -v.Y;

                // A screen offset is turned back through the inverse rotation into the image's own
                // axes; under 180 degrees a drag of (20, 0) becomes (-20, 0).
                var transform = this.root.LayoutTransform as RotateTransform;
                if (transform != null)
                {
                    var point = transform.Inverse.Transform(new Point(x, y));
                    x = point.X;
                    y = point.Y;
                }

                tt.X = origin.X + x;
                tt.Y = origin.Y + y;

                e.Handled = true;
            };

            image.TouchDown += delegate(object s, TouchEventArgs e)
            {
                if (_touchUtils.IsDoubleTap(image, e))
                {
                    ResetPanZoom(image);
                    e.Handled = true;
                }
            };
            // Releasing capture ends the pan begun on button down.
            image.MouseLeftButtonUp += delegate(object s, MouseButtonEventArgs e)
            {
                image.ReleaseMouseCapture();
            };
            // Touch pinch and drag: scale is multiplied by the gesture factor and the translation
            // is added to the offset.
            border.ManipulationDelta += delegate(object o, ManipulationDeltaEventArgs e)
            {
                ScaleTransform scale = (ScaleTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is ScaleTransform);
                TranslateTransform translateTransform = (TranslateTransform)((TransformGroup)image.RenderTransform).Children.First(tr => tr is TranslateTransform);
                scale.ScaleX *= e.DeltaManipulation.Scale.X;
                // Both axes take the X factor, so the image keeps its aspect ratio.
                scale.ScaleY *= e.DeltaManipulation.Scale.X;
                translateTransform.X += e.DeltaManipulation.Translation.X;
                translateTransform.Y += e.DeltaManipulation.Translation.Y;
                e.Handled = true;
            };
        }

        /// <summary>
        /// OnLoad decodes the whole image when the frame is created, so the file is not held open
        /// afterwards.
        /// </summary>
        public static BitmapSource FromFile(string path, out int? angle)
        {
            var frame = BitmapFrame.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            angle = GetAngle(frame.Metadata as BitmapMetadata);
            return frame;
        }

        /// <summary>
        /// Maps the EXIF orientation values 3, 6 and 8 to 180, 90 and 270 degrees. Missing
        /// metadata, a missing tag or any other value gives null, which means no rotation.
        /// </summary>
        private static int? GetAngle(BitmapMetadata bmData)
        {
            if (bmData == null)
            {
                return null;
            }

            // Reads tag 274, the EXIF Orientation tag, from the APP1 metadata block.
            var orientation = bmData.GetQuery("/app1/ifd/exif:{uint=274}");
            if (orientation == null)
            {
                return null;
            }

            switch (Convert.ToInt32(orientation))
            {
                case 3:
                    return 180;
                case 6:
                    return 90;
                case 8:
                    return 270;
                default:
                    return null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes every disposable child of root, such as the WebBrowser, but leaves them in
        /// root; ValueChanged clears them afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in this.root.Children.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }

        #endregion
    }
}
