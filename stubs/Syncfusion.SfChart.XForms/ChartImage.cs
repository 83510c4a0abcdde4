// Part of the SfChart stand-in: draws a chart's visible line series into a PNG, in place of the
// platform renderer that would take a snapshot of the drawn chart. Each series is scaled to the
// value range of its axis (its own YAxis, or the chart's SecondaryAxis) over the common X range;
// there is no text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    static class ChartImage
    {
        const int Margin = 30;

        // Line colours for series that set none (the palette's order).
        static readonly Color[] palette = { Color.FromRgb(0xFE, 0xBE, 0x17), Color.FromRgb(0x36, 0x47, 0x4F), Color.FromRgb(0x55, 0x8B, 0xD3), Color.FromRgb(0xE5, 0x6F, 0x29) };

        public static byte[] Draw(SfChart chart)
        {
            int width = chart.Width > 0 ? (int)chart.Width : 800, height = chart.Height > 0 ? (int)chart.Height : 480;
            var background = chart.BackgroundColor == Color.Default ? Color.White : chart.BackgroundColor;
            var pixels = new byte[width * height * 3];
            for (int i = 0; i < width * height; i++)
                Put(pixels, i, background);

            var series = chart.Series.Where(s => s.IsVisible && s.ItemsSource != null)
                .Select(s => (series: s, points: Points(s))).Where(s => s.points.Count > 0).ToList();
            var axisColor = chart.PrimaryAxis?.AxisLineStyle?.StrokeColor ?? Color.Default;
            if (axisColor == Color.Default)
                axisColor = Color.Gray;
            var canvas = new Canvas(pixels, width, height);
            canvas.Line(Margin, height - Margin, width - Margin, height - Margin, 1, axisColor);
            canvas.Line(Margin, Margin, Margin, height - Margin, 1, axisColor);

            if (series.Count > 0)
            {
                double xMin = series.Min(s => s.points.Min(p => p.x)), xMax = series.Max(s => s.points.Max(p => p.x));
                foreach (var axis in series.GroupBy(s => s.series.YAxis ?? chart.SecondaryAxis))
                {
                    double yMin = axis.Min(s => s.points.Min(p => p.y)), yMax = axis.Max(s => s.points.Max(p => p.y));
                    foreach (var (line, points) in axis)
                    {
                        int index = chart.Series.IndexOf(line);
                        var color = line.Color == Color.Default ? palette[index % palette.Length] : line.Color;
                        int stroke = Math.Max(1, (int)Math.Round((line as FastLineSeries)?.StrokeWidth ?? 1));
                        (int, int) At((double x, double y) p) => (
                            Margin + Scale(p.x, xMin, xMax, width - 2 * Margin),
                            height - Margin - Scale(p.y, yMin, yMax, height - 2 * Margin));
                        var previous = At(points[0]);
                        foreach (var point in points.Skip(1))
                        {
                            var next = At(point);
                            canvas.Line(previous.Item1, previous.Item2, next.Item1, next.Item2, stroke, color);
                            previous = next;
                        }
                        canvas.Line(previous.Item1, previous.Item2, previous.Item1, previous.Item2, stroke, color);
                    }
                }
            }
            return Png(width, height, pixels);
        }

        static int Scale(double value, double min, double max, int span) =>
            max > min ? (int)Math.Round((value - min) / (max - min) * span) : span / 2;

        static List<(double x, double y)> Points(ChartSeries series)
        {
            var points = new List<(double x, double y)>();
            foreach (var item in series.ItemsSource.Cast<object>().ToList())
            {
                double x = Number(Member(item, series.XBindingPath)), y = Number(Member(item, series.YBindingPath));
                if (!double.IsNaN(x) && !double.IsInfinity(x) && !double.IsNaN(y) && !double.IsInfinity(y))
                    points.Add((x, y));
            }
            return points.OrderBy(p => p.x).ToList();
        }

        static object Member(object item, string path)
        {
            foreach (var name in (path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            return item;
        }

        static double Number(object value)
        {
            switch (value)
            {
                case null: return double.NaN;
                case DateTime time: return time.Ticks;
                case DateTimeOffset time: return time.UtcTicks;
                case IConvertible number:
                    try { return number.ToDouble(CultureInfo.InvariantCulture); }
                    catch (Exception) { return double.NaN; }
                default: return double.NaN;
            }
        }

        static void Put(byte[] pixels, int index, Color color)
        {
            pixels[index * 3] = (byte)(color.R * 255);
            pixels[index * 3 + 1] = (byte)(color.G * 255);
            pixels[index * 3 + 2] = (byte)(color.B * 255);
        }

        sealed class Canvas
        {
            readonly byte[] pixels;
            readonly int width, height;

            public Canvas(byte[] pixels, int width, int height)
            {
                this.pixels = pixels;
                this.width = width;
                this.height = height;
            }

            // Bresenham's line, each step stamped with a square pen of the stroke's width.
            public void Line(int x0, int y0, int x1, int y1, int stroke, Color color)
            {
                int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, error = dx + dy;
                while (true)
                {
                    for (int px = x0 - stroke / 2; px < x0 - stroke / 2 + stroke; px++)
                        for (int py = y0 - stroke / 2; py < y0 - stroke / 2 + stroke; py++)
                            if (px >= 0 && py >= 0 && px < width && py < height)
                                Put(pixels, py * width + px, color);
                    if (x0 == x1 && y0 == y1)
                        return;
                    int e2 = 2 * error;
                    if (e2 >= dy) { error += dy; x0 += sx; }
                    if (e2 <= dx) { error += dx; y0 += sy; }
                }
            }
        }

        // PNG: 8-bit RGB, no interlace, every row unfiltered, one zlib-wrapped IDAT.
        static byte[] Png(int width, int height, byte[] rgb)
        {
            var raw = new byte[height * (width * 3 + 1)];
            for (int y = 0; y < height; y++)
                Array.Copy(rgb, y * width * 3, raw, y * (width * 3 + 1) + 1, width * 3);
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
                deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (var value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            WriteBigEndian(zlib, b << 16 | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = type.Select(c => (byte)c).Concat(data).ToArray();
            WriteBigEndian(png, (uint)data.Length);
            png.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var value in typed)
            {
                crc ^= value;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(png, ~crc);
        }

        static void WriteBigEndian(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }
}
