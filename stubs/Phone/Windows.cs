// Stand-in for the Windows Phone 7 runtime: the Silverlight core (System.Windows), headless.
// Objects, properties and events only; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// The phone's side of the stand-in, for the host: its UI queue, what it shows the user (tasks,
    /// message boxes) and what it asks the user (the contact chooser).
    /// </summary>
    public static class Host
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static int pending;
        public static Action<string> show = Console.WriteLine;
        public static Func<string> ask = () => "";
        public static bool ended;

        internal static void clear() { lock (queue) queue.Clear(); }

        public static void post(Action a)
        {
            lock (queue) { queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        /// <summary>Runs queued work, waiting for started web requests to answer (up to 20 s).</summary>
        public static void run()
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!ended)
            {
                Action a = null;
                lock (queue)
                {
                    if (queue.Count > 0) a = queue.Dequeue();
                    else if (pending > 0 && DateTime.Now < until) { Monitor.Wait(queue, 200); continue; }
                    else return;
                }
                guard(a);
            }
        }

        /// <summary>Runs app code; what it throws goes to Application.UnhandledException.</summary>
        public static void guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                var args = new ApplicationUnhandledExceptionEventArgs(e, false);
                Application.Current?.raiseUnhandled(args);
                if (!args.Handled) end();
            }
        }

        public static void end()
        {
            if (ended) return;
            ended = true;
            foreach (var s in Application.Current.ApplicationLifetimeObjects.OfType<Microsoft.Phone.Shell.PhoneApplicationService>())
                s.raise("Closing");
        }

        /// <summary>The UI thread's context: web completions come back through the queue.</summary>
        public class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { post(() => d(state)); }
            public override void OperationStarted() { Interlocked.Increment(ref pending); }
            public override void OperationCompleted() { Interlocked.Decrement(ref pending); lock (queue) Monitor.PulseAll(queue); }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = Theme.resources();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>A new app: the phone's queue starts empty.</summary>
        public Application()
        {
            // A second Application simply replaces Current and clears the queue here, while
            // Silverlight throws InvalidOperationException when more than one Application is
            // created.
            Current = this;
            Host.ended = false;
            Host.clear();
        }

        internal void raiseUnhandled(ApplicationUnhandledExceptionEventArgs e) { UnhandledException?.Invoke(this, e); }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.load(component, resourceLocator);
        }
    }

    public enum MessageBoxButton { OK }
    public enum MessageBoxResult { OK }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string text) { return Show(text, "", MessageBoxButton.OK); }
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            // Returns OK at once here, while the phone's MessageBox.Show blocks until the user
            // dismisses the box.
            Host.show("message box: " + (caption != "" ? "[" + caption + "] " : "") + text);
            return MessageBoxResult.OK;
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.current; } }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Style { }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum FontStyle { Normal, Italic }
    public static class FontStyles { public static FontStyle Normal { get { return FontStyle.Normal; } } }
    public class TextDecorationCollection { }
    public static class TextDecorations { public static readonly TextDecorationCollection Underline = new TextDecorationCollection(); }
    public struct Point { public double X { get; set; } public double Y { get; set; } }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public abstract class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public event RoutedEventHandler GotFocus, LostFocus;
        public event MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;

        public abstract FrameworkElement Parent { get; }
        public bool tappable { get { return MouseLeftButtonDown != null || MouseLeftButtonUp != null; } }

        /// <summary>The one element that has focus; Focus() moves it, LostFocus then GotFocus bubble.</summary>
        internal static UIElement focused;

        internal bool takeFocus()
        {
            if (focused == this) return true;
            UIElement old = focused;
            focused = this;
            old?.bubble(e => e.LostFocus, new RoutedEventArgs { OriginalSource = old });
            bubble(e => e.GotFocus, new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        void bubble(Func<UIElement, RoutedEventHandler> pick, RoutedEventArgs a)
        {
            for (UIElement e = this; e != null; e = e.Parent) pick(e)?.Invoke(e, a);
        }

        /// <summary>A finger on this element: MouseLeftButtonDown, then Up, each bubbling to the parents.</summary>
        public void tap()
        {
            foreach (bool down in new[] { true, false })
            {
                var a = new MouseButtonEventArgs { OriginalSource = this };
                for (UIElement e = this; e != null && !a.Handled; e = e.Parent)
                    (down ? e.MouseLeftButtonDown : e.MouseLeftButtonUp)?.Invoke(e, a);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        FrameworkElement parent;
        object dataContext;
        ResourceDictionary resources;
        object tag;
        internal readonly List<Binding> bindings = new List<Binding>();
        internal Dictionary<string, object> names;

        public override FrameworkElement Parent { get { return parent; } }
        public string Name { get; set; }
        public Style Style { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public Thickness Padding { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 20;
        public event RoutedEventHandler Loaded;

        public ResourceDictionary Resources { get { return resources ?? (resources = new ResourceDictionary()); } }
        internal bool hasResource(object key) { return resources != null && resources.ContainsKey(key); }

        /// <summary>Set from code, so every set notifies a two-way binding (the app sets the same value again).</summary>
        public object Tag { get { return tag; } set { tag = value; changed("Tag"); } }

        public object DataContext
        {
            get { return dataContext ?? parent?.DataContext; }
            set { dataContext = value; refresh(); }
        }

        internal void refresh()
        {
            foreach (Binding b in bindings) b.apply();
            foreach (FrameworkElement k in all()) if (k.dataContext == null) k.refresh();
        }

        internal void adopt(object child)
        {
            if (child is FrameworkElement f) { f.parent = this; if (f.dataContext == null && DataContext != null) f.refresh(); }
        }

        /// <summary>A property that a two-way binding may carry back to its source.</summary>
        protected void changed(string property)
        {
            foreach (Binding b in bindings) if (b.property.Name == property) b.writeBack();
        }

        /// <summary>The elements under this one, as they are shown.</summary>
        public virtual IEnumerable<FrameworkElement> kids() { return Enumerable.Empty<FrameworkElement>(); }

        public object FindName(string name)
        {
            if (names != null && names.TryGetValue(name, out object o)) return o;
            foreach (FrameworkElement k in everything())
                if (k.Name == name) return k;
            return null;
        }

        IEnumerable<FrameworkElement> everything()
        {
            foreach (FrameworkElement k in all())
            {
                yield return k;
                foreach (FrameworkElement d in k.everything()) yield return d;
            }
        }

        /// <summary>All the elements under this one, shown or not.</summary>
        internal virtual IEnumerable<FrameworkElement> all() { return kids(); }

        internal void raiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    /// <summary>{Binding path}: one-way from an INotifyPropertyChanged source, or two-way.</summary>
    internal class Binding
    {
        internal FrameworkElement target;
        internal System.Reflection.PropertyInfo property;
        internal string path;
        internal bool twoWay;
        internal object source;
        object owner;
        bool updating;

        internal void apply()
        {
            object o = source ?? target.DataContext;
            string[] steps = path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < steps.Length - 1 && o != null; i++) o = get(o, steps[i]);
            if (owner is INotifyPropertyChanged old) old.PropertyChanged -= sourceChanged;
            owner = o;
            if (owner is INotifyPropertyChanged n) n.PropertyChanged += sourceChanged;
            push();
        }

        string leaf { get { return path.Split('.').Last(); } }

        void sourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == leaf) push();
        }

        void push()
        {
            if (owner == null) return;
            object v = path == "" ? owner : get(owner, leaf);
            updating = true;
            try { property.SetValue(target, Xaml.convert(v, property.PropertyType)); }
            finally { updating = false; }
        }

        internal void writeBack()
        {
            if (!twoWay || updating || owner == null) return;
            var p = owner.GetType().GetProperty(leaf);
            p.SetValue(owner, Xaml.convert(property.GetValue(target), p.PropertyType));
        }

        static object get(object o, string name)
        {
            const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
            var p = o.GetType().GetProperty(name, any);
            if (p != null) return p.GetValue(o);
            // Falls back to a public or static field here, while Silverlight bindings resolve only
            // properties and never read fields.
            return o.GetType().GetField(name, any)?.GetValue(o);
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher current = new Dispatcher();
        public void BeginInvoke(Action a) { Host.post(a); }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        /// <summary>
        /// Always gives (0, 0) here, whatever relativeTo is, while Silverlight gives the pointer's
        /// position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public enum Key { None, Enter }
    public class KeyEventArgs : RoutedEventArgs { public Key Key { get; set; } }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public enum InputScopeNameValue { Default, TelephoneNumber }
    public class InputScopeName { public InputScopeNameValue NameValue { get; set; } }
    public class InputScope { public IList Names { get; } = new List<InputScopeName>(); }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame f) { frame = f; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

// The app's files name these namespaces in using lines; the app uses nothing in them.
namespace System.Windows.Documents { public class TextElement { } }
namespace System.Windows.Ink { public class Stroke { } }
namespace Microsoft.Devices { public class VibrateController { } }
