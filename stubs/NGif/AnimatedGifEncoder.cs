// Replacement for the NGif animated GIF encoder that GifCollage names: the members it calls, with
// SixLabors.ImageSharp writing the GIF.
using System.IO;
using Color = System.Windows.Media.Color;
using System.Windows.Media.Imaging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;

namespace NGif
{
    public class AnimatedGifEncoder
    {
        private Stream _output;
        private Color _transparent;
        private int _repeat;
        private int _delay;
        private int _width;
        private int _height;
        private Image<Rgba32> _gif;

        public AnimatedGifEncoder(object owner)
        {
        }

        public void Start(Stream os)
        {
            _output = os;
        }

        // pixels of this colour become transparent
        public void SetTransparent(Color c)
        {
            _transparent = c;
        }

        // times the animation plays: 0 is forever
        public void SetRepeat(int iter)
        {
            _repeat = iter;
        }

        public void SetDelay(int ms)
        {
            _delay = ms;
        }

        public void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        // 1: the frames are shown one after another, the only effect that is asked for
        public void SetEffect(int effect)
        {
        }

        // the frame goes at the top left of a canvas of the set size
        public void AddFrame(WriteableBitmap im)
        {
            Image<Rgba32> frame = new Image<Rgba32>(_width, _height);
            for (int y = 0; y < _height && y < im.PixelHeight; y++)
            {
                for (int x = 0; x < _width && x < im.PixelWidth; x++)
                {
                    int argb = im.Pixels[y * im.PixelWidth + x];
                    Rgba32 pixel = new Rgba32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
                    if (pixel.R != _transparent.R || pixel.G != _transparent.G || pixel.B != _transparent.B)
                    {
                        frame[x, y] = pixel;
                    }
                }
            }
            GifFrameMetadata metadata = frame.Frames.RootFrame.Metadata.GetGifMetadata();
            metadata.FrameDelay = _delay / 10;
            metadata.DisposalMethod = GifDisposalMethod.RestoreToBackground;
            if (_gif == null)
            {
                _gif = frame;
            }
            else
            {
                _gif.Frames.AddFrame(frame.Frames.RootFrame);
                frame.Dispose();
            }
        }

        // writes the GIF; the stream stays open
        public void Finish()
        {
            if (_gif == null)
            {
                _gif = new Image<Rgba32>(_width, _height);
            }
            _gif.Metadata.GetGifMetadata().RepeatCount = (ushort)_repeat;
            _gif.SaveAsGif(_output, new GifEncoder { ColorTableMode = GifColorTableMode.Local });
            _gif.Dispose();
        }
    }
}
