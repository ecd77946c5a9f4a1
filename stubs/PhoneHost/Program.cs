// The host, the phone's part: starts the app on the phone stand-in as the phone does (new App(),
// Launching, then the manifest's start page), then plays the user. Commands, one a line:
//   tap <name | shown text | #number>   type <name | #number> "<text>"   swipe   back
// After each it prints the screen as text, tappable elements numbered, with what the phone opened.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        static SMSmachine.App app;
        static readonly StringBuilder said = new StringBuilder();
        static readonly List<KeyValuePair<object, string>> shown = new List<KeyValuePair<object, string>>();
        static readonly List<object> numbered = new List<object>();

        public static string start()
        {
            SynchronizationContext.SetSynchronizationContext(new Host.Context());
            Host.show = s => said.AppendLine(s);
            app = new SMSmachine.App();
            foreach (var s in app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                Host.guard(() => s.raise("Launching"));
            XElement task = XDocument.Load(typeof(SMSmachine.App).Assembly.GetManifestResourceStream("WMAppManifest.xml")).Descendants("DefaultTask").First();
            app.RootFrame.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            Host.run();
            return screen();
        }

        public static string run(string line)
        {
            string[] w = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            Host.guard(() =>
            {
                object target = w.Length > 1 ? find(w[1]) : null;
                if (w.Length == 0 || w.Length > 1 && target == null) return;
                else if (w[0] == "tap" && target != null) tap(target);
                else if (w[0] == "type" && target is TextBox t && w.Length > 2) { t.Focus(); t.Text = w[2]; }
                else if (w[0] == "swipe") page().kidsOf<Panorama>().FirstOrDefault()?.swipe();
                else if (w[0] == "back") app.RootFrame.backKey();
                else said.AppendLine("? tap <name | text | #n>, type <name | #n> \"text\", swipe, back");
            });
            Host.run();
            return screen();
        }

        static PhoneApplicationPage page() { return app.RootFrame.Content as PhoneApplicationPage; }

        static IEnumerable<T> kidsOf<T>(this FrameworkElement e)
        {
            foreach (FrameworkElement k in e.kids())
            {
                if (k is T t) yield return t;
                foreach (T d in k.kidsOf<T>()) yield return d;
            }
        }

        static object find(string what)
        {
            if (what.StartsWith("#") && int.TryParse(what.Substring(1), out int n) && n > 0 && n <= numbered.Count) return numbered[n - 1];
            object o = shown.LastOrDefault(p => p.Value == what || (p.Key as FrameworkElement)?.Name == what).Key;
            if (o == null) said.AppendLine("nothing shown as " + what);
            return o;
        }

        /// <summary>A button clicks, a check box toggles, a list item is selected, a text box takes
        /// focus; anything else gets the mouse, bubbling to its parents.</summary>
        static void tap(object o)
        {
            if (o is ApplicationBarMenuItem m)
            {
                if (m.IsEnabled) m.click();
                return;
            }
            if (o is Control c)
            {
                if (!c.IsEnabled) return;
                c.Focus();
            }
            if (o is Button b) b.click();
            else if (o is CheckBox k) k.toggle();
            else
            {
                var e = (FrameworkElement)o;
                e.tap();
                for (; e.Parent != null; e = e.Parent)
                    if (e.Parent is ListBox l)
                    {
                        l.SelectedIndex = l.indexOf(e);
                        l.Focus();
                        break;
                    }
            }
        }

        static string screen()
        {
            var sb = new StringBuilder(said.ToString());
            said.Clear();
            shown.Clear();
            numbered.Clear();
            if (Host.ended) return sb.AppendLine("(the app has closed)").ToString();
            sb.AppendLine("== " + page().GetType().Name);
            print(page(), 0, sb);
            IApplicationBar bar = page().ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                sb.Append("app bar:");
                foreach (ApplicationBarIconButton b in bar.Buttons) sb.Append(" " + item(b, b.Text, "[" + b.Text + "]" + (b.IsEnabled ? "" : " (disabled)")));
                if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                {
                    sb.Append("\nmenu:");
                    foreach (ApplicationBarMenuItem i in bar.MenuItems) sb.Append(" " + item(i, i.Text, i.Text));
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        static string item(object o, string text, string line)
        {
            shown.Add(new KeyValuePair<object, string>(o, text));
            numbered.Add(o);
            return "#" + numbered.Count + " " + line;
        }

        static void print(FrameworkElement e, int depth, StringBuilder sb)
        {
            // Collapsed and fully transparent elements, with all their children, are neither
            // printed nor added to shown or numbered, so no command can tap them. On the phone, an
            // element with Opacity 0 still takes taps.
            if (e.Visibility == Visibility.Collapsed || e.Opacity == 0) return;
            string text = e is TextBlock t ? t.Text : e is ContentControl c && c.Content is string s ? s : null;
            string line = e switch
            {
                TextBlock => text,
                TextBox x => (e.Name ?? "text box") + ": \"" + x.Text + "\"" + (x.IsReadOnly ? " (read-only)" : ""),
                Button b => "[" + (text ?? e.GetType().Name) + "]" + (b.IsEnabled ? "" : " (disabled)"),
                CheckBox k => (k.IsChecked == true ? "[x] " : "[ ] ") + text,
                Panorama p => "panorama " + p.Title + ": item " + (p.SelectedIndex + 1) + " of " + p.Items.Count,
                PanoramaItem p => "« " + p.Header + " »",
                Popup o => o.IsOpen ? "popup:" : null,
                UserControl u when !(u is PhoneApplicationPage) => u.Name + ":",
                WebBrowser w => "browser: " + w.Source,
                _ => e.Parent is ListBox ? "item:" : e.tappable ? "<" + (e.Name ?? e.GetType().Name) + (e.Tag is string g ? " " + g : "") + ">" : null
            };
            if (!string.IsNullOrEmpty(line))
            {
                bool tappable = e is Button || e is CheckBox || e is TextBox || e.Parent is ListBox || e.tappable;
                if (tappable) line = item(e, text, line);
                else shown.Add(new KeyValuePair<object, string>(e, text));
                sb.Append(' ', 2 * depth).AppendLine(line);
                depth++;
            }
            foreach (FrameworkElement k in e.kids()) print(k, depth, sb);
        }

        static void Main()
        {
            Host.ask = () => Console.ReadLine() ?? "";
            Console.Write(start());
            for (string line; !Host.ended && (line = Console.ReadLine()) != null; )
                if (line.Trim() != "") Console.Write(run(line));
            Host.end();
        }
    }
}
