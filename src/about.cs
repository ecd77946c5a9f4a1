/*
 * The constructor shows the edition label, shows a get-full link when there is no license, and
 * fills in the version text. Each tap handler then starts a phone task: composing an email,
 * opening a web page, searching the store, opening a store review or sharing a link. The get-full
 * handler instead navigates to the trial page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Reflection;
using Microsoft.Phone.Tasks;


namespace SMSmachine
{
    public partial class about : PhoneApplicationPage
    {
        public about()
        {
            InitializeComponent();
            
            // Without a license, the page reveals the get-full link and labels the edition as a
            // trial.
            if (!lic.hasLicense())
            {
                getfull.Visibility = Visibility.Visible;
                lbedition.Text = "full (trial)";
            }
            else
            {
                lbedition.Text = "full";
            }

            version.Text = "version " + lic.getVersion();
        
        }

        private void contact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EmailComposeTask es = new EmailComposeTask();
            // The subject reuses version.Text, which the constructor has already set to "version "
            // plus the version string.
            es.Subject = "About SMS Machine " + version.Text;
            es.To = "mail@smsapp.example";
            es.Show();
        }

        private void log_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebBrowserTask w = new WebBrowserTask();
            w.URL = "http://smsapp.example/smsmachine/versions.aspx";
            w.Show();
        }

        private void lnkMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MarketplaceSearchTask s = new MarketplaceSearchTask();
            s.SearchTerms = "Sample Software Studio";
            s.ContentType = MarketplaceContentType.Applications;
            s.Show();
           
        }

        private void lnkRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MarketplaceReviewTask r = new MarketplaceReviewTask();
            // The review task needs no settings; it opens the review page for this app.
            r.Show();
        }

        private void share_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebBrowserTask w = new WebBrowserTask();
            // The app's address is already URL-encoded as the u parameter of the share page.
            w.URL = "http://www.facebook.com/sharer.php?u=http%3A%2F%2Fsmsapp.example%2Fsmsmachine";
            w.Show();
        }

        private void getfull_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is the same trial page that the settings page links to.
            NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
        }


    }
}
