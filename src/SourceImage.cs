using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace GifCollage
{
    /// <summary>
    /// One input photo of the collage
    /// </summary>
    public class SourceImage
    {
        public Stream Src { get; set; }
        public string Filename { get; set; }
        public WriteableBitmap Wb { get; set; }
    }
}
