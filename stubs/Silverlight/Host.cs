// Stand-in for the browser plug-in that hosts a Silverlight application: one thread, its own
// SynchronizationContext, and text commands in place of the mouse and the screen.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows
{
    public static class Host
    {
        internal static TextWriter Output;
        internal static List<ChildWindow> Windows = new List<ChildWindow>();
        internal static List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        private static TextReader _input;
        private static Loop _loop;

        /// <summary>
        /// Starts the application, then runs each input line as a command:
        /// click NAME, select NAME INDEX, type NAME TEXT, drop NAME FILE..., close, wait SECONDS, show
        /// </summary>
        public static void Run(Application app, TextReader input, TextWriter output)
        {
            _input = input;
            Output = output;
            Windows.Clear();
            Timers.Clear();
            CompositionTarget.Reset();
            SynchronizationContext previous = SynchronizationContext.Current;
            _loop = new Loop();
            SynchronizationContext.SetSynchronizationContext(_loop);
            try
            {
                app.OnStartup();
                ((FrameworkElement)app.RootVisual).OnLoaded();
                // Unlike the plug-in, which processes posted work, timers and frames all the time,
                // this host runs them only inside Pump: after startup, after each command and
                // during wait.
                Pump(0);
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    Execute(line.Trim());
                    Pump(0);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // a dialog's answer: the next input line
        internal static string Ask(string prompt)
        {
            Output.WriteLine(prompt);
            return _input.ReadLine() ?? "";
        }

        // runs what is queued, due timers and frames, until no web request is pending, a few frames
        // have rendered and the seconds are up
        private static void Pump(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Each pump runs at least 10 iterations, each raising CompositionTarget.Rendering
            // once, so frames come per pump and not at Silverlight's display-driven rate; with
            // nothing pending and no wait, the iterations follow each other without delay.
            for (int frame = 0; frame < 10 || _loop.Busy || DateTime.Now < end; frame++)
            {
                _loop.RunQueued(_loop.Busy || DateTime.Now < end ? 10 : 0);
                foreach (DispatcherTimer timer in Timers.ToArray())
                {
                    if (timer.Due <= DateTime.Now && Timers.Contains(timer))
                    {
                        timer.OnTick();
                    }
                }
                CompositionTarget.OnRendering();
            }
        }

        private static void Execute(string line)
        {
            string[] words = line.Split(' ');
            FrameworkElement element = words.Length > 1 ? Find(words[1]) : null;
            if (words[0] == "wait" && words.Length > 1)
            {
                Pump(double.Parse(words[1], Globalization.CultureInfo.InvariantCulture));
            }
            else if (line == "close" && Windows.Count > 0)
            {
                Windows[Windows.Count - 1].DialogResult = false;
            }
            else if (line == "show")
            {
                Show();
            }
            else if (element == null)
            {
                Output.WriteLine(words.Length > 1 ? "no element " + words[1] : "commands: click NAME, select NAME INDEX, type NAME TEXT, drop NAME FILE..., close, wait SECONDS, show");
            }
            else if (words[0] == "click")
            {
                Click(element);
            }
            else if (words[0] == "select")
            {
                ((Selector)element).SelectedIndex = int.Parse(words[2]);
            }
            else if (words[0] == "type" && element is PasswordBox)
            {
                ((PasswordBox)element).Password = line.Split(' ', 3).ElementAtOrDefault(2) ?? "";
            }
            else if (words[0] == "type")
            {
                ((TextBox)element).Text = line.Split(' ', 3).ElementAtOrDefault(2) ?? "";
            }
            else if (words[0] == "drop")
            {
                element.OnDrop(new DragEventArgs { Data = new FileDrop(words.Skip(2).Select(path => new FileInfo(path)).ToArray()) });
            }
        }

        // names resolve in the top window first, then in those below it, then in the page
        private static FrameworkElement Find(string name)
        {
            for (int i = Windows.Count - 1; i >= 0; i--)
            {
                object element = Windows[i].FindName(name);
                if (element != null)
                {
                    return (FrameworkElement)element;
                }
            }
            return (FrameworkElement)((FrameworkElement)Application.Current.RootVisual).FindName(name);
        }

        private static void Click(FrameworkElement element)
        {
            bool hidden = Screen().First(entry => entry.Item1 == element).Item2;
            // Only the element's own IsEnabled is checked, while in Silverlight a disabled parent
            // also disables the controls inside it.
            if (hidden || (element is Control && !((Control)element).IsEnabled))
            {
                Output.WriteLine(element.Name + (hidden ? " is hidden" : " is disabled"));
            }
            else if (element is ButtonBase)
            {
                ((ButtonBase)element).OnClick();
            }
            else
            {
                // A click on an element that is not a button raises only MouseLeftButtonUp here,
                // while a real click in Silverlight raises MouseLeftButtonDown first.
                element.OnMouseLeftButtonUp();
            }
        }

        // every element of the page and of the open windows, and whether it or one around it is collapsed
        private static List<Tuple<FrameworkElement, bool>> Screen()
        {
            List<Tuple<FrameworkElement, bool>> screen = new List<Tuple<FrameworkElement, bool>>();
            Walk(Application.Current.RootVisual, false, screen);
            foreach (ChildWindow window in Windows)
            {
                Walk(window, false, screen);
            }
            return screen;
        }

        private static void Walk(object element, bool hidden, List<Tuple<FrameworkElement, bool>> screen)
        {
            if (element is FrameworkElement)
            {
                hidden = hidden || ((FrameworkElement)element).Visibility == Visibility.Collapsed;
                screen.Add(Tuple.Create((FrameworkElement)element, hidden));
            }
            IEnumerable<object> children = element is Panel ? ((Panel)element).Children
                : element is Border ? new object[] { ((Border)element).Child }
                : element is ContentControl ? new object[] { ((ContentControl)element).Content }
                : new object[0];
            foreach (object child in children)
            {
                Walk(child, hidden, screen);
            }
        }

        // a line for each window, each named element and each one with text
        private static void Show()
        {
            foreach (Tuple<FrameworkElement, bool> entry in Screen())
            {
                FrameworkElement element = entry.Item1;
                string text = Text(element);
                if (element is ChildWindow)
                {
                    Output.WriteLine("window " + element.GetType().Name + " \"" + ((ChildWindow)element).Title + "\"");
                }
                else if (element.Name != null || text != null)
                {
                    Output.WriteLine("  " + element.GetType().Name + (element.Name != null ? " " + element.Name : "") + (text != null ? " " + text : "")
                        + (entry.Item2 ? " (hidden)" : "") + (element is Control && !((Control)element).IsEnabled ? " (disabled)" : ""));
                }
            }
        }

        private static string Text(FrameworkElement element)
        {
            if (element is TextBox)
            {
                return "\"" + ((TextBox)element).Text + "\"";
            }
            if (element is TextBlock && ((TextBlock)element).Text != null)
            {
                return "\"" + ((TextBlock)element).Text + "\"";
            }
            if (element is PasswordBox)
            {
                return "\"" + new string('*', ((PasswordBox)element).Password.Length) + "\"";
            }
            if (element is CheckBox)
            {
                return "\"" + ((CheckBox)element).Content + "\" checked=" + ((CheckBox)element).IsChecked;
            }
            if (element is ContentControl && ((ContentControl)element).Content is string)
            {
                return "\"" + ((ContentControl)element).Content + "\"";
            }
            if (element is WebBrowser || element is Controls.Image)
            {
                return "source=" + Source(element);
            }
            if (element is ItemsControl)
            {
                ItemsControl items = (ItemsControl)element;
                return "items=[" + string.Join(", ", items.Items.Cast<object>().Select(item => item is Controls.Image ? Source((Controls.Image)item)
                    : items.ItemTemplate != null ? items.ItemTemplate.Show(item) : item)) + "]"
                    + (element is Selector ? " selected=" + ((Selector)element).SelectedIndex : "");
            }
            return null;
        }

        private static string Source(FrameworkElement element)
        {
            object source = element is WebBrowser ? ((WebBrowser)element).Source : ((Controls.Image)element).Source;
            return source is BitmapImage ? ((BitmapImage)source).UriSource + "" : source + "";
        }

        private class FileDrop : IDataObject
        {
            private FileInfo[] _files;

            internal FileDrop(FileInfo[] files)
            {
                _files = files;
            }

            public object GetData(string format)
            {
                return format == DataFormats.FileDrop ? _files : null;
            }
        }

        // Post queues to the loop; OperationStarted/OperationCompleted count the pending web requests
        private class Loop : SynchronizationContext
        {
            private BlockingCollection<Tuple<SendOrPostCallback, object>> _queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();
            private int _pending;

            internal bool Busy
            {
                get { return _pending > 0 || _queue.Count > 0; }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(Tuple.Create(d, state));
            }

            /// <summary>
            /// AsyncOperation, which WebClient uses, calls OperationStarted when a request begins
            /// and OperationCompleted once its completion is posted, so _pending counts the
            /// requests still in flight.
            /// </summary>
            public override void OperationStarted()
            {
                Interlocked.Increment(ref _pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _pending);
            }

            internal void RunQueued(int millisecondsTimeout)
            {
                Tuple<SendOrPostCallback, object> work;
                while (_queue.TryTake(out work, millisecondsTimeout))
                {
                    work.Item1(work.Item2);
                    // Only the first take waits; later takes use a zero timeout, so the queue is
                    // drained and left without blocking once it is empty.
                    millisecondsTimeout = 0;
                }
            }
        }
    }
}
