// Stand-in for the Silverlight runtime (System.Windows.Media, .Imaging, .Threading): colours, brushes,
// bitmaps that render images and panels into ARGB pixels, the per-frame event and the timer.
using System.IO;
using System.Windows.Controls;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(a, r, g, b);
        }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }
    }

    public class Transform
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum Stretch
    {
        Fill,
        Uniform
    }

    public class ImageSource
    {
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        /// <summary>
        /// Rendering is raised only when OnRendering is called, not once per displayed frame as in
        /// Silverlight.
        /// </summary>
        internal static void OnRendering()
        {
            if (Rendering != null)
            {
                Rendering(null, EventArgs.Empty);
            }
        }

        internal static void Reset()
        {
            Rendering = null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        // ARGB, 0xAARRGGBB, row by row
        internal int[] Data;

        public int PixelWidth { get; private protected set; }
        public int PixelHeight { get; private protected set; }

        private protected void Allocate(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Data = new int[width * height];
        }
    }

    public class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; private set; }

        public BitmapImage()
        {
        }

        // only keeps the uri
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public void SetSource(Stream streamSource)
        {
            using (Image<Rgba32> image = SixLabors.ImageSharp.Image.Load<Rgba32>(streamSource))
            {
                Allocate(image.Width, image.Height);
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        Rgba32 p = image[x, y];
                        // Pixels hold straight, not premultiplied, alpha here, and Blend mixes
                        // them that way, unlike Silverlight, whose WriteableBitmap pixels are
                        // premultiplied ARGB32.
                        Data[y * image.Width + x] = p.A << 24 | p.R << 16 | p.G << 8 | p.B;
                    }
                }
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public int[] Pixels
        {
            get { return Data; }
        }

        // transparent
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            Allocate(pixelWidth, pixelHeight);
        }

        public WriteableBitmap(BitmapSource source)
        {
            Allocate(source.PixelWidth, source.PixelHeight);
            Array.Copy(source.Data, Data, Data.Length);
        }

        public WriteableBitmap(UIElement element, Transform transform)
        {
            FrameworkElement frameworkElement = (FrameworkElement)element;
            Allocate((int)frameworkElement.Width, (int)frameworkElement.Height);
            Render(element, transform);
        }

        /// <summary>
        /// Does nothing here, unlike Silverlight, where Invalidate is needed before changes to
        /// Pixels or a Render show on screen.
        /// </summary>
        public void Invalidate()
        {
        }

        // at the TranslateTransform offset, clipped and alpha-blended: an Image scaled to its Width x Height
        // (nearest pixel), a Panel filled with its SolidColorBrush
        public void Render(UIElement element, Transform transform)
        {
            // Any transform other than TranslateTransform counts as no offset here, unlike
            // Silverlight, which applies the whole transform; a panel's children are not drawn
            // either, whereas Silverlight renders the element's full visual tree.
            TranslateTransform offset = transform as TranslateTransform ?? new TranslateTransform();
            int left = (int)Math.Round(offset.X);
            int top = (int)Math.Round(offset.Y);
            FrameworkElement frameworkElement = (FrameworkElement)element;
            BitmapSource source = element is Controls.Image ? ((Controls.Image)element).Source as BitmapSource : null;
            if (source != null && source.Data != null)
            {
                int width = double.IsNaN(frameworkElement.Width) ? source.PixelWidth : (int)Math.Round(frameworkElement.Width);
                int height = double.IsNaN(frameworkElement.Height) ? source.PixelHeight : (int)Math.Round(frameworkElement.Height);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Blend(left + x, top + y, source.Data[(int)((long)y * source.PixelHeight / height) * source.PixelWidth + (int)((long)x * source.PixelWidth / width)]);
                    }
                }
            }
            else if (element is Panel && ((Panel)element).Background is SolidColorBrush)
            {
                Color color = ((SolidColorBrush)((Panel)element).Background).Color;
                for (int y = 0; y < frameworkElement.Height; y++)
                {
                    for (int x = 0; x < frameworkElement.Width; x++)
                    {
                        Blend(left + x, top + y, color.A << 24 | color.R << 16 | color.G << 8 | color.B);
                    }
                }
            }
        }

        private void Blend(int x, int y, int color)
        {
            if (x < 0 || y < 0 || x >= PixelWidth || y >= PixelHeight)
            {
                return;
            }
            int below = Data[y * PixelWidth + x];
            int alpha = (color >> 24) & 255;
            int belowAlpha = ((below >> 24) & 255) * (255 - alpha) / 255;
            int outAlpha = alpha + belowAlpha;
            int result = outAlpha << 24;
            for (int shift = 0; shift < 24 && outAlpha > 0; shift += 8)
            {
                result |= ((((color >> shift) & 255) * alpha + ((below >> shift) & 255) * belowAlpha) / outAlpha) << shift;
            }
            Data[y * PixelWidth + x] = result;
        }
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.Now + Interval;
            if (!Host.Timers.Contains(this))
            {
                Host.Timers.Add(this);
            }
        }

        public void Stop()
        {
            Host.Timers.Remove(this);
        }

        internal void OnTick()
        {
            Due = DateTime.Now + Interval;
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}
