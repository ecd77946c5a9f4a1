/*
 * Counts uses in a stored setting and allows use while the paid version is active or fewer than
 * five uses are recorded.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;


using System.IO.IsolatedStorage;

namespace SMSmachine
{
    public static class lic
    {
        public static bool canUse()
        {
            int i = 1;
            try
            {
                // A value that fails to parse leaves i at 1, so use stays allowed.
                i = Convert.ToInt32(App.settings.getSetting("XYZ", "0"));
            }
            catch (Exception) { }
            return App.paidVersion || i < 5;
        }

        public static void registerUsage()
        {
            if (!App.paidVersion)
            {
                int i = 0;
                string s = App.settings.getSetting("XYZ", "0");

                try
                {
                    i = Convert.ToInt32(s);
                }
                catch (Exception) { }
                
                // Stores i plus one; an unparsable value restarts the count at 1.
                App.settings.setSetting("XYZ", (i + 1).ToString());
            }
        }
    }
}
