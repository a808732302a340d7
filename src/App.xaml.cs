/*
 * Creates the application object whose ResourcesStrings other windows reach through
 * Application.Current, and on Startup makes a new MainPage the root visual.
 */
using System;
using System.Windows;

namespace GifCollage
{
    public partial class App : Application
    {
        /// <summary>
        /// the user-visible strings
        /// </summary>
        public ResourcesStrings _ResourcesStrins = new ResourcesStrings();

        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
