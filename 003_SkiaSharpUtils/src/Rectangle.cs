/*
 * Holds a rectangle as origin plus width and height, and converts it to SkiaSharp's edge form,
 * where right is X + W and bottom is Y + H.
 */
using SkiaSharp;

namespace SkiaSharpUtils
{
    public struct Rectangle
    {
        public float X;
        public float Y;
        public float W;
        public float H;

        public Rectangle(float x, float y, float w, float h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
        }

        public SKRect ToSK()
        {
            return new SKRect(X, Y, X + W, Y + H);
        }
    }
}
