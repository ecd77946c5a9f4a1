/*
 * The constructor fills the pickers with date and time samples taken from the current moment, plus
 * map types and zoom levels. It then selects the stored values from App.settings, with defaults,
 * and loads the check boxes and the signature. The save button writes every choice back as
 * strings, updates App.USELOC and returns to the previous page. Without a license, the signature
 * is locked to fixed text, and saving leaves the stored signature unchanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


namespace SMSmachine
{    
    public partial class settings_ : PhoneApplicationPage
    {
        public settings_()
        {
            InitializeComponent();

            DateTime dt = DateTime.Now;
            
            // Each sample shows the current date in that format. The number beside it is the code
            // that gets stored.
            cboDate.addItem(dt.ToString("ddd, MMM dd yyyy"), 0);
            cboDate.addItem(dt.ToString("dddd, MMMM dd yyyy"), 1);
            cboDate.addItem(dt.ToString("MMM-dd-yyyy"), 2);
            cboDate.addItem(dt.ToString("dd-MMM-yyyy"), 3);
            cboDate.addItem(dt.ToString("dd MMM"), 4);
            cboDate.addItem(dt.ToString("MMM dd"), 5);
            cboDate.addItem(dt.ToString("dddd dd"), 6);
            cboDate.selectedIndex = 3;
            // The stored code, "3" by default, is converted to a double to match the numeric
            // values given to addItem.
            cboDate.selectedValue = Convert.ToDouble(App.settings.getSetting("dateFormat", "3"));

            cboTime.addItem(dt.ToString("h:mm tt"), 0);
            cboTime.addItem(dt.ToString("h:mm:ss tt"), 1);
            cboTime.addItem(dt.ToString("hh:mm"), 2);
            cboTime.addItem(dt.ToString("hh:mm:ss"), 3);
            cboTime.selectedIndex = 2;
            cboTime.selectedValue = Convert.ToDouble(App.settings.getSetting("timeFormat", "2"));

            cboMap.addItem("Road map", 0);
            cboMap.addItem("Satellite", 1);
            cboMap.selectedValue = Convert.ToDouble(App.settings.getSetting("map", "0"));

            // These values are zoom levels, not list positions. "Area view" stores 16, which is
            // also the default read below.
            cboZoom.addItem("Max", 20);
            cboZoom.addItem("Block view", 18);
            cboZoom.addItem("Area view", 16);
            cboZoom.addItem("City view", 10);
            cboZoom.addItem("State view", 6);
            cboZoom.addItem("Country view", 4);
            cboZoom.addItem("World view", 2);
            cboZoom.selectedValue = Convert.ToDouble(App.settings.getSetting("mapzoom", "16"));

            // The setting is stored as "1" or "0"; any other value reads as unchecked.
            this.geo.IsChecked = App.settings.getSetting("geo", "0") == "1";
            // The location box reflects App.USELOC, not the stored useLoc string.
            this.useLoc.IsChecked = App.USELOC;

            txtSign.Text = App.settings.getSetting("signature", "");
            // Without a license, the signature box becomes read-only and shows fixed text in place
            // of the stored signature.
            if (!lic.canUse())
            {
                this.txtSign.IsReadOnly = true;
                this.txtSign.Text = "Sent from WP7 using SMSmachine";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App.settings.setSetting("timeFormat", cboTime.selectedValue.ToString());
            App.settings.setSetting("dateFormat", cboDate.selectedValue.ToString());
            App.settings.setSetting("map", cboMap.selectedValue.ToString());
            App.settings.setSetting("mapzoom", cboZoom.selectedValue.ToString());
            // IsChecked is nullable, so .Value relies on each box having a definite state.
            App.settings.setSetting("geo", geo.IsChecked.Value ? "1" : "0");
            App.settings.setSetting("useLoc", useLoc.IsChecked.Value ? "1" : "0");
            // Skipped without a license, so the fixed text is never written over the stored
            // signature.
            if( lic.canUse() ) 
                App.settings.setSetting("signature", txtSign.Text);
            // Keeps the in-memory flag in step with the value just stored.
            App.USELOC = useLoc.IsChecked.Value;
            this.NavigationService.GoBack();
        }

        private void lbtry_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
        }

        private void useLoc_Checked(object sender, RoutedEventArgs e)
        {
            // The location panel is shown at full opacity while location use is on.
            pnLoc.Opacity = 1;
        }

        private void useLoc_Unchecked(object sender, RoutedEventArgs e)
        {
            // The location panel is dimmed, not hidden, while location use is off.
            pnLoc.Opacity = 0.5;
        }

        private void txtSign_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                        
        }


       
    }
}
