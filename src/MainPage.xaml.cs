/*
 * Runs a Silverlight page that collects JPEG and PNG images, frames each one with a border cut
 * from a pattern image, and encodes them into an animated GIF. Images arrive through the open
 * dialog or by drag and drop. Dropped files are queued and decoded one per render tick, and each
 * image is flattened onto white before it joins SrcImages. Framing reads slice sizes from a text
 * resource, cuts edge and corner tiles out of the pattern bitmap, then paints the image and the
 * tiles into one bitmap; the shared _dCur size fields tie resizing, preview selection and framing
 * together. Generating first loads stored credentials and logs in over HTTP, and the file is
 * saved, and optionally handed to an upload window, only on a "success" reply.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows.Threading;


namespace GifCollage
{
    public partial class MainPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by FirePropertyChanged; the constructor fires it once per option so listeners see
        /// the defaults set there.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing store for the BorderBrush color, registered under the name BrushColor with white
        /// as its default; the color is only read or changed through GetValue and SetValue on this
        /// property.
        /// </summary>
        private static DependencyProperty BrushColorProperty = DependencyProperty.Register("BrushColor", typeof(Color), typeof(MainPage), new PropertyMetadata(Colors.White));

        /// <summary>
        /// Holds no field of its own; the Rendering handler compares this value with _oldColor
        /// every frame, so a change made anywhere other than chkIstransparent_Click unchecks the
        /// transparency box.
        /// </summary>
        public Color BorderBrush
        {
            get { return (Color)GetValue(BrushColorProperty); }
            set
            {
                SetValue(BrushColorProperty, value);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when there is a subscriber; with no listeners the call does
        /// nothing.
        /// </summary>
        void FirePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private string _strSaveNameSuffix = "";
        /// <summary>
        /// Pixel cap applied to both the output width and the output height by ComputeImageSize and
        /// ImageSize.
        /// </summary>
        private int _maxSaveWith = 640;

        /// <summary>
        /// input source image list
        /// </summary>
        private ObservableCollection<SourceImage> _SourceImages = new ObservableCollection<SourceImage>();

        /// <summary>
        /// Buffer the WriteableBitmap into this very List<WriteableBitmap>
        /// </summary>
        private List<WriteableBitmap> elementWBitmapList = new List<WriteableBitmap>();

        /// <summary>
        /// saveGif turns this into a per-frame delay of 1000 / FrameRate, so it must not be zero.
        /// </summary>
        private int _frame_rate;
        private int _width;
        private int _height;
        /// <summary>
        /// saveGif maps true to a repeat value of 0 for the encoder and false to 1.
        /// </summary>
        private bool _loop;
        /// <summary>
        /// Hex color string parsed by HexColor when saving: six digits give an opaque color, and
        /// eight digits carry alpha first.
        /// </summary>
        private string _transparent_color;
        /// <summary>
        /// Passed unchanged to the encoder's SetEffect.
        /// </summary>
        private int _effect_number;
        /// <summary>
        /// Number of times each source image is added as a GIF frame; with the default of 5 and
        /// three images, saveGif writes 15 frames.
        /// </summary>
        private int _repeat;

        /// <summary>
        /// Option: delay times for single frame
        /// </summary>
        public int FrameRate
        {
            get { return _frame_rate; }
            set { _frame_rate = value; }
        }

        /// <summary>
        /// Option: output gif width
        /// </summary>
        public int OutputWidth
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Option: output gif height
        /// </summary>
        public int OutputHeight
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Option: whether the animation should play repeatedly
        /// </summary>
        public bool Loop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        /// <summary>
        /// Final GIF size in pixels. ComputeImageSize sets it after images are added and ImageSize
        /// sets it again right before saving; it is also the limit box that ChangeBitmapSize sizes
        /// each image against.
        /// </summary>
        public int _saveBitmapWidth;
        public int _saveBitmapHeight;
        /// <summary>
        /// Last BorderBrush color seen by the Rendering handler, used to detect a change between
        /// frames.
        /// </summary>
        private Color _oldColor;

        /// <summary>
        /// Option: transparent color
        /// </summary>
        public string TransparentColor
        {
            get { return _transparent_color; }
            set { _transparent_color = value; }
        }

        /// <summary>
        /// Option: effect number
        /// </summary>
        public int EffectNumber
        {
            get { return _effect_number; }
            set { _effect_number = value; }
        }

        /// <summary>
        /// Option: many time per frame
        /// </summary>
        public int Repeat
        {
            get { return _repeat; }
            set { _repeat = value; }
        }

        /// <summary>
        /// Source image list (the final collage gif csontains all images in this list, with specified ordering)
        /// </summary>
        public ObservableCollection<SourceImage> SrcImages
        {
            get { return _srcimages; }
        }

        /// <summary>
        /// Backing collection for SrcImages: every add path appends here, delete removes from here,
        /// and its first entry drives the suggested output size.
        /// </summary>
        public ObservableCollection<SourceImage> _srcimages = new ObservableCollection<SourceImage>();

        /// <summary>
        /// for drop two or more more paths of pictures .
        /// </summary>
        private Queue<FileInfo> _files = new Queue<FileInfo>();

        /// <summary>
        /// Slice sizes parsed by FindData from a frame's text file: width and height of a top or
        /// bottom edge tile, width and height of a left or right edge tile, and the x of the right
        /// edge and the y of the bottom edge inside the pattern image. UpdateFrameData zeroes all
        /// six before each parse because FindData fills whichever is still zero.
        /// </summary>
        private int _iRowFrameWidth = 0;
        private int _iRowFrameHeight = 0;
        private int _iColumnFrameWidth = 0;
        private int _iColumnFrameHeight = 0;
        private int _iFrameRight = 0;
        private int _iFrameBottom = 0;

        /// <summary>
        /// Decoded pattern image for the current frame style; GetFrame copies tiles out of its
        /// pixel array, so ShowImageFrame must load it before any Read call.
        /// </summary>
        private WriteableBitmap _FrameWbitmap;
        /// <summary>
        /// Result of one framing pass: the image with its border tiles painted over it. saveGif
        /// adds it to the encoder after each AddFrameBaseOnIndex call.
        /// </summary>
        private WriteableBitmap _BorderImageSourWbitmapAddFrame;

        /// <summary>
        /// Corner tiles cut from the pattern image, one per corner, each column-width by row-height
        /// pixels.
        /// </summary>
        private WriteableBitmap _FrameCornerWbitmap;
        private WriteableBitmap _RightTopFrameCornerWbitmap;
        private WriteableBitmap _RightBottomFrameCornerWbitmap;
        private WriteableBitmap _LeftBottomFrameCornerWbitmap;

        /// <summary>
        /// Top edge tile (row width by row height) and left edge tile (column width by column
        /// height); the bottom and right tiles come from other regions of the same pattern.
        /// </summary>
        private WriteableBitmap _FrameRowWbitmap;
        private WriteableBitmap _FrameColumnWbitmap;

        private WriteableBitmap _FrameBottomRowWbitmap;
        private WriteableBitmap _FrameRightColumnWbitmap;

        /// <summary>
        /// Size of the area being framed. ChangeBitmapSize, the list selection handler and saveGif
        /// set both pairs to equal values. The Ctrl pair sizes the output bitmap in ShowImageFrame,
        /// and the Sour pair positions the right and bottom tiles and sets how many edge tiles are
        /// drawn.
        /// </summary>
        private double _dCurElementSourWidth = 0;
        private double _dCurElementSourHeight = 0;
        private double _dCurImgCtrlWidth = 0;
        private double _dCurImgCtrlHeight = 0;

        /// <summary>
        /// Set by FindTitle when the page-load download contains the marker text. While it is
        /// false, adding, dropping and saving all return at once, which is also the state when that
        /// download fails.
        /// </summary>
        private bool _bIsFindTitle = false;
        /// <summary>
        /// True until the first login prompt. While it is set, a failed login shows a tip message,
        /// and ShowLoginUI opens the sign-up link once before clearing it.
        /// </summary>
        private bool _bIsConnectHttp = true;
        /// <summary>
        /// Set when a login fails or the login dialog closes without success; ShowLoginUI opens the
        /// dialog only while this is true.
        /// </summary>
        private bool _bIsNeedLogin = false;
        /// <summary>
        /// Results of FindTitle's four numbered marker checks, which decide browser visibility and
        /// advertisement windows.
        /// </summary>
        private bool _isAlrolor0 = false, _isAlrolor1 = false, _isAlrolor2 = false, _isAlrolor3 = false;

        /// <summary>
        /// Credentials read from isolated storage by Loading and passed to Connect and to the
        /// upload window; both start empty.
        /// </summary>
        private string strUserName = "", strPassword = "";

        /// <summary>
        /// Hides the message box ten seconds after showMessageBox starts it, then moves on to the
        /// login UI.
        /// </summary>
        private DispatcherTimer _TimerShowMessage = new DispatcherTimer();
        private bool isFirstTimeToSave = true;

        /// <summary>
        /// Sets the defaults, fills both combo boxes, and wires the timer and the per-frame
        /// rendering handler; the network checks start in the Loaded handler.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // Bindings in the page resolve against this control's own properties.
            this.DataContext = this;

            // defaults
            FrameRate = 5;

            OutputWidth = 250;
            OutputHeight = 270;

            Loop = true;
            TransparentColor = "FFFFFF";
            EffectNumber = 1;
            Repeat = 5;

            // The three entries come from App's resource strings. cboGifFrameRate_SelectionChanged
            // maps their indices 0, 1 and 2 to frame rates 2, 5 and 15, so index 1 matches the
            // FrameRate default of 5.
            cboGifFrameRate.Items.Add((System.Windows.Application.Current as App)._ResourcesStrins.strFrameRateSlow);
            cboGifFrameRate.Items.Add((System.Windows.Application.Current as App)._ResourcesStrins.strFrameRateNormal);
            cboGifFrameRate.Items.Add((System.Windows.Application.Current as App)._ResourcesStrins.strFrameRateFast);
            cboGifFrameRate.SelectedIndex = 1;
            // The plain field setters raise no notification, so each option is announced once here
            // after its default is set.
            FirePropertyChanged("OutputWidth");
            FirePropertyChanged("OutputHeight");
            FirePropertyChanged("FrameRate");

            FirePropertyChanged("Loop");
            FirePropertyChanged("TransparentColor");
            FirePropertyChanged("EffectNumber");
            FirePropertyChanged("Repeat");

            _oldColor = Colors.White;

            // Thumbnail order must match the cases in AddFrameBaseOnIndex, because the selected
            // index, or the random one in saveGif, picks the frame files there; the twelve entries
            // give indices 0 to 11.
            string[] strFrameSource = new string[] { "/Images/White.png", "/Images/pattern01.png", "/Images/pattern02.png", "/Images/pattern04.png", "/Images/pattern06.png", "/Images/pattern07.png", "/Images/pattern08.png",
                                                    "/Images/pattern14.png", "/Images/pattern15.png", "/Images/pattern16.png" ,"/Images/stamp.png" ,"/Images/paper01.png"};
            for (int i = 0; i < strFrameSource.Length; i++)
            {
                BitmapImage bitmapImg = new BitmapImage(new Uri(strFrameSource[i], UriKind.Relative));

                Image imgFrame = new Image();
                imgFrame.Source = bitmapImg;
                imgFrame.Width = 80;
                imgFrame.Height = 60;
                imgFrame.Stretch = Stretch.Fill;
                SelectFrame.Items.Add(imgFrame);
            }
            SelectFrame.SelectedIndex = 0;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);

            // TimeSpan(days, hours, minutes, seconds) gives a ten-second interval.
            _TimerShowMessage.Interval = new TimeSpan(0, 0, 0, 10);
            // The Rendering handler wired next stays attached for the life of the page and runs on
            // every rendered frame.
            _TimerShowMessage.Tick += new EventHandler(_TimerShowMessage_Tick);
            //register the per render event handler;
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
        }

        /// <summary>
        /// Has the same result as clicking the message box: stop the timer, hide the message, then
        /// offer login if it is needed.
        /// </summary>
        void _TimerShowMessage_Tick(object sender, EventArgs e)
        {
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = System.Windows.Visibility.Collapsed;
            ShowLoginUI();
        }

        /// <summary>
        /// Decodes at most one queued dropped file per frame, so a multi-file drop is spread over
        /// several frames, and watches BorderBrush for changes.
        /// </summary>
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_files.Count != 0)
            {
                var fi = _files.Dequeue();
                CreatePhoto(fi);
            }
            if (_oldColor != this.BorderBrush)
            {
                _oldColor = this.BorderBrush;
                // Any new border color clears the transparency checkbox. chkIstransparent_Click
                // updates _oldColor itself, so its own reset to white does not uncheck the box.
                chkIstransparent.IsChecked = false;
            }
        }

        /// <summary>
        /// Opens a dropped file, decodes it, flattens it onto white and appends it to SrcImages;
        /// unlike btnAdd_Click it does not recompute the suggested output size.
        /// </summary>
        private void CreatePhoto(FileInfo fi)
        {

            Stream stream_temp = fi.OpenRead();
            SourceImage temp = new SourceImage();
            temp.Src = stream_temp;
            temp.Filename = fi.Name;
            BitmapImage image1 = new BitmapImage();
            image1.SetSource(stream_temp);
            temp.Wb = AddWhiteBackGroud(image1);
            SrcImages.Add(temp);
            //close the source image stream
            stream_temp.Dispose();
            stream_temp.Close();
        }

        /// <summary>
        /// Scales wt keeping its aspect ratio and stores the resulting size in all four _dCur
        /// fields for the framing code. Landscape images are sized by the width limit first and
        /// portrait ones by the height limit first; the other limit applies only when the first is
        /// not reached. With limits of 250 by 270, an 800x600 image becomes 250 by 187.5 and a
        /// 200x300 image becomes 180 by 270.
        /// </summary>
        private WriteableBitmap ChangeBitmapSize(int maxwidth, int maxheight, WriteableBitmap wt)
        {
            // Width over height as a double; 800x600 gives 1.333.
            double aspectRatio = (double)wt.PixelWidth / wt.PixelHeight;
            if (wt.PixelWidth >= wt.PixelHeight)
            {
                if (wt.PixelWidth >= maxwidth)
                {
                    _dCurImgCtrlWidth = maxwidth;
                    _dCurImgCtrlHeight = maxwidth / aspectRatio;

                    _dCurElementSourWidth = maxwidth;
                    _dCurElementSourHeight = maxwidth / aspectRatio;
                }
                else if (wt.PixelHeight >= maxheight)
                {
                    _dCurImgCtrlWidth = maxheight * aspectRatio;
                    _dCurImgCtrlHeight = maxheight;

                    _dCurElementSourWidth = maxheight * aspectRatio;
                    _dCurElementSourHeight = maxheight;
                }
            }
            else if (wt.PixelHeight > wt.PixelWidth)
            {
                if (wt.PixelHeight >= maxheight)
                {
                    _dCurImgCtrlWidth = maxheight * aspectRatio;
                    _dCurImgCtrlHeight = maxheight;

                    _dCurElementSourWidth = maxheight * aspectRatio;
                    _dCurElementSourHeight = maxheight;
                }
                else if (wt.PixelWidth >= maxwidth)
                {
                    _dCurImgCtrlWidth = maxwidth;
                    _dCurImgCtrlHeight = maxwidth / aspectRatio;

                    _dCurElementSourWidth = maxwidth;
                    _dCurElementSourHeight = maxwidth / aspectRatio;
                }
            }
            // Runs only when no branch above applied: an image under both limits keeps its pixel
            // size.
            if (wt.PixelHeight < maxheight && wt.PixelWidth < maxwidth)
            {
                _dCurImgCtrlWidth = wt.PixelWidth;
                _dCurImgCtrlHeight = wt.PixelHeight;

                _dCurElementSourWidth = wt.PixelWidth;
                _dCurElementSourHeight = wt.PixelHeight;
            }
            // Rendering an Image control sized to the target into a new bitmap of that size does
            // the actual resampling; the int cast truncates, so 187.5 becomes 187.
            Image element = new Image();
            element.Source = wt;
            element.Width = _dCurImgCtrlWidth;
            element.Height = _dCurImgCtrlHeight;
            WriteableBitmap wibm = new WriteableBitmap((int)_dCurImgCtrlWidth, (int)_dCurImgCtrlHeight);
            wibm.Render(element, null);
            wibm.Invalidate();
            return wibm;
        }

        /// <summary>
        /// Starts an asynchronous download whose text FindTitle inspects, then loads pages into the
        /// two browser controls; until the download completes, _bIsFindTitle stays false.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            // This call is asynchronous and may retrieve text from a remote location
            webClient.OpenReadAsync(new Uri("http://www.collage-gallery.example/myoindex.php", UriKind.Absolute));

            //Original open the this Effect Site
            webBrowser1.Navigate(new Uri("http://www.collage-gallery.example/myoindex.php?pcode=gifimagecube"));
            webBrowser2.Navigate(new Uri("http://www.collage-gallery.example/myoindex2.php?pcode=gifimagecube"));
        }

        /// <summary>
        /// A failed download sets nothing, so the add, drop and save gates stay closed.
        /// </summary>
        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader strmReader = new StreamReader(e.Result);
                // This method is called as the return value of many extension methods for reading a stream.
                String textContent = strmReader.ReadToEnd();
                strmReader.Close();
                FindTitle(textContent);
            }
        }

        /// <summary>
        /// Sets flags from marker substrings in the downloaded text. Each numbered marker contains
        /// the plain one, so any of them also sets _bIsFindTitle. The visibility checks run in
        /// order, so when markers 0 and 1 are both present the browsers end up visible; markers 2
        /// and 3 can each open an advertisement window.
        /// </summary>
        private void FindTitle(string strmsg)
        {
            if (strmsg.IndexOf("ALROLOR") < 0)
            {
                _bIsFindTitle = false;
            }
            else
            {
                _bIsFindTitle = true;
            }
            if (strmsg.IndexOf("ALROLOR0") < 0)
            {
                _isAlrolor0 = false;
            }
            else
            {
                _isAlrolor0 = true;
            }
            if (strmsg.IndexOf("ALROLOR1") < 0)
            {
                _isAlrolor1 = false;
            }
            else
            {
                _isAlrolor1 = true;
            }
            if (strmsg.IndexOf("ALROLOR2") < 0)
            {
                _isAlrolor2 = false;
            }
            else
            {
                _isAlrolor2 = true;
            }
            if (strmsg.IndexOf("ALROLOR3") < 0)
            {
                _isAlrolor3 = false;
            }
            else
            {
                _isAlrolor3 = true;
            }

            if (_isAlrolor0)
            {
                this.webBrowser1.Visibility = System.Windows.Visibility.Collapsed;
                this.webBrowser2.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (_isAlrolor1)
            {
                this.webBrowser1.Visibility = System.Windows.Visibility.Visible;
                this.webBrowser2.Visibility = System.Windows.Visibility.Visible;
            }
            if (_isAlrolor2)    // 후원 사이트 네비게이션
            {
                Advertisement wndAdvertise = new Advertisement(false, this);
                wndAdvertise.Show();
            }
            if (_isAlrolor3)
            {
                Advertisement wndAdvertise = new Advertisement(true, this);
                wndAdvertise.Show();
            }
        }

        /// <summary>
        /// Does nothing until FindTitle has found the marker. Otherwise each picked file is opened
        /// twice: one stream is decoded and then disposed in the finally block, and the other is
        /// kept in the SourceImage as Src.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsFindTitle)
            {
                return;    
            }
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = "JPEG Files(*.jpg)|*.jpg" +
            "|PNG files (*.png)|*.png";
            fd.FilterIndex = 1;
            fd.Multiselect = true;

            if (fd.ShowDialog().Value == true)
            {
                foreach (FileInfo info in fd.Files)
                {
                    Stream stream_temp = info.OpenRead();
                    try
                    {
                        SourceImage temp = new SourceImage();
                        temp.Src = info.OpenRead();
                        temp.Filename = info.Name;
                        BitmapImage image1 = new BitmapImage();
                        image1.SetSource(stream_temp);
                        temp.Wb = AddWhiteBackGroud(image1);

                        SrcImages.Add(temp);
                        btnDeleteItem.IsEnabled = true;
                        btnGenerate.IsEnabled = true;
                        titleText.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    finally
                    {
                        if (stream_temp != null)
                            stream_temp.Dispose();
                    }
                }
                FirePropertyChanged("SrcImages");
                // The suggested size depends only on the first image in the list.
                ComputeImageSize();
            }
        }

        // hexcoler
        private Color HexColor(string hex)
        {
            hex = hex.Replace("#", "");
            byte a = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;
            int start = 0;
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                start = 2;
            }
            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.FromArgb(a, r, g, b);
        }
    

        /// <summary>
        /// Generation goes through the stored-credential login first; the GIF is written only if
        /// the server answers success.
        /// </summary>
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            Loading();
        }

        /// <summary>
        /// Fits the selected image to 400 pixels on its longer side and stores that size as the
        /// framing area in the _dCur fields. An 800x600 image gives 400 by 300, a 300x600 image
        /// gives 200 by 400, and a square image falls to the else branch and gives 400 by 400.
        /// </summary>
        private void lbSrcImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbSrcImages != null && lbSrcImages.SelectedItem != null)
            {
                Image element = new Image();
                element.Source = (lbSrcImages.SelectedItem as SourceImage).Wb;
                double aspectRatio = (double)(lbSrcImages.SelectedItem as SourceImage).Wb.PixelWidth / (lbSrcImages.SelectedItem as SourceImage).Wb.PixelHeight;
                if ((lbSrcImages.SelectedItem as SourceImage).Wb.PixelWidth > (lbSrcImages.SelectedItem as SourceImage).Wb.PixelHeight)
                {
                    element.Width = 400;
                    element.Height = 400 / aspectRatio;
                }
                else
                {
                    element.Width = 400 * aspectRatio;
                    element.Height = 400;
                }
                element.Stretch = Stretch.Fill;
                _dCurImgCtrlWidth = element.Width;
                _dCurImgCtrlHeight = element.Height;

                _dCurElementSourWidth = element.Width;
                _dCurElementSourHeight = element.Height;
            }

        }

        /// <summary>
        /// Suggests an output size from the first image and writes it to the size boxes. Width is
        /// checked first: a 1280x720 image gives 640 by 360, and a 500x900 image is under the width
        /// cap but over the height cap, so it gives 355 by 640. Images under 640 both ways get the
        /// fixed 250 by 270.
        /// </summary>
        private void ComputeImageSize()
        {
            if (_srcimages.Count == 0)
                return;
            // Height is derived as 640 * H / W in integer math; a 640x1280 image would give 1280,
            // which the next check clamps to 640.
            if (_srcimages[0].Wb.PixelWidth >= _maxSaveWith)
            {
                _saveBitmapWidth = _maxSaveWith;
                _saveBitmapHeight = _maxSaveWith * _srcimages[0].Wb.PixelHeight / _srcimages[0].Wb.PixelWidth;
                if (_saveBitmapHeight > _maxSaveWith)
                {
                    _saveBitmapHeight = _maxSaveWith;
                }
            }
            else if (_srcimages[0].Wb.PixelHeight >= _maxSaveWith)
            {
                _saveBitmapHeight = _maxSaveWith;
                _saveBitmapWidth = (int)(_maxSaveWith * ((double)_srcimages[0].Wb.PixelWidth / _srcimages[0].Wb.PixelHeight));
                if (_saveBitmapWidth > _maxSaveWith)
                {
                    _saveBitmapWidth = _maxSaveWith;
                }
            }
            else
            {
                _saveBitmapWidth = 250;
                _saveBitmapHeight = 270;
            }
            GifWidth.Text = _saveBitmapWidth.ToString();
            GifHeight.Text = _saveBitmapHeight.ToString();
        }
        /// <summary>
        /// Recomputes the save size from OutputWidth and OutputHeight just before encoding. A value
        /// at or above 640 snaps that side to 640 and derives the other side from the first image's
        /// aspect ratio. When both sides hit the cap, the height branch runs last and wins. The
        /// list must have a first image whenever either cap is hit.
        /// </summary>
        private void ImageSize()
        {
            _saveBitmapWidth = OutputWidth;
            _saveBitmapHeight = OutputHeight;
            if (this.OutputWidth >= _maxSaveWith)
            {
                _saveBitmapWidth = _maxSaveWith;
                _saveBitmapHeight = _maxSaveWith * _srcimages[0].Wb.PixelHeight / _srcimages[0].Wb.PixelWidth;
                if (_saveBitmapHeight > _maxSaveWith)
                {
                    _saveBitmapHeight = _maxSaveWith;
                }
            }
            if (this.OutputHeight >= _maxSaveWith)
            {
                _saveBitmapHeight = _maxSaveWith;
                _saveBitmapWidth = (int)(_maxSaveWith * ((double)_srcimages[0].Wb.PixelWidth / _srcimages[0].Wb.PixelHeight));
                if (_saveBitmapWidth > _maxSaveWith)
                {
                    _saveBitmapWidth = _maxSaveWith;
                }
            }
            GifWidth.Text = _saveBitmapWidth.ToString();
            GifHeight.Text = _saveBitmapHeight.ToString();
        }
        /// <summary>
        /// Removes the first entry that is the same object as the selection. Once the list box is
        /// empty, it disables Delete and Generate and shows the title text again; with no selection
        /// nothing matches.
        /// </summary>
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _srcimages.Count; i++)
            {
                if (_srcimages[i] == lbSrcImages.SelectedItem)
                {
                    _srcimages.RemoveAt(i);
                    if (lbSrcImages.Items.Count == 0)
                    {
                        btnDeleteItem.IsEnabled = false;
                        btnGenerate.IsEnabled = false;
                        titleText.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the image rendered onto a bitmap built from a white canvas of the same pixel
        /// size, so transparent PNG areas come out over white.
        /// </summary>
        private WriteableBitmap AddWhiteBackGroud(BitmapImage wbsource)
        {
            Canvas canvas = new Canvas();
            canvas.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            canvas.Width = wbsource.PixelWidth;
            canvas.Height = wbsource.PixelHeight;
            WriteableBitmap wbmBg = new WriteableBitmap(canvas, null);
            wbmBg.Invalidate();
            Image imgSource = new Image();
            imgSource.Source = wbsource;
            imgSource.Width = wbsource.PixelWidth;
            imgSource.Height = wbsource.PixelHeight;
            WriteableBitmap wbmSource = new WriteableBitmap(canvas, null);
            wbmSource.Render(imgSource, null);
            wbmSource.Invalidate();
            return wbmSource;
        }

        /// <summary>
        /// Fills _SourceImages with up to six entries by cycling through SrcImages. With four
        /// images the outer loop runs ceil(6/4) = 2 times and adds 0, 1, 2, 3, 0, 1, with the count
        /// check stopping the second pass early; with seven images one pass adds the first six.
        /// </summary>
        private void InitSourceImage()
        {
            _SourceImages.Clear();
            for (int i = 0; i < (int)Math.Ceiling(6.0 / SrcImages.Count); i++)
            {
                for (int j = 0; j < SrcImages.Count; j++)
                {
                    if (_SourceImages.Count < 6)
                    {
                        _SourceImages.Add(SrcImages[j]);
                    }
                }
            }
        }
        //change the global color use the ColorUI if choose the transparent button
        private void chkIstransparent_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box resets the border color to white and records that color in
            // _oldColor, so the Rendering handler sees no change and does not uncheck the box
            // again.
            if (chkIstransparent.IsChecked == true)
            {
                SetValue(BrushColorProperty, System.Windows.Media.Colors.White);
                _oldColor = BorderBrush;
            }
        }

        /// <summary>
        /// Maps the speed choice to FrameRate: slow is 2, normal is 5 and fast is 15.
        /// </summary>
        private void cboGifFrameRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboGifFrameRate != null && cboGifFrameRate.SelectedItem != null)
            {
                if (cboGifFrameRate.SelectedIndex == 0)
                {
                    FrameRate = 2;
                }
                if (cboGifFrameRate.SelectedIndex == 1)
                {
                    FrameRate = 5;
                }
                if (cboGifFrameRate.SelectedIndex == 2)
                {
                    FrameRate = 15;
                }
            }
        }

        /// <summary>
        /// Reframes the selected image with the chosen pattern so the border bitmap follows the
        /// choice; nothing happens when no image is selected.
        /// </summary>
        private void SelectFrame_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectFrame != null && SelectFrame.SelectedItem != null && lbSrcImages.SelectedItem != null)
            {
                AddFrameBaseOnIndex((lbSrcImages.SelectedItem as SourceImage).Wb, SelectFrame.SelectedIndex);
            }            
        }

        /// <summary>
        /// Loads one frame style by index. The .txt resource supplies the slice sizes and must be
        /// parsed before the matching .png is sliced. Indices outside 0 to 11 draw nothing and
        /// leave the previous border bitmap in place.
        /// </summary>
        private void AddFrameBaseOnIndex(WriteableBitmap wt, int index)
        {
            if (SelectFrame != null && SelectFrame.SelectedItem != null)
            {
                switch (index)
                {
                    case 0: UpdateFrameData("Frame/White.txt");
                        ShowImageFrame("Frame/White.png", wt);
                        break;
                    case 1: UpdateFrameData("Frame/pattern01.txt");
                        ShowImageFrame("Frame/pattern01.png", wt);
                        break;
                    case 2: UpdateFrameData("Frame/pattern02.txt");
                        ShowImageFrame("Frame/pattern02.png", wt);
                        break;
                    case 3: UpdateFrameData("Frame/pattern04.txt");
                        ShowImageFrame("Frame/pattern04.png", wt);
                        break;
                    case 4: UpdateFrameData("Frame/pattern06.txt");
                        ShowImageFrame("Frame/pattern06.png", wt);
                        break;
                    case 5: UpdateFrameData("Frame/pattern07.txt");
                        ShowImageFrame("Frame/pattern07.png", wt);
                        break;
                    case 6: UpdateFrameData("Frame/pattern08.txt");
                        ShowImageFrame("Frame/pattern08.png", wt);
                        break;
                    case 7: UpdateFrameData("Frame/pattern14.txt");
                        ShowImageFrame("Frame/pattern14.png", wt);
                        break;
                    case 8: UpdateFrameData("Frame/pattern15.txt");
                        ShowImageFrame("Frame/pattern15.png", wt);
                        break;
                    case 9: UpdateFrameData("Frame/pattern16.txt");
                        ShowImageFrame("Frame/pattern16.png", wt);
                        break;
                    case 10: UpdateFrameData("Frame/stamp.txt");
                        ShowImageFrame("Frame/stamp.png", wt);
                        break;
                    case 11: UpdateFrameData("Frame/paper01.txt");
                        ShowImageFrame("Frame/paper01.png", wt);
                        break;
                }
            }
        }


        /// <summary>
        /// Clears the six slice sizes, then parses the text resource into them; the reset is
        /// required because FindData only fills fields that are still zero.
        /// </summary>
        private void UpdateFrameData(string strFramePath)
        {
            _iRowFrameWidth = 0;
            _iRowFrameHeight = 0;
            _iColumnFrameWidth = 0;
            _iColumnFrameHeight = 0;
            _iFrameRight = 0;
            _iFrameBottom = 0;
            var fileRes = System.Windows.Application.GetResourceStream(new Uri(strFramePath, UriKind.RelativeOrAbsolute));  // Frame 文本数据路径
            StreamReader strmReader = new StreamReader(fileRes.Stream);
            // This method is called as the return value of many extension methods for reading a stream.
            String textContent = strmReader.ReadToEnd();
            FindData(textContent);
            fileRes.Stream.Dispose();
            fileRes.Stream.Close();
        }

        /// <summary>
        /// Scans the text one character at a time, building a token. A token equal to one of the
        /// six labels is discarded, so label text never reaches the number parser. When a token
        /// ends in a newline, all but its last three characters are converted and stored in the
        /// first slice field still at zero, in the order row width, row height, column width,
        /// column height, right, bottom. Values are therefore assigned by their position in the
        /// file, not by label, and a parsed 0 leaves its slot open for the next line.
        /// </summary>
        private void FindData(string strTextData)
        {
            int iStrLength = strTextData.Length;
            string strtemp = "";
            for (int i = 0; i < iStrLength;i++)
            {
                strtemp += strTextData.Substring(i, 1);
                if (strtemp == "RowWidth=")
                {
                    strtemp = "";
                }
                if (strtemp == "RowHeight=")
                {
                    strtemp = "";
                }
                if (strtemp == "ColumnWidth=")
                {
                    strtemp = "";
                }
                if (strtemp == "ColumnHeight=")
                {
                    strtemp = "";
                }
                if (strtemp == "Right=")
                {
                    strtemp = "";
                }
                if (strtemp == "Bottom=")
                {
                    strtemp = "";
                }
                if (strtemp.Length > 0)
                {
                    if (strtemp.Substring(strtemp.Length - 1, 1) == "\n")
                    {
                        if (_iRowFrameWidth == 0)
                        {
                            // The last three characters, newline included, are dropped before
                            // conversion; text that does not convert makes Convert.ToInt32 throw.
                            _iRowFrameWidth = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                        else if (_iRowFrameHeight == 0)
                        {
                            _iRowFrameHeight = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                        else if (_iColumnFrameWidth == 0)
                        {
                            _iColumnFrameWidth = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                        else if (_iColumnFrameHeight == 0)
                        {
                            _iColumnFrameHeight = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                        else if (_iFrameRight == 0)
                        {
                            _iFrameRight = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                        else if (_iFrameBottom == 0)
                        {
                            _iFrameBottom = Convert.ToInt32(strtemp.Substring(0, strtemp.Length - 3));
                            strtemp = "";
                        }
                    }
                }
            }
        }

        //Read the image to frame
        //update the frame data first and then ReadRow,ColumnFrameData
        private void ShowImageFrame(string strFramePath, WriteableBitmap wtSelect)
        {
            // Decodes the pattern image, then builds the framed bitmap. The image is stretched
            // into the inner area, edge and corner tiles are cut from the pattern at the parsed
            // offsets, the edges are tiled along each side, and the corners are drawn last so they
            // cover the ends of the edge runs.
            var fileRes = System.Windows.Application.GetResourceStream(new Uri(strFramePath, UriKind.RelativeOrAbsolute));// Frame 图片数据
            
            BitmapImage imgFrame = new BitmapImage();
            imgFrame.SetSource(fileRes.Stream);
            _FrameWbitmap = new WriteableBitmap(imgFrame); 

            _FrameWbitmap.Invalidate();
            // The framing area stays zero until a list item is selected or saveGif sizes an image,
            // so until then only the pattern is loaded.
            if (_dCurImgCtrlWidth == 0)// the main page not ready
            {
                return;
            }
            // The bitmap size comes from the Ctrl pair while tile positions use the Sour pair;
            // every caller in this class sets both pairs to the same values.
            _BorderImageSourWbitmapAddFrame = new WriteableBitmap(Convert.ToInt32(_dCurImgCtrlWidth), Convert.ToInt32(_dCurImgCtrlHeight));
            ReadSourceImage(wtSelect);
            // Cut regions in pattern coordinates: the top-left corner at the origin, the top edge
            // to its right, and the left edge below it. The bottom edge is at y = Bottom and the
            // right edge at x = Right, and the other three corners sit where Right and Bottom meet
            // the top and the left.
            ReadCornerFrameImage(0, 0, _iColumnFrameWidth, _iRowFrameHeight);
            ReadRowFrameImage(_iColumnFrameWidth, 0, _iRowFrameWidth, _iRowFrameHeight);
            ReadColumnFrameImage(0, _iRowFrameHeight, _iColumnFrameWidth, _iColumnFrameHeight);
            ReadBottomRowFrameImage(_iColumnFrameWidth, _iFrameBottom, _iRowFrameWidth, _iRowFrameHeight);
            ReadRightColumnFrameImage(_iFrameRight, _iRowFrameHeight, _iColumnFrameWidth, _iColumnFrameHeight);
            ReadRightTopCornerFrameImage(_iFrameRight, 0, _iColumnFrameWidth, _iRowFrameHeight);
            ReadRightBottomCornerFrameImage(_iFrameRight, _iFrameBottom, _iColumnFrameWidth, _iRowFrameHeight);
            ReadLeftBottomCornerFrameImage(0, _iFrameBottom, _iColumnFrameWidth, _iRowFrameHeight);

            // Edges are drawn first and corners second, so each corner overwrites any edge tile
            // that overlaps it.
            AddRowFrameToSourceInTop();
            AddRowFrameToSourceInBottom();
            AddColumnFrameToSourceInLeft();
            AddColumnFrameToSourceInRight();

            AddLeftTopCornerFrameToSource();
            AddRightTopCornerFrameToSource();
            AddRightBottomCornerFrameToSource();
            AddLeftBottomCornerFrameToSource();
            fileRes.Stream.Dispose();
            fileRes.Stream.Close();
        }

        //Add frame to Source
        private void AddLeftTopCornerFrameToSource()
        {
            // The top-left corner is drawn at the origin with no transform.
            Image imgFrameCorner1 = new Image();
            imgFrameCorner1.Source = _FrameCornerWbitmap;

            _BorderImageSourWbitmapAddFrame.Render(imgFrameCorner1, null);
            _BorderImageSourWbitmapAddFrame.Invalidate();
        }
        private void AddRightTopCornerFrameToSource()
        {
            // Right-hand corners start at frame width minus column tile width, so they end flush
            // with the right side; a 250-pixel width with 20-pixel columns puts them at x = 230.
            Image imgFrameCornerRightTop = new Image();
            imgFrameCornerRightTop.Source = _RightTopFrameCornerWbitmap;
            TranslateTransform tt2 = new TranslateTransform();
            tt2.X = _dCurElementSourWidth - _iColumnFrameWidth;
            tt2.Y = 0;
            _BorderImageSourWbitmapAddFrame.Render(imgFrameCornerRightTop, tt2);
            _BorderImageSourWbitmapAddFrame.Invalidate();
        }

        private void AddRightBottomCornerFrameToSource()
        {
            Image imgFrameCornerRightBtm = new Image();
            imgFrameCornerRightBtm.Source = _RightBottomFrameCornerWbitmap;
            TranslateTransform tt2 = new TranslateTransform();
            tt2.X = _dCurElementSourWidth - _iColumnFrameWidth;
            tt2.Y = _dCurElementSourHeight - _iRowFrameHeight;
            _BorderImageSourWbitmapAddFrame.Render(imgFrameCornerRightBtm, tt2);
            _BorderImageSourWbitmapAddFrame.Invalidate();
        }

        private void AddLeftBottomCornerFrameToSource()
        {
            // Only Y is set; X keeps TranslateTransform's default of 0.
            Image imgFrameCornerLeftBottom = new Image();
            imgFrameCornerLeftBottom.Source = _LeftBottomFrameCornerWbitmap;
            TranslateTransform tt2 = new TranslateTransform();
            tt2.Y = _dCurElementSourHeight - _iRowFrameHeight;
            _BorderImageSourWbitmapAddFrame.Render(imgFrameCornerLeftBottom, tt2);
            _BorderImageSourWbitmapAddFrame.Invalidate();
        }

        private void AddColumnFrameToSourceInLeft()
        {
            // Tiles the left edge from top to bottom, reusing one TranslateTransform for every
            // render. All but the last tile sit at i * column height + row height, below the top
            // corner, and the last is pulled up to i * column height - row height. For a height of
            // 187 with 40-pixel tiles and 15-pixel rows, the 5 tiles land at y = 15, 55, 95, 135
            // and 145.
            Image imgFrameColumn = new Image();
            imgFrameColumn.Source = _FrameColumnWbitmap;

            TranslateTransform tt2 = new TranslateTransform();
            int iTimes = ComputeReadColumnFrameTime(_iColumnFrameHeight);
            for (int i = 0; i < iTimes; i++)
            {
                double doubleY = 0;
                if (i == iTimes - 1)
                {
                    doubleY = i * _iColumnFrameHeight - _iRowFrameHeight;
                }
                else
                {
                    doubleY = i * _iColumnFrameHeight + _iRowFrameHeight;
                }
                tt2.Y = doubleY;
                _BorderImageSourWbitmapAddFrame.Render(imgFrameColumn, tt2);
                _BorderImageSourWbitmapAddFrame.Invalidate();
            }
        }
         
        private void AddColumnFrameToSourceInRight()
        {
            // Uses the same vertical spacing as the left edge, with the right-edge tile shifted to
            // width minus column width.
            Image imgFrameColumn = new Image();
            imgFrameColumn.Source = _FrameRightColumnWbitmap;


            TranslateTransform tt2 = new TranslateTransform();
            int iTimes = ComputeReadColumnFrameTime(_iColumnFrameHeight);
            tt2.X = _dCurElementSourWidth - _iColumnFrameWidth;
            for (int i = 0; i < iTimes; i++)
            {
                double doubleY = 0;
                if (i == iTimes - 1)
                {
                    doubleY = i * _iColumnFrameHeight - _iRowFrameHeight;
                }
                else
                {
                    doubleY = i * _iColumnFrameHeight + _iRowFrameHeight;
                }
                tt2.Y = doubleY;
                _BorderImageSourWbitmapAddFrame.Render(imgFrameColumn, tt2);
                _BorderImageSourWbitmapAddFrame.Invalidate();
            }
        }

        private void AddRowFrameToSourceInBottom()
        {
            // Uses the same horizontal spacing as the top edge, shifted down to height minus row
            // height.
            Image imgFrameRow2 = new Image();
            imgFrameRow2.Source = _FrameBottomRowWbitmap;
            int iTimes = ComputeReadRowFrameTime(_iRowFrameWidth);
            TranslateTransform tt2 = new TranslateTransform();
            tt2.Y = _dCurElementSourHeight - _iRowFrameHeight;
            for (int i = 0; i < iTimes; i++)
            {
                double doubleX = 0;

                if (i == iTimes - 1)
                {
                    doubleX = i * _iRowFrameWidth - _iColumnFrameWidth;
                }
                else
                {
                    doubleX = i * _iRowFrameWidth + _iColumnFrameWidth;
                }
                tt2.X = doubleX;
                _BorderImageSourWbitmapAddFrame.Render(imgFrameRow2, tt2);
                _BorderImageSourWbitmapAddFrame.Invalidate();
            }
        }

        /// <summary>
        /// Counts the tiles needed to cover the framing height, rounding up: 187 over 40 leaves a
        /// remainder, giving 4 + 1 = 5, while 160 over 40 gives exactly 4.
        /// </summary>
        private int ComputeReadColumnFrameTime(int iSingleFrameHeight)
        {
            int iTimes = 0;
            if (_dCurElementSourHeight % iSingleFrameHeight == 0)
            {
                iTimes = (int)(_dCurElementSourHeight / iSingleFrameHeight);
            }
            else
            {
                iTimes = (int)(_dCurElementSourHeight / iSingleFrameHeight) + 1;
            }
            return iTimes;
        }

        /// <summary>
        /// The same round-up count for the framing width, used by both horizontal edges.
        /// </summary>
        private int ComputeReadRowFrameTime(int iSingleFrameWidth)
        {
            int iTimes = 0;
            if (_dCurElementSourWidth % iSingleFrameWidth == 0)
            {
                iTimes = (int)(_dCurElementSourWidth / iSingleFrameWidth);
            }
            else
            {
                iTimes = (int)(_dCurElementSourWidth / iSingleFrameWidth) + 1;
            }
            return iTimes;
        }

        /// <summary>
        /// Tiles the top edge with all but the last tile at i * row width + column width and the
        /// last pulled back to i * row width - column width. For a width of 250, 50-pixel tiles and
        /// 20-pixel columns, the 5 tiles land at x = 20, 70, 120, 170 and 180, and the top-right
        /// corner then covers 230 to 250.
        /// </summary>
        private void AddRowFrameToSourceInTop()
        {
            Image imgFrameRow = new Image();
            imgFrameRow.Source = _FrameRowWbitmap;
            int iTimes = ComputeReadRowFrameTime(_iRowFrameWidth);
            TranslateTransform tt2 = new TranslateTransform();
            for (int i = 0; i < iTimes; i++)
            {
                double doubleX = 0;

                if (i == iTimes - 1)
                {
                    doubleX = i * _iRowFrameWidth - _iColumnFrameWidth;
                }
                else
                {
                    doubleX = i * _iRowFrameWidth + _iColumnFrameWidth;
                }
                tt2.X = doubleX;
                _BorderImageSourWbitmapAddFrame.Render(imgFrameRow, tt2);
                _BorderImageSourWbitmapAddFrame.Invalidate();
            }
        }

        /// <summary>
        /// Stretches the image into the area inside the border: a 250x187 target with 20-pixel
        /// columns and 15-pixel rows is filled at 210 by 157 from offset (20, 15). It is drawn
        /// first, so the tiles painted afterwards sit on top of it.
        /// </summary>
        private void ReadSourceImage(WriteableBitmap wt)
        {
            Image imgSour2 = new Image();
            imgSour2.Stretch = Stretch.Fill;
            imgSour2.Source = wt;
            TranslateTransform tt2 = new TranslateTransform();
            imgSour2.Width = _BorderImageSourWbitmapAddFrame.PixelWidth - _iColumnFrameWidth * 2;
            imgSour2.Height = _BorderImageSourWbitmapAddFrame.PixelHeight - _iRowFrameHeight * 2;
            tt2.X = _iColumnFrameWidth;
            tt2.Y = _iRowFrameHeight;
            _BorderImageSourWbitmapAddFrame.Render(imgSour2, tt2);
            _BorderImageSourWbitmapAddFrame.Invalidate();
        }

        /// <summary>
        /// Each Read helper only picks the destination field for GetFrame; the caller in
        /// ShowImageFrame chooses the region.
        /// </summary>
        private void ReadCornerFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _FrameCornerWbitmap);
        }
        private void ReadRightTopCornerFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _RightTopFrameCornerWbitmap);
        }
        private void ReadRightBottomCornerFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _RightBottomFrameCornerWbitmap);
        }
        private void ReadLeftBottomCornerFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _LeftBottomFrameCornerWbitmap);
        }

        private void ReadRowFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _FrameRowWbitmap);
        }
        private void ReadBottomRowFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _FrameBottomRowWbitmap);
        }


        private void ReadColumnFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _FrameColumnWbitmap);
        }

        private void ReadRightColumnFrameImage(int iLeft, int iTop, int iWidth, int iHeight)
        {
            GetFrame(iLeft, iTop, iWidth, iHeight, out _FrameRightColumnWbitmap);
        }

        /// <summary>
        /// Copies the region starting at (iLeft, iTop) of the pattern bitmap into a new iWidth by
        /// iHeight bitmap, row by row. The three low bytes of each pixel are shifted out and put
        /// back at the same positions, so the color channels are copied unchanged whatever the
        /// variable names say. The top byte is replaced by 255 for full alpha. The region has to
        /// lie inside the pattern bitmap.
        /// </summary>
        private void GetFrame(int iLeft, int iTop, int iWidth, int iHeight, out WriteableBitmap wbitmap)
        {
            wbitmap = new WriteableBitmap(iWidth, iHeight);
            int iRed;
            int iGreen;
            int iBlue;
            for (int y = iTop; y < (iTop + iHeight); ++y)
            {
                for (int x = iLeft; x < (iLeft + iWidth); ++x)
                {
                    // Pixels is a flat row-major array, so pixel (x, y) sits at y * PixelWidth +
                    // x.
                    int srcColor = _FrameWbitmap.Pixels[y * _FrameWbitmap.PixelWidth + x];
                    iRed = srcColor & 255;
                    srcColor = srcColor >> 8;
                    iGreen = srcColor & 255;
                    srcColor = srcColor >> 8;
                    iBlue = srcColor & 255;
                    srcColor = srcColor >> 8;
                    wbitmap.Pixels[(y - iTop) * iWidth + (x - iLeft)] = iRed | (iGreen << 8) | (iBlue << 16) | (255 << 24); //opaque alpha
                }
            }
            wbitmap.Invalidate();
        }

        /// <summary>
        /// Queues dropped files whose lower-cased names end in jpg, png or jpeg, and skips the
        /// others; the Rendering handler decodes them later, one per frame. Does nothing until the
        /// marker has been found.
        /// </summary>
        private void Listbox_Drop(object sender, DragEventArgs e)
        {
            if (!_bIsFindTitle)
            {
                return;
            }
            if (e.Data != null)
            {
                //
                // Get all the dropped files.
                // Note: the conversion from FileInfo[] to IList<FileInfo> works
                // correctly with the VB compiler, but not the C# compiler.
                //
                FileInfo[] Files = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
                foreach (FileInfo info in Files)
                {
                    // Accept .jpg/.jpeg/.png files.
                    string fileName = info.Name.ToLower();
                    if (fileName.Substring(fileName.Length - 3, 3) == "jpg" ||
                        fileName.Substring(fileName.Length - 3, 3) == "png" ||
                        fileName.Substring(fileName.Length - 4, 4) == "jpeg")
                    {
                        _files.Enqueue(info);
                    }
                }
                // The buttons are enabled as soon as a drop carries data, before any queued file
                // is decoded.
                btnDeleteItem.IsEnabled = true;
                btnGenerate.IsEnabled = true;
                titleText.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Clicking the message box dismisses it early, with the same result as the timer tick.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = System.Windows.Visibility.Collapsed;
            ShowLoginUI();
        }

        /// <summary>
        /// Acts only after a failed or abandoned login. The first call opens the sign-up link in a
        /// new window through MyHyperlinkButton.ClickMe and clears _bIsConnectHttp, so later calls
        /// only show the Login dialog. Each call creates a new dialog and hooks its message and
        /// close events.
        /// </summary>
        private void ShowLoginUI()
        {
            if (_bIsNeedLogin == true)
            {
                if (_bIsConnectHttp)
                {
                    _bIsConnectHttp = false;
                    MyHyperlinkButton HyperlinkButtonSignUp = new MyHyperlinkButton();
                    HyperlinkButtonSignUp.NavigateUri = new Uri("http://www.collage-gallery.example/social-galleries/index.php/signup");
                    HyperlinkButtonSignUp.TargetName = "_blank";
                    HyperlinkButtonSignUp.ClickMe();
                }
                Login loginDialog = new Login();
                loginDialog.MessageBoxChange += new EventHandler<EventArgs>(loginDialog_MessageBoxChange);
                loginDialog.Show();
                loginDialog.Closed += new EventHandler(loginDialog_Closed);
            }
        }



        /// <summary>
        /// Lets the Login dialog report a message. It copies the dialog's reset flag into
        /// _bIsNeedLogin and shows the dialog's text, after which the timer may reopen the login
        /// UI.
        /// </summary>
        void loginDialog_MessageBoxChange(object sender, EventArgs e)
        {
            _bIsNeedLogin = (sender as Login)._bIsNeedResetLogin;
            showMessageBox((sender as Login).strValue);
        }

        /// <summary>
        /// Shows the text in the message box and starts the ten-second timer that hides it and then
        /// calls ShowLoginUI.
        /// </summary>
        private void showMessageBox(string strValue)
        {
            _TimerShowMessage.Start();
            StackMessageBox.Visibility = System.Windows.Visibility.Visible;
            MessageBoxEx.Text = strValue;
        }

        /// <summary>
        /// Builds the login request with both values percent-escaped, so a space becomes %20 and
        /// '&amp;' becomes %26 instead of splitting the query. It sends the request asynchronously,
        /// and webClient_OpenReadCompleted2 handles the reply.
        /// </summary>
        public void Connect(string strUserName, string strUserPassword)
        {
            string strUser = Uri.EscapeDataString(strUserName);
            string strPaw = Uri.EscapeDataString(strUserPassword);
            string strQuery = string.Format("?username={0}&password={1}", strUser, strPaw);
            string strUrlLogin = "http://www.collage-gallery.example/social-galleries/index.php/login2/" + strQuery;

            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted2);
            // This call is asynchronous and may retrieve text from a remote location
            webClient.OpenReadAsync(new Uri(strUrlLogin, UriKind.Absolute));
        }

        /// <summary>
        /// An exact "success" reply goes straight to saving. Any other reply marks login as needed:
        /// on the first failure a tip is shown and the login UI follows when the message closes,
        /// and on later failures the login UI opens at once. A network error does nothing.
        /// </summary>
        private void webClient_OpenReadCompleted2(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader strmReader = new StreamReader(e.Result);  //返回值，失败或成功
                String textContent = strmReader.ReadToEnd();
                strmReader.Close();
                if (textContent == "success")
                {
                    saveGif();
                }
                else
                {
                    _bIsNeedLogin = true;
                    if (_bIsConnectHttp)
                    {
                        string strErMessage = (System.Windows.Application.Current as App)._ResourcesStrins.strLoginTips;
                        showMessageBox(strErMessage);
                    }
                    else
                    {
                        ShowLoginUI();
                    }
                }
            }
        }

        /// <summary>
        /// Only a dialog result of true clears the login requirement; cancelling or closing leaves
        /// it set for the next attempt.
        /// </summary>
        void loginDialog_Closed(object sender, EventArgs args)
        {
            if ((sender as Login).DialogResult == true)
            {
                _bIsNeedLogin = false;
            }
            else
            {
                _bIsNeedLogin = true;
            }
        }

        //Load the saved login data from Data.txt
        private void Loading()
        {
            // Reads stored credentials, then calls Connect exactly once on every path.
            // OpenOrCreate makes a missing file read as empty. Text of nine characters or fewer,
            // or text without the needed ';', connects with whatever credentials are already held.
            // Otherwise each value is taken after a nine-character prefix up to its ';': with ';'
            // at index 12, the user name is the three characters at indices 9 to 11, and the
            // password is read the same way from the text after that ';'.
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream _IsFileStream = new IsolatedStorageFileStream("Data.txt", System.IO.FileMode.OpenOrCreate, isFile);
                //before send the file to server
                StreamReader strmReader = new StreamReader(_IsFileStream);
                String textContent = strmReader.ReadToEnd();
                if (textContent.Length <= 9)
                {
                    Connect(strUserName, strPassword);
                    _IsFileStream.Dispose();
                    _IsFileStream.Close();
                    isFile.Dispose();
                    return;
                }
                else
                {
                    int ien = textContent.IndexOf(';');
                    if (ien == -1)
                    {
                        Connect(strUserName, strPassword);
                        _IsFileStream.Dispose();
                        _IsFileStream.Close();
                        isFile.Dispose();
                        return;
                    }
                    else
                    {
                        // The user name is updated before the second ';' is checked, so a file
                        // missing it connects with the new name and the previous password.
                        strUserName = textContent.Substring(9, ien - 9);
                        string stemp = textContent.Substring(ien + 1);
                        int ien2 = stemp.IndexOf(';');
                        if (ien2 == -1)
                        {
                            Connect(strUserName, strPassword);
                            _IsFileStream.Dispose();
                            _IsFileStream.Close();
                            isFile.Dispose();
                            return;
                        }
                        else
                        {
                            strPassword = stemp.Substring(9, ien2 - 9);
                            _IsFileStream.Dispose();
                            _IsFileStream.Close();
                            isFile.Dispose();
                        }                        
                    }
                }
            }
            Connect(strUserName, strPassword);
        }
        /// <summary>
        /// Writes the GIF after a successful login. It asks for a file, settles the output size,
        /// frames each source image with the chosen or a random pattern, and adds each framed image
        /// Repeat times. It then copies the finished file into memory for an optional upload;
        /// cancelling the dialog leaves nothing to upload.
        /// </summary>
        private void saveGif()
        {
            if (!_bIsFindTitle)
            {
                return;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = ".gif";
            sfd.Filter = "GIF files (*.gif)|*.gif";
            sfd.FilterIndex = 1;
            Stream stream_temp = null;
            if (sfd.ShowDialog() == true)
            {
                // The output size must be settled before ChangeBitmapSize and the encoder's
                // SetSize use it.
                ImageSize();

                NGif.AnimatedGifEncoder e = new NGif.AnimatedGifEncoder(this);

                Stream stream = sfd.OpenFile();
                e.Start(stream);
                e.SetTransparent(HexColor(this.TransparentColor));
                e.SetRepeat(this.Loop ? 0 : 1);
                // Integer division: rates 2, 5 and 15 give delays of 500, 200 and 66.
                e.SetDelay(1000 / this.FrameRate);
                e.SetSize(_saveBitmapWidth, _saveBitmapHeight);
                e.SetEffect(this.EffectNumber);
                int rd = -1;
                // Seeded from the current millisecond, so the random frame sequence differs
                // between saves.
                Random rd1 = new Random(DateTime.Now.Millisecond);
                // Sets the framing area to 400 before the loop; ChangeBitmapSize overwrites all
                // four values for each image before it is framed.
                _dCurImgCtrlWidth = 400;
                _dCurImgCtrlHeight = 400;
                _dCurElementSourWidth = 400;
                _dCurElementSourHeight = 400;
                foreach (SourceImage img in this.SrcImages)
                {
                    if (chkRandFrame.IsChecked == true)
                    {
                        // Next's upper bound is exclusive, so each image gets an index from 0 to
                        // Items.Count - 1, which is 0 to 11 for the twelve thumbnails.
                        rd = rd1.Next(0, SelectFrame.Items.Count);
                    }
                    else
                    {
                        rd = SelectFrame.SelectedIndex;
                    }
                    // Resizing runs first because it sets the _dCur sizes that AddFrameBaseOnIndex
                    // uses for the framed bitmap; the loop below then adds that bitmap Repeat
                    // times, for example 5 identical frames per image by default.
                    AddFrameBaseOnIndex(ChangeBitmapSize(_saveBitmapWidth, _saveBitmapHeight, img.Wb), rd);
                    //scale image exactly.
                    for (int iCount = 0; iCount < Repeat; ++iCount)
                    {
                        e.AddFrame(_BorderImageSourWbitmapAddFrame);
                    }
                }
                e.Finish();
                // Reads the whole saved file back from the start into a byte array, so the upload
                // window gets its own in-memory copy after the file stream is closed.
                long length = stream.Length;
                byte[] bytes = new byte[length];
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(bytes, 0, (int)length);
                stream_temp = new MemoryStream(bytes, 0, (int)length);
                stream.Close();
            }

            if (chkIsUpLoad.IsChecked == true)
            {
                // The current second, 0 to 59, is passed as the upload index.
                int iSendFileIndex = DateTime.Now.Second;
                if (stream_temp != null && stream_temp.Length > 0)
                {
                    UploadImageWindow uiwd = new UploadImageWindow(iSendFileIndex, stream_temp, strUserName, strPassword);
                    uiwd.Show();
                }
            }
        }
    }
}
