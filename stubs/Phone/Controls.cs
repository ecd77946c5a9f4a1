// Stand-in for the Windows Phone 7 runtime: Silverlight's controls, media and animation types,
// headless. Only the members that the app's files and XAML use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows
{
    public class FrameworkTemplate
    {
        internal Func<FrameworkElement> make;
        public DependencyObject LoadContent() { return make(); }
    }
    public class DataTemplate : FrameworkTemplate { }

    internal static class Theme
    {
        internal static ResourceDictionary resources()
        {
            var r = new ResourceDictionary
            {
                ["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2)),
                ["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White),
                ["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black),
                ["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F)),
                ["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)),
                ["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP"),
                ["PhoneFontSizeNormal"] = 20.0
            };
            // These text styles are empty Style objects with no setters, while the phone's theme
            // styles set font family, size, foreground and margin.
            foreach (string s in new[] { "Normal", "Subtle", "Title1", "Title2", "Large", "ExtraLarge", "Small", "Accent" })
                r["PhoneText" + s + "Style"] = new Style();
            return r;
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public class ItemsPanelTemplate : FrameworkTemplate { }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Always moves focus and returns true in this stub, even for a disabled control, while
        /// Silverlight returns false when the control cannot take focus.
        /// </summary>
        public bool Focus() { return takeFocus(); }
    }

    public class ContentControl : Control
    {
        object content;
        public object Content { get { return content; } set { content = value; adopt(value); } }
        public override IEnumerable<FrameworkElement> kids() { return content is FrameworkElement f ? new[] { f } : Enumerable.Empty<FrameworkElement>(); }
    }

    public class UserControl : ContentControl { }
    public class ScrollViewer : ContentControl { }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void navigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void navigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        public void click() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public class CheckBox : ContentControl
    {
        bool? isChecked = false;
        public event RoutedEventHandler Checked, Unchecked, Click;
        /// <summary>
        /// Setting null raises Unchecked in this stub, while Silverlight's ToggleButton raises
        /// Indeterminate for null.
        /// </summary>
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (value == isChecked) return;
                isChecked = value;
                changed("IsChecked");
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
        public void toggle()
        {
            IsChecked = IsChecked != true;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        string text = "";
        public event TextChangedEventHandler TextChanged;
        public bool IsReadOnly { get; set; }
        public bool AcceptsReturn { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public InputScope InputScope { get; set; }
        public FontStyle FontStyle { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        /// <summary>TextChanged comes only when the text really changes.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                value = value ?? "";
                if (value == text) return;
                text = value;
                SelectionStart = Math.Min(SelectionStart, text.Length);
                // A two-way binding is written back on every change here, while a bound
                // Silverlight TextBox.Text updates its source only when the box loses focus.
                changed("Text");
                TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public void SelectAll() { Select(0, text.Length); }
    }

    public class PasswordBox : Control { }
    public class ProgressBar : Control { public bool IsIndeterminate { get; set; } }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        /// <summary>
        /// An element that already has a parent is silently re-parented here, while Silverlight
        /// throws InvalidOperationException when a child of another element is added.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.adopt(item); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public override IEnumerable<FrameworkElement> kids() { return Children.OfType<FrameworkElement>(); }
    }

    public class StackPanel : Panel { public Orientation Orientation { get; set; } }
    public class RowDefinition { public string Height { get; set; } }
    public class ColumnDefinition { public string Width { get; set; } }
    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get { return child; } set { child = value; adopt(value); } }
        public override IEnumerable<FrameworkElement> kids() { return child is FrameworkElement f ? new[] { f } : Enumerable.Empty<FrameworkElement>(); }
    }

    /// <summary>Items (or ItemsSource, following its changes), one container per item from ItemTemplate.</summary>
    public class ItemsControl : Control
    {
        IEnumerable source;
        bool syncing;
        DataTemplate template;
        protected readonly List<FrameworkElement> containers = new List<FrameworkElement>();

        public ItemsControl() { Items.CollectionChanged += (s, e) => { if (!syncing) regenerate(); }; }
        /// <summary>
        /// Items may be changed while ItemsSource is set, and the containers are then rebuilt,
        /// while Silverlight throws InvalidOperationException for that.
        /// </summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public ItemsPanelTemplate ItemsPanel { get; set; }
        public DataTemplate ItemTemplate { get { return template; } set { template = value; regenerate(); } }

        public IEnumerable ItemsSource
        {
            get { return source; }
            set
            {
                if (source is INotifyCollectionChanged o) o.CollectionChanged -= sourceChanged;
                source = value;
                if (source is INotifyCollectionChanged n) n.CollectionChanged += sourceChanged;
                sourceChanged(null, null);
            }
        }

        void sourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            syncing = true;
            Items.Clear();
            if (source != null) foreach (object i in source) Items.Add(i);
            syncing = false;
            regenerate();
        }

        void regenerate()
        {
            containers.Clear();
            foreach (object item in Items)
            {
                FrameworkElement c = item as FrameworkElement;
                if (c == null)
                {
                    c = template != null ? (FrameworkElement)template.LoadContent() : new TextBlock { Text = "" + item };
                    c.DataContext = item;
                }
                adopt(c);
                containers.Add(c);
            }
            itemsChanged();
        }

        protected virtual void itemsChanged() { }
        public int indexOf(FrameworkElement container) { return containers.IndexOf(container); }
        public override IEnumerable<FrameworkElement> kids() { return containers; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        int selected = -1;
        public event SelectionChangedEventHandler SelectionChanged;
        public object SelectedItem { get { return selected >= 0 && selected < Items.Count ? Items[selected] : null; } set { SelectedIndex = Items.IndexOf(value); } }
        public int SelectedIndex
        {
            get { return selected; }
            set
            {
                if (value == selected) return;
                object old = SelectedItem;
                selected = value;
                // When nothing was selected before, or nothing is after, each list holds a single
                // null here, while Silverlight passes empty lists for that side.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new[] { old }, new[] { SelectedItem }));
            }
        }
        protected override void itemsChanged() { if (selected >= Items.Count) SelectedIndex = -1; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        UIElement child;
        public bool IsOpen { get; set; }
        public UIElement Child { get { return child; } set { child = value; adopt(value); } }
        public override IEnumerable<FrameworkElement> kids() { return IsOpen ? all() : Enumerable.Empty<FrameworkElement>(); }
        internal override IEnumerable<FrameworkElement> all() { return child is FrameworkElement f ? new[] { f } : Enumerable.Empty<FrameworkElement>(); }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { public Brush Fill { get; set; } }
}

namespace System.Windows.Media
{
    public class Brush { }
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class FontFamily { public FontFamily(string source) { Source = source; } public string Source { get; private set; } }
    public abstract class ImageSource { }
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public class Transform { }
    public class TranslateTransform : Transform { public double X { get; set; } }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public byte[] bytes;
        /// <summary>Reads the image from where the stream stands, as the phone does; no data is no image.</summary>
        public void SetSource(Stream streamSource)
        {
            var m = new MemoryStream();
            streamSource.CopyTo(m);
            bytes = m.ToArray();
            if (bytes.Length == 0) throw new ArgumentException("the stream holds no image");
        }
    }
    public class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
    public class WriteableBitmap : BitmapSource
    {
        /// <summary>
        /// The size is ignored and no pixel buffer is made, while Silverlight's WriteableBitmap
        /// allocates pixels of that width and height.
        /// </summary>
        public WriteableBitmap(int pixelWidth, int pixelHeight) { }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline { }

    /// <summary>Nothing animates: Begin completes at once, through the UI queue.</summary>
    public class Storyboard : Timeline
    {
        public IList Children { get; } = new List<Timeline>();
        public event EventHandler Completed;
        public void Begin() { Host.post(() => Completed?.Invoke(this, EventArgs.Empty)); }
        public void Stop() { }
    }
    public class DoubleAnimationUsingKeyFrames : Timeline { public IList KeyFrames { get; } = new List<EasingDoubleKeyFrame>(); }
    public class EasingDoubleKeyFrame { public string KeyTime { get; set; } public double Value { get; set; } }
}
