/*
 * Holds the English texts that App keeps in one instance; Login takes its sign-in results and
 * UploadImageWindow its uploading message from here, so editing a value changes what those windows
 * show.
 */
using System;

namespace GifCollage
{
    /// <summary>
    /// The user-visible strings that the code sets
    /// </summary>
    public class ResourcesStrings
    {
        public string strFrameRateSlow = "Slow";
        public string strFrameRateNormal = "Normal";
        public string strFrameRateFast = "Fast";
        public string strLoginTips = "Please sign in to the collage gallery to save your GIF. Press OK to sign in or sign up.";
        public string strLoginSuccess = "You are signed in. Press Generate to save your GIF.";
        public string strLoginFailed = "Sign in failed: check the user name and the password.";
        public string strUploading = "Uploading the GIF to the collage gallery...";
    }
}
