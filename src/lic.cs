/*
 * Decides whether the app may be used. A full Marketplace license counts, and so does a trial
 * whose stored "cil" value equals this device's ID, as saved by App at launch. Any other trial may
 * run for five days counted from its first use, which is stored as a tick offset from a fixed base
 * day.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using System.Reflection;
using Microsoft.Phone.Info;
using SMSmachine.ads;

namespace SMSmachine
{
    public static class lic
    {
        // license variables
        static LicenseInformation license = new LicenseInformation();
        public const int appID = 4;
        public const string paypalUrl = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID";

        public static bool hasLicense()
        {
            if (!license.IsTrial())
            {
                return true;
            }
            else
            {
                string cil = App.settings.getSetting("cil");
                if (cil == App.GetDeviceUniqueID())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool canUse()
        {
            if (hasLicense()) return true;

            // "sew" holds the first-use day as ticks after the base day used by getDay. A missing
            // value becomes MinValue, which marks first use.
            DateTime ins = App.settings.getSetting("sew", null) == null ? DateTime.MinValue : getDay(App.settings.getSetting("sew"));

            if (ins == DateTime.MinValue)
            {
                // The first call records today's day and allows use.
                App.settings.setSetting("sew", (DateTime.Today - new DateTime(2010, 1, 1)).Ticks.ToString());
                return true;
            }

            // Use is refused only once more than 5 whole days have passed; for example, 6 days
            // after first use gives 6 > 5, so the result is false, while exactly 5 days is still
            // allowed.
            if ((DateTime.Today - ins).TotalDays > 5)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        static DateTime getDay(string ticks)
        {
            DateTime zero = new DateTime(2010, 1, 1);
            zero += TimeSpan.FromTicks(Convert.ToInt64(ticks));
            return zero;
        }

        public static void buyMarketplace()
        {
            MarketplaceDetailTask mt = new MarketplaceDetailTask();
            mt.ContentIdentifier = null;
            mt.ContentType = MarketplaceContentType.Applications;
            mt.Show();
        }

        public static string getVersion()
        {
            string fn = Assembly.GetExecutingAssembly().FullName;
            fn = fn.Substring(fn.IndexOf("Version") + 8);
            fn = fn.Substring(0, fn.IndexOf(","));
            return fn;
        }
    }
}
