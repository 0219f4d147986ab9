/*
 * Extension methods that draw on an SKCanvas in a color-plus-geometry style. Each call builds its
 * own stroke or fill SKPaint and disposes it when the call ends. SChart uses them for its
 * background, grid, lines and filled areas, and SavePngToArray encodes a bitmap as PNG bytes.
 * Rectangles arrive as the Rectangle struct and are converted to edge form before drawing.
 */
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace SkiaSharpUtils
{
    public static class SKToGdi
    {
        /// <summary>
        /// Renders a size by size PNG: a white square with a filled disc inset by one pixel on each
        /// side.
        /// </summary>
        public static byte[] RenderEllipse(SKColor color, int size)
        {
            using (var bitmap = new SKBitmap(size, size))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.FillRectangle(SKColors.White, new Rectangle(0, 0, size, size));
                    canvas.FillEllipse(color, 1, 1, size - 2, size - 2);
                }

                return bitmap.SavePngToArray();
            }
        }

        /// <summary>
        /// Draws each pair of neighbouring points as its own segment, so fewer than two points draw
        /// nothing. With dash set, strokes alternate 5 units on and 5 off, with a phase of 5.
        /// </summary>
        public static void DrawLines(this SKCanvas canvas, SKColor color, SKPoint[] points, float thickness = 1F,
            bool dash = false)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = thickness
            })
            {
                if (dash)
                {
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 5f, 5f }, 5f);
                }

                for (var i = 1; i < points.Length; i++)
                {
                    canvas.DrawLine(points[i - 1], points[i], paint);
                }
            }
        }

        /// <summary>
        /// Same as the array overload, taking a list.
        /// </summary>
        public static void DrawLines(this SKCanvas canvas, SKColor color, List<SKPoint> points, float thickness = 1F,
            bool dash = false)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = thickness
            })
            {
                if (dash)
                {
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 5f, 5f }, 5f);
                }

                for (var i = 1; i < points.Count; i++)
                {
                    canvas.DrawLine(points[i - 1], points[i], paint);
                }
            }
        }

        /// <summary>
        /// Outlines the polygon through the given points with the paint's default stroke width.
        /// </summary>
        public static void DrawPolygon(this SKCanvas canvas, SKColor color, SKPoint[] points)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color
            })
            using (var path = new SKPath())
            {
                path.AddPoly(points);
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Fills the area bounded by the points; SChart passes half-transparent fill colors here.
        /// </summary>
        public static void FillPolygon(this SKCanvas canvas, SKColor color, SKPoint[] points)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = color
            })
            using (var path = new SKPath())
            {
                path.AddPoly(points);
                canvas.DrawPath(path, paint);
            }
        }

        public static void FillEllipse(this SKCanvas canvas, SKColor color, float x, float y, float w, float h)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = color
            })
            {
                canvas.DrawCircle(x + w / 2, y + w / 2, w / 2, paint);
            }
        }

        public static void DrawEllipse(this SKCanvas canvas, SKColor color, float x, float y, float w, float h)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color
            })
            {
                canvas.DrawCircle(x + w / 2, y + w / 2, w / 2, paint);
            }
        }

        public static void DrawEllipse(this SKCanvas canvas, SKColor color, float x, float y, float w, float h,
            float thickness)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = thickness
            })
            {
                canvas.DrawCircle(x + w / 2, y + w / 2, w / 2, paint);
            }
        }

        /// <summary>
        /// Draws one segment; thickness defaults to 1, and dash uses the same 5-on, 5-off pattern
        /// as DrawLines.
        /// </summary>
        public static void DrawLine(this SKCanvas canvas, SKColor color, float x0, float y0, float x1, float y1,
            float thickness = 1f,
            bool dash = false)
        {
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = thickness,
            })
            {
                if (dash)
                {
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 5f, 5f }, 5f);
                }
               
                canvas.DrawLine(x0, y0, x1, y1, paint);
            }
        }

        /// <summary>
        /// Encodes the bitmap as PNG through an SKImage and copies the encoded data into a byte
        /// array; the image, data and stream are disposed when the method returns.
        /// </summary>
        public static byte[] SavePngToArray(this SKBitmap bitmap)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var ms = new MemoryStream())
            {
                data.SaveTo(ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fills the rectangle after converting it with Rectangle.ToSK.
        /// </summary>
        public static void FillRectangle(this SKCanvas canvas, SKColor color, Rectangle rect)
        {
            using (var p = new SKPaint { Style = SKPaintStyle.Fill, Color = color })
                canvas.DrawRect(rect.ToSK(), p);
        }

        /// <summary>
        /// Outlines the rectangle with the paint's default stroke width.
        /// </summary>
        public static void DrawRectangle(this SKCanvas canvas, SKColor color, Rectangle rect)
        {
            using (var p = new SKPaint { Style = SKPaintStyle.Stroke, Color = color })
                canvas.DrawRect(rect.ToSK(), p);
        }

        /// <summary>
        /// Outlines the rectangle with an explicit stroke width.
        /// </summary>
        public static void DrawRectangle(this SKCanvas canvas, SKColor color, Rectangle rect, float stroke)
        {
            using (var p = new SKPaint { Style = SKPaintStyle.Stroke, Color = color, StrokeWidth = stroke })
                canvas.DrawRect(rect.ToSK(), p);
        }
    }
}
