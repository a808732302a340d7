// Stand-in for the Silverlight runtime (System.Windows.Controls): the controls, windows and dialogs
// that GifCollage's pages use. Only what they call; nothing is drawn or laid out.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        private string _text = "";

        internal event Action TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (TextChanged != null)
                {
                    TextChanged();
                }
            }
        }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; set; }

        // shown on screen; nothing is fetched
        public void Navigate(Uri uri)
        {
            Source = uri;
        }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected internal virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        protected internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected internal override void OnClick()
        {
            base.OnClick();
            // Silverlight opens NavigateUri in the browser window named by TargetName; this stub
            // only writes that request to the host output, after the Click handlers have run.
            Host.Output.WriteLine("browser: open " + NavigateUri + " in " + TargetName);
        }
    }

    /// <summary>
    /// an ItemTemplate as written; the screen dump shows an item through its TextBlock bindings
    /// </summary>
    public class DataTemplate
    {
        private XElement _xaml;

        internal DataTemplate(XElement xaml)
        {
            _xaml = xaml;
        }

        internal string Show(object item)
        {
            return string.Join(" ", _xaml.Descendants().Where(e => e.Name.LocalName == "TextBlock").Select(e => (string)e.Attribute("Text")).Select(
                text => text.StartsWith("{Binding") ? item.GetType().GetProperty(Binding.PathOf(text)).GetValue(item) : text));
        }
    }

    public class ItemsControl : Control
    {
        private ObservableCollection<object> _items = new ObservableCollection<object>();
        private IEnumerable _itemsSource;

        public ItemsControl()
        {
            _items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        public IList Items
        {
            // With ItemsSource set, Items is that list itself, so changes made through Items reach
            // the source; Silverlight makes Items read-only then and throws on such changes.
            get { return _itemsSource as IList ?? _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                if (value is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)value).CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
            }
        }

        public DataTemplate ItemTemplate { get; set; }

        internal virtual void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Selector : ItemsControl
    {
        private object _selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedItem == null ? -1 : Items.IndexOf(_selectedItem); }
            set
            {
                _selectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
                // SelectionChanged is raised on every set here, even when the selection stays the
                // same, whereas Silverlight raises it only when the selection changes.
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs());
                }
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        // removing the selected item clears the selection
        internal override void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_selectedItem != null && !Items.Contains(_selectedItem))
            {
                SelectedIndex = -1;
            }
        }
    }

    public class ListBox : Selector
    {
    }

    public class ComboBox : Selector
    {
    }

    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;

        public string Title { get; set; }

        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        // on top of the page and of any window open before it
        public void Show()
        {
            Host.Windows.Add(this);
        }

        public void Close()
        {
            if (Host.Windows.Remove(this) && Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        // the host's next input line: paths separated by spaces; an empty line is Cancel
        public bool? ShowDialog()
        {
            // There is no check that the call comes from a user action, which Silverlight
            // requires, throwing a SecurityException otherwise.
            string[] paths = Host.Ask("open:").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Files = paths.Select(path => new FileInfo(path)).ToArray();
            return paths.Length > 0;
        }
    }

    public class SaveFileDialog
    {
        private string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        // the host's next input line: a path; an empty line is Cancel
        public bool? ShowDialog()
        {
            _path = Host.Ask("save as:").Trim();
            return _path.Length > 0;
        }

        public Stream OpenFile()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite);
        }
    }
}
