// Stand-in for the Silverlight runtime (System.Windows): dependency properties, elements and their
// events. Only what GifCollage calls; nothing is drawn or laid out.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows
{
    public class PropertyMetadata
    {
        internal object DefaultValue;

        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    public class DependencyProperty
    {
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // Only the default value is kept here; the name and the property and owner types are
            // ignored, while Silverlight records the property against its owner type.
            return new DependencyProperty { DefaultValue = typeMetadata.DefaultValue };
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Any value is stored as given here, with no type check and no change notification,
            // unlike Silverlight, which rejects a value of the wrong type.
            _values[dp] = value;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public static class DataFormats
    {
        public const string FileDrop = "FileDrop";
    }

    public interface IDataObject
    {
        object GetData(string format);
    }

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; internal set; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event DragEventHandler Drop;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;

        internal void OnDrop(DragEventArgs e)
        {
            if (Drop != null)
            {
                Drop(this, e);
            }
        }

        internal void OnMouseLeftButtonUp()
        {
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, new Input.MouseButtonEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        internal string Name;
        internal Dictionary<string, object> Names = new Dictionary<string, object>();
        internal List<Binding> Bindings = new List<Binding>();

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;

        public event RoutedEventHandler Loaded;

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                // The value is not passed down to child elements here, unlike Silverlight, where
                // elements without their own DataContext inherit it from their parent.
                _dataContext = value;
                foreach (Binding binding in Bindings)
                {
                    binding.Update();
                }
                if (value is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)value).PropertyChanged += new PropertyChangedEventHandler(DataContext_PropertyChanged);
                }
            }
        }

        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (Binding binding in Bindings)
            {
                if (sender == _dataContext && binding.Path == e.PropertyName)
                {
                    binding.Update();
                }
            }
        }

        public object FindName(string name)
        {
            object element;
            return Names.TryGetValue(name, out element) ? element : null;
        }

        internal void OnLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

// MainPage imports these namespaces without using them: one type each lets them resolve
namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
