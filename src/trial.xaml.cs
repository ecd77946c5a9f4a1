/*
 * Page offering ways to buy the full version. On load it reveals the PayPal controls when
 * App.PPenabled is set and shows App.SalePrice when it is not empty. The marketplace buttons call
 * lic.buyMarketplace, and the PayPal button opens an embedded browser with an address bar. When a
 * PayPal page finishes loading with an order-info marker, the device ID and a verification string
 * are sent to a web service, and a true result stores the device ID as the cil setting and shows a
 * thank-you panel. A mail subscription form uses the same service, and both App values are kept in
 * page state across navigation.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using SMSmachine.ads;
using SMSmachine.locals;

namespace SMSmachine
{
    public partial class trial : PhoneApplicationPage
    {
        // Constructor
        public trial()
        {
            InitializeComponent();
            Loaded += trial_Loaded;
        }

        void trial_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.PPenabled)
            {
                imgPP.Visibility = Visibility.Visible;
                lbPP.Visibility = Visibility.Visible;
                btnPaypal.Visibility = Visibility.Visible;
            }
            if (App.SalePrice != "")
            {
                newPrice.Text = "$" + App.SalePrice;
                newpriceline.Visibility = Visibility.Visible;
                if (App.PPenabled)
                {
                    newpriceline2.Visibility = Visibility.Visible;
                    // The PayPal price swaps .99 for .90, so 2.99 becomes 2.90; a price without
                    // .99 is shown unchanged.
                    newPrice2.Text = "$" + App.SalePrice.Replace(".99", ".90");
                }
            }
        }

        private void btnMkt_Click(object sender, RoutedEventArgs e)
        {
            lic.buyMarketplace();
        }

        private void btnPaypal_Click(object sender, RoutedEventArgs e)
        {
            // Puts the checkout address into the address bar before navigating, then shows the
            // browser panel, the progress bar and the status label, which browser_Navigated later
            // hides.
            url.Text = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=HOSTED_BUTTON_ID_PLACEHOLDER";
            browser.Navigate(new Uri(url.Text));
            pnPaypal.Visibility = Visibility.Visible;

            bar.Visibility = Visibility.Visible;
            lbstatus.Visibility = Visibility.Visible;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Text that does not start with http gets an http prefix; new Uri still throws
                // UriFormatException if the result is not a valid absolute address.
                if (!url.Text.StartsWith("http"))
                {
                    url.Text = "http://" + url.Text;
                }
                browser.Navigate(new Uri(url.Text));
            }
        }

        private void url_GotFocus(object sender, RoutedEventArgs e)
        {
            url.SelectAll();
            // Hides the lock icon and drops the left padding it needed while the user edits the
            // address.
            ssl.Visibility = Visibility.Collapsed;
            url.Padding = new Thickness(2, 2, 2, 2);
        }

        private void browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            url.Text = e.Uri.AbsoluteUri.ToString();
            // This is a substring test on the whole address, so any occurrence of https shows the
            // lock and sets the 24-pixel left padding.
            if (e.Uri.ToString().Contains("https"))
            {
                ssl.Visibility = Visibility.Visible;
                url.Padding = new Thickness(24, 2, 2, 2);
            }
            else
            {
                ssl.Visibility = Visibility.Collapsed;
                url.Padding = new Thickness(2, 2, 2, 2);
            }

            // The progress bar stays visible on addresses that mention paypal and is hidden
            // everywhere else.
            if (url.Text.Contains("paypal"))
            {
                bar.Visibility = Visibility.Visible;
            }
            else
            {
                bar.Visibility = Visibility.Collapsed;
            }
            lbstatus.Visibility = Visibility.Collapsed;
        }

        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only pages that IsPaypalPage accepts are inspected for the order marker.
            if (!IsPaypalPage(e.Uri))
            {
                return;
            }
            string x = browser.SaveToString();
            // SaveToString returns the loaded page's markup, and the marker must occur after
            // position 0.
            if (x.IndexOf("class=orderInfo") > 0)
            {
                string devid = App.GetDeviceUniqueID();
                // The verification string joins fixed text, the number 4 and the device ID and
                // passes the result through App.Encrypt; the same 4 is sent as the second service
                // argument.
                string verify = App.Encrypt("SALT_PREFIX_PLACEHOLDER" + 4.ToString() + devid + "SALT_SUFFIX_PLACEHOLDER");
                adServiceSoapClient adService = new adServiceSoapClient();
                adService.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                adService.cilgerAsync(devid, 4, verify);
                adService.cilgerCompleted += (a, b) =>
                {
                    // On a true result the device ID is saved under cil, and literal \n sequences
                    // in AppResources.order are turned into line breaks for display.
                    if (b.Result)
                    {
                        App.settings.setSetting("cil", devid);
                        pnSuccess.Visibility = Visibility.Visible;
                        txtresult.Text = AppResources.thanks + "\n\n" +
                            AppResources.order.Replace("\\n", "\n");
                    }
                };
                adService.CloseAsync();
            }
        }

        private static bool IsPaypalPage(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || uri.Scheme != "https")
            {
                return false;
            }
            string host = uri.Host.ToLowerInvariant();
            return host == "paypal.com" || host.EndsWith(".paypal.com");
        }

        private void btnfullver_Click(object sender, RoutedEventArgs e)
        {
            lic.buyMarketplace();
        }

        private void btnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            // The only check is for an @ sign; the button is disabled to block repeat submissions
            // and is enabled again only if the call reports an error.
            if (mail.Text.Contains("@"))
            {
                btnsubscribe.IsEnabled = false;
                adServiceSoapClient adService = new adServiceSoapClient();
                adService.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 20);
                adService.subscribeAsync(App.GetDeviceUniqueID(), 5, mail.Text);
                adService.subscribeCompleted += (a, b) =>
                    {
                        try
                        {
                            // Rethrowing b.Error sends a failed call to the catch block, which
                            // restores the button.
                            if (b.Error != null) throw b.Error;
                            MessageBox.Show("", AppResources.thanks, MessageBoxButton.OK);
                        }
                        catch (Exception ef)
                        {
                            btnsubscribe.IsEnabled = true;
                        }
                    };
                adService.CloseAsync();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Saves both App values into the page state so that OnNavigatedTo can restore them
            // when the page comes back.
            State["PPenabled"] = App.PPenabled;
            State["SalePrice"] = App.SalePrice;
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // SalePrice is read only when PPenabled was saved, because both values are always
            // stored together.
            if (State.ContainsKey("PPenabled"))
            {
                App.PPenabled = (bool)State["PPenabled"];
                App.SalePrice = (string)State["SalePrice"];
            }
            base.OnNavigatedTo(e);
        }
    }
}
