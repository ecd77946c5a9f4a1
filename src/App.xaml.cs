/*
 * Holds the app-wide static state (stored settings, the command list, banks, an icon cache and the
 * ad and pricing values) and runs the startup steps. The settings object is built when the class
 * first loads, so the constructor can already read "useLoc" from it. At launch, an unlicensed copy
 * with network access asks the ad service for an ad image and pricing flags. If no "cil" value is
 * stored yet, it also asks the service whether this device is licensed and saves the answer.
 * Unhandled exceptions are swallowed, except one whose message is "quit", which is left to end the
 * app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SMSmachine.locals;
using System.Device.Location;
using SMSmachine.ads;
using System.Windows.Media.Imaging;
using Microsoft.Devices;

namespace SMSmachine
{
    public partial class App : Application
    {
        /// <summary>
        /// Constructing this loads the XML settings file from isolated storage, so values are
        /// readable as soon as the class is used.
        /// </summary>
        public static settings settings = new settings();
        public static MainPage._SMSCMDS CMDS = new MainPage._SMSCMDS();
        public static _Banks Banks = new _Banks();
        public static bool reloadMain = false;
        /// <summary>
        /// Stays null until getIcons runs, and registerNewIcon needs the list to exist.
        /// </summary>
        public static List<_groupimages> groupimages;

        /// <summary>
        /// Pairs an icon number with its bitmap, loaded from a relative path built from that
        /// number; for example, id 7 gives "/icons/a/7.png".
        /// </summary>
        public class _groupimages
        {
            public int ID;
            public BitmapImage bitmap;

            public _groupimages(int id)
            {
                ID = id;
                bitmap = new BitmapImage(new Uri("/icons/a/" + id.ToString() + ".png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Replaces the cache with a new list and registers each command's icon. Commands that
        /// share an icon number get only one entry, because registerNewIcon skips numbers already
        /// present.
        /// </summary>
        public static void getIcons(int year)
        {
            groupimages = new List<_groupimages>();
            CMDS.ToList().ForEach(x => registerNewIcon(x.icon));
        }

        /// <summary>
        /// AD and adUri are filled only by the launch callback, so they stay null when the app is
        /// licensed, offline, or the fetch fails.
        /// </summary>
        public static WriteableBitmap AD;
        public static string adUri;

        /// <summary>
        /// a new icon might be needed. but check if it's in the list first.
        /// </summary>
        public static void registerNewIcon(int ID)
        {
            //find a match
            if (groupimages.SingleOrDefault(a => a.ID == ID) == null)
                groupimages.Add(new _groupimages(ID));
        }

        // Easy access to the root frame of the Phone Application
        public PhoneApplicationFrame RootFrame { get; private set; }

        // Constructor
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // standard Silverlight initialization
            InitializeComponent();

            // phone-specific initialization
            InitializePhoneApplication();

            // Runs after InitializeComponent, and the static CMDS list already exists at this
            // point.
            getIcons(0);
            // USELOC is true only when the stored value is exactly "1"; a missing setting defaults
            // to "0", which gives false.
            USELOC = settings.getSetting("useLoc", "0") == "1";
        }

        public static bool USELOC = false;
        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            //check if app is permitted to continue (license)
            if (lic.hasLicense())
            {
                // A licensed copy skips both the ad fetch and the license query.
                return;
            }
            // Without a network, nothing is requested, and AD, PPenabled and SalePrice keep their
            // defaults.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()) return;
            adServiceSoapClient ads = new adServiceSoapClient();
            try
            {
                // Each service call is given 20 seconds before it times out.
                ads.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                ads.adategAsync(15, 400, lic.getVersion());
                // Turns the returned bytes into a 400x400 bitmap and copies the link, the PP flag
                // and the sale price into the statics. Any exception is ignored here, for example
                // reading Result after a failed call, and the earlier values are left as they
                // were.
                ads.adategCompleted += (a, b) =>
                {
                    try
                    {
                        if (b.Result != null)
                        {
                            byte[] t = b.Result;
                            MemoryStream ms = new MemoryStream();
                            ms.Write(t, 0, t.Length);
                            // The stream is rewound after writing so that SetSource reads the
                            // image from its first byte.
                            ms.Position = 0;
                            AD = new WriteableBitmap(400, 400);
                            AD.SetSource(ms);
                            adUri = b.uri;
                            PPenabled = b.PP;
                            SalePrice = b.sale;
                        }
                    }
                    catch
                    {
                    }
                };
            }
            catch
            {
            }

            // The query runs only while no "cil" value exists. Once any value is stored, even an
            // empty one, later launches skip it.
            if (settings.getSetting("cil") == null)
            {
                try
                {
                    ads.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                    ads.cilsahAsync(App.GetDeviceUniqueID(), 4);
                    ads.cilsahCompleted += (a, b) =>
                    {
                        try
                        {
                            // A positive answer stores this device's own ID, which is exactly what
                            // lic.hasLicense compares against. A negative answer stores an empty
                            // string so the question is not repeated.
                            if (b.Result)
                            {
                                settings.setSetting("cil", App.GetDeviceUniqueID());
                            }
                            else
                            {
                                settings.setSetting("cil", "");
                            }
                        }
                        catch { }
                    };
                }
                catch
                {
                }
            }
            ads.CloseAsync();
        }

        /// <summary>
        /// These keep their defaults, false and an empty string, until the ad service answers.
        /// </summary>
        public static bool PPenabled = false;
        public static string SalePrice = "";

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {

        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {

        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Only an exception whose message is "quit" stays unhandled and is allowed to
            // terminate the app; the location page throws it from its back key.
            if (e.ExceptionObject.Message != "quit")
            {
                e.Handled = true;
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against building a second root frame if this method is called again.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned on the first navigation, which keeps the splash screen
            // visible until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion


        /// <summary>
        /// Reads the DeviceUniqueId bytes and encodes them as Base64, so the same device always
        /// gives the same string; that string is the value stored under "cil".
        /// </summary>
        public static string GetDeviceUniqueID()
        {
            byte[] uniqueDeviceID = null;
            object uniqueId;

            if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out uniqueId))
                uniqueDeviceID = (byte[])uniqueId;

            return Convert.ToBase64String(uniqueDeviceID);
        }

        /// <summary>
        /// Returns the SHA-1 hash of the UTF-8 text as lowercase hex. The 20 bytes become 40
        /// characters because each byte is padded to two digits, for example 0x0a becomes "0a", so
        /// the final pad leaves the string unchanged.
        /// </summary>
        public static string Encrypt(string strToEncrypt)
        {
            System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
            byte[] bytes = ue.GetBytes(strToEncrypt);
            System.Security.Cryptography.SHA1 sha = new System.Security.Cryptography.SHA1Managed();
            byte[] hashBytes = sha.ComputeHash(bytes);
            string hashString = "";
            for (int x = 0; x < hashBytes.Length; x++)
                hashString = hashString + Convert.ToString(hashBytes[x], 16).PadLeft(2, '0');
            return hashString.PadLeft(40, '0');
        }
    }
}
