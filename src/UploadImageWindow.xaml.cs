/*
 * Uploads a GIF to the collage gallery and shows the outcome. The constructor reads the whole
 * stream from its start and sends it base64-encoded as the body of a POST whose query carries the
 * credentials and the file name. The completion handler replaces the uploading text with the
 * server's reply or with the error message, and OK only closes the window.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace GifCollage
{
    public partial class UploadImageWindow : ChildWindow
    {
        /// <summary>
        /// Sends the GIF to the collage gallery as base64, under a file name made from iSendFileIndex
        /// </summary>
        public UploadImageWindow(int iSendFileIndex, Stream gifStream, string strUserName, string strPassword)
        {
            InitializeComponent();
            txtMessage.Text = (System.Windows.Application.Current as App)._ResourcesStrins.strUploading;

            byte[] bytes = new byte[gifStream.Length];
            // Rewinds first: a stream left at its end after writing would otherwise give no bytes.
            gifStream.Seek(0, System.IO.SeekOrigin.Begin);
            gifStream.Read(bytes, 0, bytes.Length);
            // For example, an index of 3 gives filename=gifcollage3.gif.
            string strQuery = string.Format("?username={0}&password={1}&filename=gifcollage{2}.gif", Uri.EscapeDataString(strUserName), Uri.EscapeDataString(strPassword), iSendFileIndex);
            string strUrlUpload = "http://www.collage-gallery.example/social-galleries/index.php/upload/" + strQuery;

            WebClient webClient = new WebClient();
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            webClient.UploadStringAsync(new Uri(strUrlUpload, UriKind.Absolute), "POST", Convert.ToBase64String(bytes));
        }

        private void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                txtMessage.Text = e.Result;
            }
            else
            {
                txtMessage.Text = e.Error.Message;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
