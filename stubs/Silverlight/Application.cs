// Stand-in for the Silverlight runtime (System.Windows): the application, its resources and the XAML
// loader behind InitializeComponent. Only what GifCollage calls; nothing is drawn or laid out.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class Application
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;

        public Application()
        {
            Current = this;
        }

        internal void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        // a relative uri is a file under the application assembly's folder
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string folder = Path.GetDirectoryName(Current.GetType().Assembly.Location);
            // A missing file throws FileNotFoundException here, whereas Silverlight returns null
            // for a resource it cannot find and reads it from the application package rather than
            // from a folder.
            return new StreamResourceInfo(File.OpenRead(Path.Combine(folder, uriResource.OriginalString.TrimStart('/'))));
        }

        // "/Assembly;component/File.xaml": the component's assembly holds File.xaml as an embedded resource
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + ";component/".Length);
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                Apply(component, XElement.Load(stream), component);
            }
        }

        private static void Apply(object target, XElement element, object component)
        {
            FrameworkElement scope = component as FrameworkElement;
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name == Xaml + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    scope.Names[attribute.Value] = target;
                    continue;
                }
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None)
                {
                    continue;
                }
                // Attached properties such as Grid.Row find no property of that name and are
                // ignored here, where Silverlight sets them.
                EventInfo eventInfo = target.GetType().GetEvent(attribute.Name.LocalName);
                PropertyInfo property = target.GetType().GetProperty(attribute.Name.LocalName);
                if (eventInfo != null)
                {
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, attribute.Value));
                }
                else if (property != null && property.CanWrite)
                {
                    if (attribute.Value.StartsWith("{Binding"))
                    {
                        scope.Bindings.Add(new Binding(scope, target, property, attribute.Value));
                    }
                    else
                    {
                        object value = ConvertText(attribute.Value, property.PropertyType);
                        if (value != null)
                        {
                            property.SetValue(target, value);
                        }
                    }
                }
            }
            foreach (XElement child in element.Elements())
            {
                // Of the property elements, only ItemTemplate is used here; others, such as
                // Grid.RowDefinitions, are skipped, although Silverlight's XAML parser applies
                // them.
                if (child.Name.LocalName.EndsWith(".ItemTemplate"))
                {
                    ((ItemsControl)target).ItemTemplate = new DataTemplate(child);
                }
                else if (!child.Name.LocalName.Contains('.'))
                {
                    // Child tags resolve only to classes of System.Windows.Controls in this
                    // assembly, with no xmlns mapping, unlike Silverlight, which also builds
                    // custom elements and those of other namespaces.
                    UIElement item = (UIElement)Activator.CreateInstance(typeof(UIElement).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName));
                    Apply(item, child, component);
                    if (target is Panel)
                    {
                        ((Panel)target).Children.Add(item);
                    }
                    else if (target is Border)
                    {
                        ((Border)target).Child = item;
                    }
                    else
                    {
                        ((ContentControl)target).Content = item;
                    }
                }
            }
        }

        // brushes, margins and the like convert to null: they are skipped
        private static object ConvertText(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type == typeof(double))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool) || type == typeof(bool?))
            {
                return bool.Parse(text);
            }
            return type.IsEnum ? Enum.Parse(type, text) : null;
        }
    }

    /// <summary>
    /// {Binding Path[, Mode=TwoWay]} of a component's element, evaluated against the component's DataContext
    /// </summary>
    internal class Binding
    {
        private FrameworkElement _component;
        private object _target;
        private PropertyInfo _property;
        internal string Path;

        internal Binding(FrameworkElement component, object target, PropertyInfo property, string text)
        {
            _component = component;
            _target = target;
            _property = property;
            Path = PathOf(text);
            // Here a two-way binding writes back on every text change, while a Silverlight TextBox
            // by default updates the source only when it loses focus.
            if (text.Contains("Mode=TwoWay"))
            {
                ((TextBox)target).TextChanged += new Action(WriteBack);
            }
        }

        internal static string PathOf(string text)
        {
            return text.Substring("{Binding".Length).TrimEnd('}').Split(',')[0].Trim();
        }

        private PropertyInfo SourceProperty
        {
            get { return _component.DataContext.GetType().GetProperty(Path); }
        }

        internal void Update()
        {
            object value = SourceProperty.GetValue(_component.DataContext);
            _property.SetValue(_target, _property.PropertyType == typeof(string) && value != null ? value.ToString() : value);
        }

        // text that does not convert to the source type is not written
        private void WriteBack()
        {
            if (_component.DataContext == null)
            {
                return;
            }
            try
            {
                SourceProperty.SetValue(_component.DataContext, Convert.ChangeType(_property.GetValue(_target), SourceProperty.PropertyType, CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; private set; }

        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }
    }
}
