// Test stand-in for WPF's PresentationCore (absent on Linux): the text and colour types the report writer reads, and the image types Utilities names.
namespace System.Windows
{
    public class UIElement { }

    /// <summary>
    /// It has no named values, so default(TextAlignment), which is zero, is the only value used.
    /// </summary>
    public enum TextAlignment { }

    /// <summary>
    /// Equality and the hash both use Weight alone. default(FontWeight) has Weight 0, so it equals
    /// neither Normal nor Bold.
    /// </summary>
    public struct FontWeight
    {
        internal int Weight;
        public static bool operator ==(FontWeight left, FontWeight right) => left.Weight == right.Weight;
        public static bool operator !=(FontWeight left, FontWeight right) => left.Weight != right.Weight;
        public override bool Equals(object o) => o is FontWeight w && w == this;
        public override int GetHashCode() => Weight;
    }

    public static class FontWeights
    {
        /// <summary>
        /// Each access builds a new value. Two reads of Bold still compare equal through ==, since
        /// 700 == 700.
        /// </summary>
        public static FontWeight Normal => new FontWeight { Weight = 400 };
        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// default(Color) is all zero, and its alpha of 0 makes it fully transparent.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public abstract class Brush { }

    public abstract class ImageSource { }

    public sealed class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public static class Colors
    {
        /// <summary>
        /// Channels left out stay 0, so Red is A 255, R 255, G 0, B 0.
        /// </summary>
        public static Color Red => new Color { A = 255, R = 255 };
        public static Color Orange => new Color { A = 255, R = 255, G = 165 };
        public static Color Yellow => new Color { A = 255, R = 255, G = 255 };
        public static Color Lime => new Color { A = 255, G = 255 };
        /// <summary>
        /// Transparent has alpha 0, so its red, green and blue of 255 each do not show.
        /// </summary>
        public static Color Transparent => new Color { R = 255, G = 255, B = 255 };
    }

    public static class Brushes
    {
        /// <summary>
        /// Builds a new brush on every read: opaque (A 255) with all colour channels at 0.
        /// </summary>
        public static SolidColorBrush Black => new SolidColorBrush { Color = new Color { A = 255 } };
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { OnLoad }

    /// <summary>
    /// Only StreamSource and CacheOption keep a value. No pixels are read from the Uri or the
    /// stream.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uri) { }
        public IO.Stream StreamSource { get; set; }
        public BitmapCacheOption CacheOption { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
