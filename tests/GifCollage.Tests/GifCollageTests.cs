/*
 * Drives the GifCollage page end to end. Each test draws solid-colour photos with ImageSharp in a
 * temporary folder, starts the gallery site on a port the system picks, and sends WebRequest
 * traffic to that site through the default proxy. It then feeds Host.Run a script of commands, one
 * per line. Afterwards the tests check the page's named controls through FindName, count phrases
 * in the host's text output, and decode the written GIFs to check frame count, size, delay, loop
 * count and pixel colours. The sign-in kept in isolated storage as Data.txt is written before a
 * run and read back after it.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using GifCollage;
using Microsoft.AspNetCore.Builder;
using SixLabors.ImageSharp;
using Image = SixLabors.ImageSharp.Image;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

// One class: the Silverlight stand-in has one Application.Current. Each test runs the host with a
// script against a gallery site stand-in of its own, then reads the page, the files and the site's folder.
public class GifCollageTests : IDisposable
{
    /// <summary>
    /// The site flags that the first test shows switch the program on; with "closed" instead, Add
    /// opens nothing and the photo list stays empty.
    /// </summary>
    private const string On = "ALROLOR ALROLOR1";
    private static readonly Rgba32 Red = new Rgba32(255, 0, 0);
    private static readonly Rgba32 Blue = new Rgba32(0, 0, 255);
    /// <summary>
    /// The colour the tests expect at border pixels when a frame pattern is chosen, in place of a
    /// transparent pixel.
    /// </summary>
    private static readonly Rgba32 FrameGrey = new Rgba32(211, 211, 211);
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, and Dispose
    /// removes it afterwards.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("gifcollage").FullName;
    private readonly ResourcesStrings _strings = new ResourcesStrings();
    private string _output;
    /// <summary>
    /// The password the site is started with; UploadSendsTheSavedGifToTheSite changes it between
    /// its two runs.
    /// </summary>
    private string _password = "demo";

    public void Dispose()
    {
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// ImageSharp picks the encoder from the extension, so "x.png" gives a PNG and "x.jpg" a JPEG
    /// file filled with one colour.
    /// </summary>
    private string Photo(string name, int width, int height, Rgba32 colour)
    {
        string path = Path.Combine(_dir, name);
        using (Image<Rgba32> image = new Image<Rgba32>(width, height, colour))
        {
            image.Save(path);
        }
        return path;
    }

    /// <summary>
    /// Kept inside _dir, so Dispose deletes the site's uploads together with the photos.
    /// </summary>
    private string Uploads
    {
        get { return Path.Combine(_dir, "uploads"); }
    }

    private MainPage Run(string flags, params string[] script)
    {
        // Port 0 lets the system choose a free port; after StartAsync, site.Urls holds the real
        // address, which the next line uses.
        WebApplication site = Gallery.Create(new[] { "--urls", "http://127.0.0.1:0", "--Flags", flags, "--Uploads", Uploads, "--Password", _password });
        site.StartAsync().Wait();
        try
        {
            // Every WebRequest is sent to the local site as its proxy, so the addresses the page
            // requests are answered by this test's site.
            WebRequest.DefaultWebProxy = new WebProxy(site.Urls.First());
            App app = new App();
            StringWriter output = new StringWriter();
            // The commands go in as lines separated by "\n"; a line that follows a command that
            // opens a file dialog is read as that dialog's answer, space-separated paths or an
            // empty line.
            Host.Run(app, new StringReader(string.Join("\n", script)), output);
            _output = output.ToString();
            return (MainPage)app.RootVisual;
        }
        finally
        {
            // Runs even when Host.Run throws, so no site is left listening when the next test
            // starts.
            site.StopAsync().Wait();
        }
    }

    private static T Find<T>(MainPage page, string name)
    {
        return (T)page.FindName(name);
    }

    private int Count(string text)
    {
        // Regex.Escape makes the text match literally, so paths and dots count as written; only
        // the last run's output is searched.
        return Regex.Matches(_output, Regex.Escape(text)).Count;
    }

    // the sign-in MainPage.Loading reads; null: none saved
    private static void SaveSignIn(string data)
    {
        // The user store is shared by every run and test, so the old file is deleted first to keep
        // one test's sign-in from reaching the next.
        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            store.DeleteFile("Data.txt");
            if (data != null)
            {
                using (StreamWriter writer = new StreamWriter(store.CreateFile("Data.txt")))
                {
                    writer.Write(data);
                }
            }
        }
    }

    private static string ReadSignIn()
    {
        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamReader reader = new StreamReader(store.OpenFile("Data.txt", FileMode.Open)))
        {
            return reader.ReadToEnd();
        }
    }

    [Fact]
    public void SiteSwitchesTheProgramOnAndAddListsThePhotos()
    {
        string red = Photo("red.png", 8, 6, Red), blue = Photo("blue.jpg", 6, 8, Blue);
        MainPage page = Run(On, "click btnAdd", red + " " + blue);
        Assert.Equal(new[] { "red.png", "blue.jpg" }, Find<ListBox>(page, "lbSrcImages").Items.Cast<SourceImage>().Select(image => image.Filename));
        Assert.Equal(Visibility.Collapsed, Find<TextBox>(page, "titleText").Visibility);

        // A second run in the same test reuses the photo but starts a fresh site with other flags.
        page = Run("closed", "click btnAdd", red);
        Assert.DoesNotContain("open:", _output);
        Assert.Empty(Find<ListBox>(page, "lbSrcImages").Items);
    }

    [Fact]
    public void Alrolor0HidesBothBanners()
    {
        MainPage page = Run("ALROLOR ALROLOR0");
        Assert.Equal(Visibility.Collapsed, Find<WebBrowser>(page, "webBrowser1").Visibility);
        Assert.Equal(Visibility.Collapsed, Find<WebBrowser>(page, "webBrowser2").Visibility);
    }

    [Fact]
    public void Alrolor3OpensTheSponsorWindowOnTheBottomBanner()
    {
        // Show, close, show: the sponsor window must open only once, and the bottom banner must
        // point at the sponsor page.
        Run("ALROLOR ALROLOR3", "show", "close", "show");
        Assert.Equal(1, Count("window Advertisement"));
        Assert.Contains("WebBrowser webBrowserAdvertise source=http://www.collage-gallery.example/myoindex2.php?pcode=gifimagecube", _output);
    }

    [Fact]
    public void AddSuggestsTheSizeOfTheFirstPhoto()
    {
        // An 800 by 400 photo gives a width of 640 and a height of 320, which keeps its 2:1 ratio.
        MainPage page = Run(On, "click btnAdd", Photo("wide.png", 800, 400, Red) + " " + Photo("small.png", 8, 6, Blue));
        Assert.Equal("640", Find<TextBox>(page, "GifWidth").Text);
        Assert.Equal("320", Find<TextBox>(page, "GifHeight").Text);

        // A typed width does not survive adding a photo: the boxes end at 250 by 270, not 100.
        page = Run(On, "type GifWidth 100", "click btnAdd", Photo("small2.png", 8, 6, Blue));
        Assert.Equal("250", Find<TextBox>(page, "GifWidth").Text);
        Assert.Equal("270", Find<TextBox>(page, "GifHeight").Text);
    }

    [Fact]
    public void DropTakesOnlyJpgAndPng()
    {
        File.WriteAllText(Path.Combine(_dir, "notes.txt"), "not a photo");
        // The text file is dropped along with both photos but must not reach the list.
        MainPage page = Run(On, "drop lbSrcImages " + Photo("a.png", 8, 6, Red) + " " + Photo("b.jpg", 8, 6, Blue) + " " + Path.Combine(_dir, "notes.txt"));
        Assert.Equal(new[] { "a.png", "b.jpg" }, Find<ListBox>(page, "lbSrcImages").Items.Cast<SourceImage>().Select(image => image.Filename));
    }

    [Fact]
    public void DeletingEveryPhotoGreysDeleteAndGenerate()
    {
        string red = Photo("red.png", 8, 6, Red);
        // The same file is added twice; "show" prints the page while one item is left, which is
        // the snapshot checked next.
        MainPage page = Run(On, "click btnAdd", red + " " + red, "select lbSrcImages 1", "click btnDeleteItem", "show", "select lbSrcImages 0", "click btnDeleteItem");
        // The "\r" removal lets the match work whatever line ends the output uses; at this point
        // Delete is still enabled.
        Assert.Contains("Button btnDeleteItem \"Delete\"\n", _output.Replace("\r", ""));
        Assert.Empty(Find<ListBox>(page, "lbSrcImages").Items);
        Assert.False(Find<Button>(page, "btnDeleteItem").IsEnabled);
        Assert.False(Find<Button>(page, "btnGenerate").IsEnabled);
        Assert.Equal(Visibility.Visible, Find<TextBox>(page, "titleText").Visibility);
    }

    [Fact]
    public void GenerateWritesTheFramedLoopingGif()
    {
        // A saved sign-in lets Generate go straight to the save dialog without the login round.
        SaveSignIn("UserName=demo;Password=demo;");
        string white = Path.Combine(_dir, "white.gif"), pattern = Path.Combine(_dir, "pattern.gif");
        // Two 100 by 100 photos at 60 by 60 give ten frames, five red then five blue; the first
        // GIF uses the default frame, the second uses SelectFrame item 3.
        Run(On, "click btnAdd", Photo("red.png", 100, 100, Red) + " " + Photo("blue.png", 100, 100, Blue), "select cboGifFrameRate 2",
            "type GifWidth 60", "type GifHeight 60", "click btnGenerate", white, "select SelectFrame 3", "click btnGenerate", pattern);
        foreach (string path in new[] { white, pattern })
        {
            using (Image<Rgba32> gif = Image.Load<Rgba32>(path))
            {
                Assert.Equal(10, gif.Frames.Count);
                Assert.Equal(60, gif.Width);
                Assert.Equal(60, gif.Height);
                // In GIF a repeat count of 0 means the animation loops forever.
                Assert.Equal(0, gif.Metadata.GetGifMetadata().RepeatCount);
                for (int i = 0; i < 10; i++)
                {
                    // Delays count hundredths of a second: 1000 / 15 = 66 ms, and 66 / 10 = 6 by
                    // integer division.
                    Assert.Equal(1000 / 15 / 10, gif.Frames[i].Metadata.GetGifMetadata().FrameDelay);
                    // Pixel x 5, y 30 lies in the left border: transparent with the default frame,
                    // grey with the patterned one.
                    Assert.Equal(path == white ? new Rgba32(0, 0, 0, 0) : FrameGrey, gif.Frames[i][5, 30]);
                    Assert.Equal(i < 5 ? Red : Blue, gif.Frames[i][30, 30]);
                }
            }
        }
    }

    [Fact]
    public void GenerateWithRandomFramesCapsTheWidthAndCancelWritesNothing()
    {
        SaveSignIn("UserName=demo;Password=demo;");
        string path = Path.Combine(_dir, "random.gif");
        // A width of 700 is cut to 640, and the 2:1 photo gives 320; the second Generate is
        // answered with an empty line, which cancels the save.
        Run(On, "click btnAdd", Photo("red.png", 100, 50, Red), "click chkRandFrame", "type GifWidth 700", "click btnGenerate", path, "click btnGenerate", "");
        Assert.Equal(2, Count("save as:"));
        // "save as:" shows twice, but only one GIF exists, so the cancelled save wrote nothing.
        Assert.Single(Directory.GetFiles(_dir, "*.gif"));
        using (Image<Rgba32> gif = Image.Load<Rgba32>(path))
        {
            Assert.Equal(640, gif.Width);
            Assert.Equal(320, gif.Height);
            foreach (ImageFrame<Rgba32> frame in gif.Frames)
            {
                // With random frames each frame's border is either transparent or grey.
                Assert.Contains(frame[5, 5], new[] { new Rgba32(0, 0, 0, 0), FrameGrey });
                Assert.Equal(Red, frame[50, 25]);
            }
        }
    }

    [Fact]
    public void SignInRoundOpensSignUpOnceAndSavesTheGoodSignIn()
    {
        // With no saved sign-in, Generate starts the login round: a wrong password, an empty one,
        // then the right one.
        SaveSignIn(null);
        MainPage page = Run(On, "click btnAdd", Photo("red.png", 8, 6, Red), "click btnGenerate", "show",
            "click MessageBoxOK", "type txtUserName demo", "type txtPassword wrong", "click OKButton", "show",
            "click MessageBoxOK", "type txtUserName demo", "type txtPassword", "click OKButton", "show",
            "click MessageBoxOK", "type txtUserName demo", "type txtPassword demo", "click OKButton", "show",
            "click MessageBoxOK", "click btnGenerate", "");
        Assert.Equal(1, Count(_strings.strLoginTips));
        // The sign-up page opens once, even though the round has three attempts.
        Assert.Equal(1, Count("browser: open http://www.collage-gallery.example/social-galleries/index.php/signup in _blank"));
        Assert.Equal(2, Count(_strings.strLoginFailed));
        Assert.Equal(1, Count(_strings.strLoginSuccess));
        Assert.DoesNotContain("no element", _output);
        Assert.Equal(0, Count("window Login"));
        Assert.Equal(1, Count("save as:"));
        // The good sign-in is stored in the same form that SaveSignIn writes.
        Assert.Equal("UserName=demo;Password=demo;", ReadSignIn());
    }

    [Fact]
    public void UploadSendsTheSavedGifToTheSite()
    {
        SaveSignIn("UserName=demo;Password=demo;");
        string path = Path.Combine(_dir, "upload.gif");
        Run(On, "click btnAdd", Photo("red.png", 8, 6, Red), "click chkIsUpLoad", "click btnGenerate", path, "show");
        Assert.Contains("TextBlock txtMessage \"success\"", _output);
        // The uploaded file must be byte for byte the GIF saved locally.
        Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Directory.GetFiles(Uploads).Single()));

        // a password with & in it signs in, then saves and uploads
        _password = "tea&cake";
        SaveSignIn(null);
        // Empties the uploads so that Single sees only the second run's file.
        Directory.Delete(Uploads, true);
        Run(On, "click btnAdd", Photo("blue.png", 8, 6, Blue), "click chkIsUpLoad", "click btnGenerate", "click MessageBoxOK",
            "type txtUserName demo", "type txtPassword tea&cake", "click OKButton", "click MessageBoxOK", "click btnGenerate", path, "show");
        Assert.Contains("TextBlock txtMessage \"success\"", _output);
        Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Directory.GetFiles(Uploads).Single()));
    }
}
