/*
 * A page whose button saves "warned" when the "nomore" box is ticked, tells the main page to
 * reload and goes back. Its back key throws "quit", which App's handler lets through to close the
 * app.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace SMSmachine
{
    public partial class location : PhoneApplicationPage
    {
        // Constructor
        public location()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (nomore.IsChecked.Value) App.settings.setSetting("warned", "1");
            // Tells the main page to reload when it shows again.
            App.reloadMain = true;
            NavigationService.GoBack();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Throwing here leaves the app instead of returning, because App treats an exception
            // named "quit" as unhandled.
            throw new Exception("quit");
        }
    }
}
