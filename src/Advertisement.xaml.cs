using System;
using System.Windows;
using System.Windows.Controls;

namespace GifCollage
{
    public partial class Advertisement : ChildWindow
    {
        /// <summary>
        /// Shows the sponsor page of the main page's bottom banner (bIsBottom) or top banner
        /// </summary>
        public Advertisement(bool bIsBottom, MainPage mainPage)
        {
            InitializeComponent();
            if (bIsBottom)
            {
                webBrowserAdvertise.Navigate(mainPage.webBrowser2.Source);
            }
            else
            {
                webBrowserAdvertise.Navigate(mainPage.webBrowser1.Source);
            }
        }
    }
}
