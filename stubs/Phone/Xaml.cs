// Stand-in for the Windows Phone 7 runtime: Application.LoadComponent's XAML reader, headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Builds a page, control or application from its embedded XAML: elements to objects, attributes
    /// to property values or to handlers of the root object, property elements, content, resources,
    /// {StaticResource} and {Binding}.
    /// </summary>
    internal class Xaml
    {
        internal static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentation = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes" };
        /// <summary>
        /// Element content goes to the first of these properties that the object's type has.
        /// Silverlight instead uses the property named by the type's ContentProperty attribute. A
        /// type with none of these names throws "takes no content".
        /// </summary>
        static readonly string[] contentProperties = { "Children", "Items", "Buttons", "KeyFrames", "Content", "Child" };

        readonly object root;
        readonly Stack<object> building = new Stack<object>();
        readonly object[] outer;
        readonly bool template;

        Xaml(object root, object[] outer, bool template) { this.root = root; this.outer = outer; this.template = template; }

        internal static void load(object component, Uri uri)
        {
            string s = uri.OriginalString;
            int i = s.IndexOf(";component/");
            Assembly a = AppDomain.CurrentDomain.GetAssemblies().First(x => x.GetName().Name == s.Substring(1, i - 1));
            if (component is FrameworkElement f) f.names = new Dictionary<string, object>();
            new Xaml(component, new object[0], false).fill(component, document(a, s.Substring(i + 11)));
        }

        internal static XElement document(Assembly a, string path)
        {
            using (var s = a.GetManifestResourceStream(path))
            {
                if (s == null) throw new InvalidOperationException("No XAML resource " + path);
                return XDocument.Load(s).Root;
            }
        }

        internal static object make(Type t)
        {
            try { return Activator.CreateInstance(t); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        object create(XElement e)
        {
            Type t = type(e.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(t))
            {
                var tpl = (FrameworkTemplate)make(t);
                XElement body = e.Elements().First();
                object[] chain = building.Concat(outer).ToArray();
                tpl.make = () => (FrameworkElement)new Xaml(root, chain, true).create(body);
                return tpl;
            }
            object o = make(t);
            fill(o, e);
            return o;
        }

        static Type type(XName n)
        {
            string ns = n.NamespaceName;
            var spaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : presentation;
            foreach (string s in spaces)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(s + "." + n.LocalName);
                    if (t != null) return t;
                }
            throw new InvalidOperationException("Unknown XAML element " + n);
        }

        void fill(object o, XElement e)
        {
            building.Push(o);
            foreach (XAttribute a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.LocalName.Contains('.')) continue; // attached properties are not kept
                if (a.Name == x + "Name") name(o, a.Value);
                else if (a.Name.Namespace != x) set(o, a.Name.LocalName, a.Value);
            }
            foreach (XElement c in e.Elements())
            {
                string n = c.Name.LocalName;
                if (!n.Contains('.'))
                {
                    content(o, create(c));
                    continue;
                }
                PropertyInfo p = o.GetType().GetProperty(n.Substring(n.IndexOf('.') + 1));
                object current = p.GetValue(o);
                foreach (XElement k in c.Elements())
                {
                    object v = create(k);
                    if (current is ResourceDictionary r) r[(string)k.Attribute(x + "Key") ?? (string)k.Attribute(x + "Name")] = v;
                    else if (typeof(IList).IsAssignableFrom(p.PropertyType)) ((IList)current).Add(v);
                    else p.SetValue(o, v);
                }
            }
            building.Pop();
        }

        void name(object o, string n)
        {
            if (o is FrameworkElement f) f.Name = n;
            if (!template && root is FrameworkElement r) r.names[n] = o;
        }

        void content(object o, object child)
        {
            foreach (string n in contentProperties)
            {
                PropertyInfo p = o.GetType().GetProperty(n);
                if (p == null) continue;
                if (typeof(IList).IsAssignableFrom(p.PropertyType)) ((IList)p.GetValue(o)).Add(child);
                else p.SetValue(o, child);
                return;
            }
            throw new InvalidOperationException(o.GetType().Name + " takes no content");
        }

        void set(object o, string n, string v)
        {
            EventInfo ev = o.GetType().GetEvent(n);
            if (ev != null)
            {
                MethodInfo m = root.GetType().GetMethod(v, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) throw new InvalidOperationException(root.GetType().Name + " has no handler " + v);
                ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root, m));
                return;
            }
            PropertyInfo p = o.GetType().GetProperty(n);
            if (p == null) throw new InvalidOperationException(o.GetType().Name + " has no property " + n);
            // Only the path, Mode and Source parts of a {Binding} are read. Converter, ElementName
            // and any other part fall through the checks in bind and are dropped, although
            // Silverlight applies them.
            if (v.StartsWith("{Binding")) bind((FrameworkElement)o, p, v.Substring(8, v.Length - 9));
            else p.SetValue(o, value(v, p.PropertyType));
        }

        object value(string v, Type t)
        {
            if (!v.StartsWith("{StaticResource")) return convert(v, t);
            string key = v.Substring(15).TrimEnd('}').Trim();
            foreach (object o in building.Concat(outer).Append(root))
                if (o is FrameworkElement f && f.hasResource(key)) return f.Resources[key];
            return Application.Current.Resources[key];
        }

        /// <summary>{Binding path, Mode=TwoWay, Source={StaticResource k}}</summary>
        void bind(FrameworkElement target, PropertyInfo p, string body)
        {
            var b = new Binding { target = target, property = p, path = "" };
            foreach (string part in body.Split(','))
            {
                string s = part.Trim();
                int eq = s.IndexOf('=');
                if (eq < 0) b.path = s;
                else if (s.StartsWith("Path")) b.path = s.Substring(eq + 1).Trim();
                else if (s.StartsWith("Mode")) b.twoWay = s.EndsWith("TwoWay");
                else if (s.StartsWith("Source")) b.source = value(s.Substring(eq + 1).Trim(), typeof(object));
            }
            target.bindings.Add(b);
            b.apply();
        }

        /// <summary>A value as the property's type takes it: from XAML text, or from a bound source.</summary>
        internal static object convert(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            t = Nullable.GetUnderlyingType(t) ?? t;
            var inv = CultureInfo.InvariantCulture;
            if (!(v is string s)) return Convert.ChangeType(v, t, inv);
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, inv);
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            // A brush is made only from the name of a property of Colors. A text such as #FF0000,
            // which Silverlight XAML also accepts, finds no such property and fails.
            if (t == typeof(Brush)) return new SolidColorBrush((Color)typeof(Colors).GetProperty(s).GetValue(null));
            if (t == typeof(Thickness))
            {
                double[] n = s.Split(',').Select(d => double.Parse(d, inv)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            return Convert.ChangeType(s, t, inv);
        }
    }
}
