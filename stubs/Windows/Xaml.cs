// Stand-in for Windows.UI.Xaml with no renderer: the embedded XAML is read only for the application's keyed
// resources and a page's root DataContext binding; pages are created and navigated by the Frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.UI.Xaml.Navigation;

namespace Windows.Foundation.Metadata
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WebHostHiddenAttribute : Attribute
    {
    }
}

namespace Windows.UI.Xaml
{
    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(PropertyMetadata metadata)
        {
            Metadata = metadata;
        }

        internal PropertyMetadata Metadata { get; }

        /// <summary>
        /// Name, property type and owner are ignored here and only the metadata's default is kept,
        /// unlike Windows, which keeps the property's name and owner.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => new DependencyProperty(typeMetadata);
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out var value) ? value : dp.Metadata.DefaultValue;

        public void SetValue(DependencyProperty dp, object value) => values[dp] = value;
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Keyed resources, each created from its XAML element on first lookup.
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, Lazy<object>> items = new Dictionary<object, Lazy<object>>();

        public object this[object key] => items[key].Value;

        internal void Add(object key, Func<object> create) => items[key] = new Lazy<object>(create);
    }

    internal static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The embedded XAML file whose x:Class is the component's type.
        /// </summary>
        private static XElement Find(object component)
        {
            var type = component.GetType();
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                using var stream = type.Assembly.GetManifestResourceStream(name);
                var root = XElement.Load(stream);
                if ((string)root.Attribute(X + "Class") == type.FullName)
                    return root;
            }
            throw new InvalidOperationException($"No XAML file has x:Class=\"{type.FullName}\".");
        }

        internal static void LoadResources(Application application)
        {
            var resources = Find(application).Elements().Where(e => e.Name.LocalName == "Application.Resources").Descendants();
            foreach (var element in resources.Where(e => e.Attribute(X + "Key") != null))
                application.Resources.Add((string)element.Attribute(X + "Key"), () => Activator.CreateInstance(TypeOf(element.Name)));
        }

        private static Type TypeOf(XName name)
        {
            var typeName = name.NamespaceName.Replace("using:", string.Empty) + "." + name.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
        }

        internal static void LoadPage(Controls.Page page)
        {
            var binding = (string)Find(page).Attribute("DataContext");
            if (binding == null)
                return;
            // Only the form {Binding Name, Source={StaticResource Key}}, with or without Path=, is
            // understood, and any other DataContext throws here; Windows XAML accepts the full
            // binding syntax.
            var match = Regex.Match(binding, @"^\{Binding (?:Path=)?(\w+), Source=\{StaticResource (\w+)\}\}$");
            if (!match.Success)
                throw new NotSupportedException($"DataContext=\"{binding}\"");
            var source = Application.Current.Resources[match.Groups[2].Value];
            page.DataContext = source.GetType().GetProperty(match.Groups[1].Value).GetValue(source);
        }
    }
}

namespace Windows.UI.Xaml.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; set; }
    }
}

namespace Windows.UI.Xaml.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);

        object ConvertBack(object value, Type targetType, object parameter, string language);
    }

    public struct LoadMoreItemsResult
    {
        public uint Count;
    }

    /// <summary>
    /// A list bound to such a collection asks it for more items as it is scrolled.
    /// </summary>
    public interface ISupportIncrementalLoading
    {
        bool HasMoreItems { get; }

        Task<LoadMoreItemsResult> LoadMoreItemsAsync(uint count);
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public enum NavigationCacheMode
    {
        Disabled,
        Required,
        Enabled,
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, object parameter)
        {
            Content = content;
            Parameter = parameter;
        }

        public object Content { get; }

        public object Parameter { get; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public sealed class PageStackEntry
    {
        internal PageStackEntry(Type sourcePageType, object parameter)
        {
            SourcePageType = sourcePageType;
            Parameter = parameter;
        }

        public Type SourcePageType { get; }

        public object Parameter { get; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Page : DependencyObject
    {
        public object DataContext { get; set; }

        public Frame Frame { get; internal set; }

        public NavigationCacheMode NavigationCacheMode { get; set; }

        public event RoutedEventHandler Loaded;

        protected void InitializeComponent() => XamlReader.LoadPage(this);

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class Frame
    {
        private object parameter;

        public object Content { get; private set; }

        public IList<PageStackEntry> BackStack { get; } = new List<PageStackEntry>();

        public event NavigatedEventHandler Navigated;

        public bool Navigate(Type sourcePageType, object parameter = null)
        {
            if (Content != null)
                BackStack.Add(new PageStackEntry(Content.GetType(), this.parameter));
            Show(sourcePageType, parameter);
            return true;
        }

        public void GoBack()
        {
            if (BackStack.Count == 0)
                throw new InvalidOperationException("The back stack is empty.");
            var entry = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            Show(entry.SourcePageType, entry.Parameter);
        }

        private void Show(Type sourcePageType, object parameter)
        {
            // A new page is built on every navigation, and Navigate always returns true, whatever
            // NavigationCacheMode says; Windows reuses a cached page when the mode is Enabled or
            // Required.
            var page = (Page)Activator.CreateInstance(sourcePageType);
            page.Frame = this;
            Content = page;
            this.parameter = parameter;
            Console.WriteLine($"[screen] {sourcePageType.Name}");
            var e = new NavigationEventArgs(page, parameter);
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            page.RaiseLoaded();
        }
    }

    /// <summary>
    /// Plays an ms-appx:/// file of the app's folder; here it only tells what it plays.
    /// </summary>
    public class MediaElement : DependencyObject
    {
        public Uri Source { get; set; }

        public void Play()
        {
            var path = Path.Combine(AppContext.BaseDirectory, Source.AbsolutePath.TrimStart('/'));
            if (!File.Exists(path))
                throw new FileNotFoundException("Media file not found.", path);
            Console.WriteLine($"[sound] {Path.GetFileName(path)}");
        }
    }
}
