// Stand-in for the Windows Phone 7 runtime: the Microsoft.Phone controls and services, the
// location API and System.Net's HttpUtility, headless. What the phone would open is handed to the
// host (Host.show); the contact chooser asks the host (Host.ask).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }
    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;
        internal void backKey(CancelEventArgs e) { BackKeyPress?.Invoke(this, e); }
    }

    /// <summary>Creates the page whose XAML has the URI's path and keeps a back stack of pages.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly List<Page> back = new List<Page>();
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public bool CanGoBack { get { return back.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Host.post(() =>
            {
                Page p;
                try
                {
                    var a = Application.Current.GetType().Assembly;
                    p = (Page)Xaml.make(a.GetType(Xaml.document(a, source.OriginalString.TrimStart('/').Split('?')[0]).Attribute(Xaml.x + "Class").Value));
                }
                catch (Exception e)
                {
                    var args = new NavigationFailedEventArgs { Exception = e };
                    NavigationFailed?.Invoke(this, args);
                    if (!args.Handled) throw;
                    return;
                }
                show(p, source, true);
            });
            return true;
        }

        public void GoBack()
        {
            Host.post(() =>
            {
                Page p = back[back.Count - 1];
                back.RemoveAt(back.Count - 1);
                show(p, null, false);
            });
        }

        void show(Page p, Uri uri, bool forward)
        {
            var e = new NavigationEventArgs(p, uri);
            if (Content is Page old)
            {
                old.navigatedFrom(e);
                if (forward) back.Add(old);
            }
            UIElement.focused = null;
            p.NavigationService = new NavigationService(this);
            Content = p;
            p.navigatedTo(e);
            Navigated?.Invoke(this, e);
            p.raiseLoaded();
        }

        /// <summary>The back key: the page may cancel it; else back, or the app closes.</summary>
        public void backKey()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.backKey(e);
            if (e.Cancel) return;
            if (CanGoBack) GoBack();
            else Host.end();
        }
    }

    public class PanoramaItem : ContentControl { public object Header { get; set; } }

    /// <summary>Shows one item at a time; swipe moves to the next.</summary>
    public class Panorama : ItemsControl
    {
        int selected = -1;
        public object Title { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public int SelectedIndex { get { return selected; } }
        public object SelectedItem { get { return selected >= 0 && selected < Items.Count ? Items[selected] : null; } }
        public object DefaultItem { get { return SelectedItem; } set { select(Items.IndexOf(value)); } }
        public void swipe() { select((selected + 1) % Items.Count); }

        void select(int i)
        {
            if (i == selected) return;
            object old = SelectedItem;
            selected = i;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new[] { old }, new[] { SelectedItem }));
        }

        protected override void itemsChanged() { selected = Math.Min(Math.Max(selected, 0), Items.Count - 1); }
        public override IEnumerable<FrameworkElement> kids() { return containers.Skip(selected).Take(1); }
        internal override IEnumerable<FrameworkElement> all() { return containers; }
    }

    public class WrapPanel : Panel { public Orientation Orientation { get; set; } }

    /// <summary>Renders nothing: Navigate raises Navigated then LoadCompleted, and the document is empty.</summary>
    public class WebBrowser : Control
    {
        public Uri Source { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated, LoadCompleted;
        public void Navigate(Uri uri)
        {
            Host.post(() =>
            {
                Source = uri;
                Navigated?.Invoke(this, new NavigationEventArgs(null, uri));
                LoadCompleted?.Invoke(this, new NavigationEventArgs(null, uri));
            });
        }
        public string SaveToString() { return "<html><head></head><body></body></html>"; }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        public void click() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem { public Uri IconUri { get; set; } }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>The phone raises Launching when the app starts and Closing when it ends.</summary>
        public void raise(string lifetimeEvent)
        {
            // Any name but Launching raises Closing. Activated and Deactivated are never raised in
            // this stub, while the phone raises Deactivated when the app is left (as for a
            // chooser) and Activated on return.
            if (lifetimeEvent == "Launching") Launching?.Invoke(this, new LaunchingEventArgs());
            else Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }
    public enum TaskResult { None, OK, Cancel }
    public class TaskEventArgs : EventArgs { public TaskResult TaskResult { get; set; } }
    public class PhoneNumberResult : TaskEventArgs { public string PhoneNumber { get; set; } }

    public class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() { Host.show("SMS composer: to " + To + "\n" + Body); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() { Host.show("email composer: to " + To + ", subject " + Subject); }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }
        public void Show() { Host.show("web browser: " + URL); }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { Host.show("marketplace: buy " + (ContentIdentifier ?? "this app")); }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { Host.show("marketplace: search " + SearchTerms); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Host.show("marketplace: review this app"); }
    }

    /// <summary>The app is left (OnNavigatedFrom), the host gives a number, Completed, then OnNavigatedTo.</summary>
    public class PhoneNumberChooserTask
    {
        public event EventHandler<PhoneNumberResult> Completed;
        public void Show()
        {
            Host.post(() =>
            {
                Page page = (Application.Current.RootVisual as ContentControl)?.Content as Page;
                var e = new NavigationEventArgs(page, null);
                page?.navigatedFrom(e);
                Host.show("contact chooser: the next line is the phone number (empty: cancel)");
                string n = Host.ask();
                Completed?.Invoke(this, string.IsNullOrEmpty(n) ? new PhoneNumberResult { TaskResult = TaskResult.Cancel }
                    : new PhoneNumberResult { TaskResult = TaskResult.OK, PhoneNumber = n });
                page?.navigatedTo(e);
            });
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store answers trial (unpaid); only a test may set trial otherwise.</summary>
    public class LicenseInformation
    {
        public static bool trial = true;
        public bool IsTrial() { return trial; }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>DeviceUniqueId: this machine's id, the same on every run.</summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            // Any name but DeviceUniqueId gives false here, while the phone also answers names
            // such as DeviceManufacturer and DeviceName.
            propertyValue = propertyName == "DeviceUniqueId" ? SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)) : null;
            return propertyValue != null;
        }
    }
}

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class GeoPosition<T>
    {
        /// <summary>
        /// The timestamp is dropped here, while the real GeoPosition keeps it in its Timestamp
        /// property.
        /// </summary>
        public GeoPosition(DateTimeOffset timestamp, T position) { Location = position; }
        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    /// <summary>
    /// The device's position is the host's setting PHONE_LOCATION ("latitude,longitude"): status
    /// Ready, then the position again and again (at most ten times) until Stop; without it, NoData.
    /// </summary>
    public class GeoCoordinateWatcher
    {
        bool started;
        int reports;
        /// <summary>
        /// The accuracy is ignored. MovementThreshold has no effect here, so the same position is
        /// reported again, while the real watcher raises PositionChanged only after moving at least
        /// that many metres.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }
        public double MovementThreshold { get; set; }
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            started = true;
            reports = 0;
            string at = Environment.GetEnvironmentVariable("PHONE_LOCATION");
            Host.post(() =>
            {
                if (!started) return;
                // Status goes straight to Ready or NoData here, while the real watcher first
                // raises Initializing, and raises Disabled when location is turned off.
                StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(string.IsNullOrEmpty(at) ? GeoPositionStatus.NoData : GeoPositionStatus.Ready));
                if (string.IsNullOrEmpty(at)) return;
                double[] d = at.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                report(new GeoCoordinate(d[0], d[1]));
            });
        }

        void report(GeoCoordinate c)
        {
            if (!started || reports++ >= 10) return;
            PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, c)));
            Host.post(() => report(c));
        }

        public void Stop() { started = false; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string s) { return WebUtility.UrlEncode(s); }
    }
}
