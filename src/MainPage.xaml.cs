/*
 * Shows a panorama of SMS templates grouped by category, lets the user edit a template whose body
 * holds parenthesised variable names, and fills those variables in to open a message in the system
 * SMS composer. Templates are _SMSCMD objects held in App.CMDS, and _SMSCMDS saves them to an XML
 * file in isolated storage; each template carries a list of _var parameters. load builds one
 * panorama item per category plus a final item that opens the category page. Tapping a template
 * goes through prepareToSend and btnsend_Click to resumeSend, while a template's edit flags lead
 * through x_PropertyChanged to loadDetail and save_Click. The fields current, newflag and noParse
 * are shared by the editing and sending paths, and hideEdit resets them; location variables wait
 * for three GPS readings and may call a link shortener before the message is composed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Threading;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;

namespace SMSmachine
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Signature of _var.PropertyChanged2: unlike the standard event it carries the old and new
        /// values, which v_PropertyChanged2 needs to rewrite the '(name)' markers in the template
        /// text; _var always passes 0 as ID.
        /// </summary>
        public delegate void customPropChanged(string propertyName, string oldvalue, string newvalue, int ID);
        
        /// <summary>
        /// Endpoint of the link-shortening service; the map address built by getMapUrl is posted
        /// here, and the plain reply text becomes the link in the message.
        /// </summary>
        private const string bitlyuri = "http://api.bitly.com/v3/shorten";
        /// <summary>
        /// Form body for the shortener request; {0} receives the map address, which getMapUrl has
        /// already URL-encoded, and format=txt makes the reply a bare link string.
        /// </summary>
        private const string bitlyparams = "login=example-user&apiKey=YOUR_BITLY_API_KEY&longUrl={0}&format=txt";

        /// <summary>
        /// Static map image template: {0},{1} are latitude and longitude, used both for the centre
        /// and for the marker, {2} the zoom, {3} the map type, and {4} the accent colour digits
        /// that name the marker icon file.
        /// </summary>
        private const string mapUrl = "http://maps.google.com/maps/api/staticmap?center={0},{1}&zoom={2}&format=jpg-baseline&size=400x400&maptype={3}&sensor=false&markers=icon:http%3a%2f%2ficons.example%2fsmsmachine%2fi%2fm%2f{4}.png|{0},{1}";
        

        // Represents each instance of a variable parameter for the SMS template
        public class _var : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raised together with PropertyChanged; the page subscribes v_PropertyChanged2 to it
            /// for every loaded parameter and for every parameter that captureCMD creates.
            /// </summary>
            public event customPropChanged PropertyChanged2;

            private string _varname, _varTypeName;
            /// <summary>
            /// Reports the previous name so the template text can swap '(old)' for '(new)'.
            /// </summary>
            public string varname { get { return _varname; } set { string oldvalue = _varname; _varname = value; RaisePropertyChanged(this, "varname",oldvalue, _varname, 0); } }
            
            private int _varType;
            /// <summary>
            /// Type code: 0 numeric, 1 text, 2 picklist, 3 current time, 4 current date, 5
            /// location, matching getParamTypeText; setting it raises no event.
            /// </summary>
            public int varType { get { return _varType; } set { _varType = value; } }
            
            /// <summary>
            /// Display label for varType; it is not written to XML, so loadDetail rebuilds it from
            /// varType each time a template is opened for editing.
            /// </summary>
            public string varTypeName { get { return _varTypeName; } set { _varTypeName = value; RaisePropertyChanged(this, "varTypeName","", value,0); } }
            
            private string _delMark;
            /// <summary>
            /// Only the value "del" raises a change, with the current name as oldvalue and null as
            /// the new value; v_PropertyChanged2 then removes this parameter from the current
            /// template and replaces its markers with a space.
            /// </summary>
            public string delMark { get { return _delMark; } set { _delMark = value; if (value == "del") RaisePropertyChanged(this, "delMark", _varname, null,0); } }

            /// <summary>
            /// Comma-separated choices for a picklist; empty for other types, but always written to
            /// XML as an attribute.
            /// </summary>
            public string options = "";

            /// <summary>
            /// Fires the custom event first and then the standard binding event; either may have no
            /// subscribers.
            /// </summary>
            protected void RaisePropertyChanged(object sender, string propertyName, string oldvalue, string newvalue, int ID)
            {
                if (PropertyChanged2 != null) PropertyChanged2(propertyName, oldvalue, newvalue,ID);
                if (PropertyChanged != null) PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }

            public _var() { }
        }

        // Represents each instance of an SMS command
        public class _SMSCMD : INotifyPropertyChanged
        {
            /// <summary>
            /// ID is assigned by _SMSCMDS.AddCMD and is the key used by getCMD and by the saved
            /// page state; bankID ties the template to the _Bank category it is listed under in
            /// load.
            /// </summary>
            public int ID, bankID;
            /// <summary>
            /// CMD is the message body containing '(variable)' markers; SMS is the recipient text,
            /// which can hold several numbers separated by ';' and a newline when they are picked
            /// from contacts.
            /// </summary>
            public string CMD, SMS;
            public int icon;
            public ObservableCollection<_var> PARAMS;

            public string name { get; set; }

            private string _edit;
            /// <summary>
            /// The page sets this to "Collapsed" or "Visible" on every template to turn edit mode
            /// off or on.
            /// </summary>
            public string edit { get { return _edit; } set { _edit = value; onPropertyChanged(this, "edit", ID); } }


            public BitmapImage thumb { 
                // Builds a new BitmapImage from the icon number on each read, e.g. icon 33 gives
                // /icons/a/33.png; assignments are ignored.
                get { return new BitmapImage(new Uri("/icons/a/" + icon + ".png", UriKind.Relative)); } 
                set { } }


            private int _editFlag,_delFlag;
            /// <summary>
            /// Only the value 1 notifies, and x_PropertyChanged then opens the editor for this
            /// template; assigning 1 again notifies again because the old value is not compared.
            /// </summary>
            public int editFlag { get { return _editFlag; } set { _editFlag = value; if (value == 1) onPropertyChanged(this,"editFlag",ID); } }
            /// <summary>
            /// Setting 1 makes x_PropertyChanged delete this template and rebuild the panorama.
            /// </summary>
            public int delFlag { get { return _delFlag; } set { _delFlag = value; if (value == 1) onPropertyChanged(this, "delFlag",ID); } }

            // DATABINDING

            public event PropertyChangedEventHandler PropertyChanged;
            

            private void onPropertyChanged(object sender,string propertyName,int ID)
            {
                if (PropertyChanged != null) PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Blank template for a new entry; ID stays 0 until AddCMD assigns one.
            /// </summary>
            public _SMSCMD() { PARAMS=new ObservableCollection<_var>();}
            /// <summary>
            /// PARAMS refers to the passed collection itself, so later changes to _params show in
            /// this template; ID is left at 0 for AddCMD to set.
            /// </summary>
            public _SMSCMD(string _name,int _bank,string _cmd,int _icon,string _sms,System.Collections.ObjectModel.ObservableCollection<_var> _params)
            {
                name = _name;
                bankID = _bank;
                CMD = _cmd;
                SMS = _sms;
                icon = _icon;
                PARAMS = _params;
            }

            /// <summary>
            /// Reads one &lt;cmd&gt; element in the shape written by info; every attribute except a
            /// parameter's options must be present, or reading Value on the missing attribute
            /// throws, and the numeric ones must parse as Int32.
            /// </summary>
            public _SMSCMD(XElement xElement)
            {
                ID=Convert.ToInt32(xElement.Attribute("ID").Value);
                name = xElement.Attribute("name").Value;
                bankID = Convert.ToInt32(xElement.Attribute("bankID").Value);
                CMD = xElement.Attribute("CMD").Value;
                SMS = xElement.Attribute("sms").Value;
                icon = Convert.ToInt32(xElement.Attribute("icon").Value);
                PARAMS = new ObservableCollection<_var>();


                // Descendants finds <param> elements at any depth below this <cmd>; the resulting
                // _var objects have no subscribers until the page constructor attaches them.
                foreach (var param in xElement.Descendants("param"))
                {
                    PARAMS.Add(new _var() { varname = param.Attribute("varname").Value,
                                            varType = Convert.ToInt32(param.Attribute("varType").Value),
                                            options = param.Attribute("options") == null ? "" : param.Attribute("options").Value
                    });
                }
            }

            /// <summary>
            /// Serialises the template into the &lt;cmd&gt; shape that the XElement constructor
            /// reads, with one &lt;param&gt; child per parameter; labels and edit flags are not
            /// stored.
            /// </summary>
            public XElement info
            {
                get
                {
                    return new XElement("cmd", new XAttribute("ID", ID),
                                    new XAttribute("name", name),
                                    new XAttribute("bankID", bankID),
                                    new XAttribute("CMD", CMD),
                                    new XAttribute("sms", SMS),
                                    new XAttribute("icon", icon),
                                    from p in PARAMS
                                    select new XElement("param", new XAttribute("varname", p.varname), new XAttribute("varType", p.varType.ToString()), new XAttribute("options", p.options))
                           );
                }
            }
        }

        // All SMS commands in the DB
        public class _SMSCMDS : ObservableCollection<_SMSCMD>
        {
            /// <summary>
            /// Isolated storage file that holds every template under a &lt;cmds&gt; root.
            /// </summary>
            const string xmlfile = "smscmds.xml";

            /// <summary>
            /// Loading runs in the constructor, so the collection is filled as soon as it is
            /// created.
            /// </summary>
            public _SMSCMDS()
            {
                Load();
            }
            
            // Load all commands
            public void Load()
            {
                // Appends to the collection without clearing it, so a second call would add each
                // stored template again.
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                XDocument doc = null;
                IsolatedStorageFileStream file = null; 

                if (isoStore.FileExists(xmlfile))
                {
                    using (file = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Open, isoStore))
                        doc = XDocument.Load(file);
                }
                else
                {
                    // When no file exists yet, an empty <cmds> document is written first, so the
                    // next load finds a valid file.
                    doc = new XDocument(new XElement("cmds"));
                    file = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Create, System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication());
                    doc.Save(file);
                    file.Close();
                }

                doc.Descendants("cmd").ToList().ForEach(x => this.Add(new _SMSCMD(x)));
            }

            // Save the collection to XML
            public void Save()
            {
                // FileMode.Create truncates, so the whole file is rewritten from the current
                // items; any error is only shown in a message box and callers carry on.
                try
                {
                    XElement doc = new XElement("cmds", from p in this select p.info);
                    using (IsolatedStorageFileStream file = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
                        doc.Save(file);
                }
                catch (Exception e) { MessageBox.Show(e.Message); }
            }

            // Find a given CMD
            public _SMSCMD getCMD(int ID)
            {
                // Linear search; returns null when no template has this ID.
                foreach (_SMSCMD b in this) if (b.ID == ID) return b;
                return null;
            }

            public void AddCMD(_SMSCMD cmd)
            {
                // New IDs are one more than the largest existing ID, or 0 for an empty collection,
                // e.g. IDs 0, 1, 4 give 5; deleting the largest ID lets that ID be handed out
                // again.
                cmd.ID = base.Count == 0 ? 0 : this.Max(x => x.ID) + 1;
                base.Add(cmd);
                this.Save();
            }

            public void delCMD(_SMSCMD cmd)
            {
                // Removes by reference and saves at once.
                base.Remove(cmd);
                this.Save();
            }
        }

        /// <summary>
        /// Theme accent brush, used to highlight the selected type in the options panel and,
        /// through getMapUrl, to choose the marker colour.
        /// </summary>
        System.Windows.Media.SolidColorBrush accentColor = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
        System.Windows.Media.SolidColorBrush foreColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

        /// <summary>
        /// Kept in a field so hideEdit, the back key and edit_Click can stop a location lookup that
        /// is still running.
        /// </summary>
        GPS LOCATION;
        /// <summary>
        /// Template being edited or sent; hideEdit sets it back to null.
        /// </summary>
        _SMSCMD current;
        /// <summary>
        /// Command text from the previous TextChanged, so captureCMD skips parsing when the text is
        /// unchanged or differs only in letter case.
        /// </summary>
        string prevtxt = "";
        /// <summary>
        /// True while editing a template started by newcmd_Click; save_Click then adds rather than
        /// updates, and OnNavigatedFrom does not record it in page state.
        /// </summary>
        bool newflag = false;
        /// <summary>
        /// Suppresses captureCMD while text is set from code, such as loading a template or
        /// renaming a variable; cleared when the user focuses the command box.
        /// </summary>
        bool noParse = false;
        bool editMode = false;
        /// <summary>
        /// Counts GPSEngaged readings; the third one ends the location lookup.
        /// </summary>
        int gpscount = 0;
        
        string urlForBitly = "";
        
        /// <summary>
        /// Name of the picklist parameter whose options dlgName is editing; btnSavename_Click looks
        /// the parameter up by this name.
        /// </summary>
        string currParam_Varname;
        /// <summary>
        /// Icon chosen in the editor; copied into the template on save.
        /// </summary>
        int iconID = 0;

        /// <summary>
        /// Set when the phone number chooser returns, so the following OnNavigatedTo leaves the
        /// editor as it is.
        /// </summary>
        bool choosingContact=false;

        public MainPage()
        {
            // On first run, with no 'sampled' setting, two categories and four sample templates
            // are created and saved, then the setting is stored so this happens only once.
            if (App.settings.getSetting("sampled", "") == "")
            {
                App.Banks.AddBank(new _Bank(0,"Misc.",""));
                App.Banks.AddBank( new _Bank(1,"Bank ops.","123-BANK"));
                App.Banks.Save();


                // Each sample gets a fresh list rather than a cleared one, because the template
                // keeps a reference to the list it is given.
                ObservableCollection<_var> pars = new ObservableCollection<_var>();
                pars.Add(new _var() { varname="Name",varType=1});
                pars.Add(new _var() { varname="Time to call",varType=0});

                App.CMDS.AddCMD( new _SMSCMD("Call you back",0,"Hey (Name), I'm busy right now - will call you back at (Time to call)",33,"5550100123",pars));

                pars = new ObservableCollection<_var>();
                pars.Add(new _var() {varname="How much time",varType=2,options="half hour,1 hour,2 hours,3 hours"});

                App.CMDS.AddCMD(new _SMSCMD("Arriving home...", 0, "Honey, I'm arriving home in (How much time)", 48, "555010045", pars));

                pars = new ObservableCollection<_var>();
                pars.Add( new _var(){ varname="AMOUNT TO TRANSFER",varType=0});
                pars.Add( new _var() {varname="WHICH ACCOUNT",varType=2,options="My account,Account3534"});

                App.CMDS.AddCMD(new _SMSCMD("Transfer money", 1, "TRANSFER (AMOUNT TO TRANSFER) USD TO (WHICH ACCOUNT)", 72, "123-BANK", pars));

                pars = new ObservableCollection<_var>();
                App.CMDS.AddCMD(new _SMSCMD("Check my balance", 1, "BALANCE", 67, "33456", pars));

                App.settings.setSetting("sampled", "1");
            }
            
            // Controls exist only after InitializeComponent, so the application bar and panels are
            // touched below it.
            InitializeComponent();

            // The new-template button comes from page resources so it can be removed and added
            // back as panels open and close.
            this.ApplicationBar.Buttons.Add((this.Resources["newcmd"] as ApplicationBarIconButton));
           

            // SIP support. Will automatically allocate space for editbox when SIP is activated.
            SIPButton sip=new SIPButton(this, this.ApplicationBar);

            
            // Set some flags per command, to track user's input
            App.CMDS.ToList().ForEach(x=> { x.edit = "Collapsed";
                                            // Templates and parameters read from XML have no
                                            // subscribers, so every one is wired to the page
                                            // handlers here.
                                            x.PropertyChanged += x_PropertyChanged;
                                            if (x.PARAMS != null) foreach (_var a in x.PARAMS) a.PropertyChanged2 += v_PropertyChanged2; });

            // Stop the slide-in animation once it has finished
            paramFly.Completed += delegate { paramFly.Stop(); };

            // Builds the panorama before the page is shown; MainPage_Loaded rebuilds it again only
            // when App.reloadMain is set.
            load();
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // App.reloadMain requests a rebuild after returning from another page; otherwise the
            // location notice is shown once, until the "warned" setting is stored.
            if (App.reloadMain) load();
            else
                // Notify the user about the use of location services
                if (App.USELOC && App.settings.getSetting("warned", "") == "")
                    this.NavigationService.Navigate(new Uri("/location.xaml", UriKind.Relative));

            // Cleared after each Loaded so a later return without a new request does not rebuild.
            App.reloadMain = false;
        }

        // Load all commands and render GUI
        void load()
        {
            PanoramaItem p;
            List<_SMSCMD> tmpmyCMDS;

            // Clears and rebuilds every panorama item from App.Banks and App.CMDS; callers that
            // want to stay on the same category save pano.SelectedIndex first and set DefaultItem
            // afterwards.
            pano.Items.Clear();

            // Start out with 1) Every category
            //                2) Every SMS template within each category
            foreach (_Bank b in App.Banks)
            {
                p = new PanoramaItem();
                p.Header = b.name;
                
                // Templates are matched to categories by bankID, so a template whose bankID
                // matches no category is not listed anywhere.
                tmpmyCMDS = (from x in App.CMDS where x.bankID == b.ID select x).ToList();

                ListBox livar = new ListBox();
                livar.ItemsPanel = (this.Resources["ItemsPanel2col"] as ItemsPanelTemplate);
                livar.ItemTemplate = (this.Resources["DataTemplate2col"] as DataTemplate);
                // Bound to a List snapshot, so templates added to App.CMDS later appear only after
                // load runs again.
                livar.ItemsSource = tmpmyCMDS;
                livar.Margin = new Thickness(4, -20, 0, 0);
                livar.SelectionChanged += new SelectionChangedEventHandler(libox_SelectionChanged);

                // Do not show any listing if this group is empty!
                if (tmpmyCMDS.Count == 0)
                {
                    TextBlock t = new TextBlock();
                    t.Text = "Tap to add a new SMS template...";
                    t.FontSize = 24.0;
                    t.TextDecorations = System.Windows.TextDecorations.Underline;
                    t.Margin = new Thickness(20, 20, 0, 0);
                    t.Height = 74;
                    t.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // Tapping the placeholder opens the editor for a new template, just as the
                    // application bar button does.
                    t.MouseLeftButtonUp += delegate { newcmd_Click(null, null); };
                    p.Content = t;
                }
                else p.Content = livar;

                pano.Items.Add(p);
            }

            // The last item has no header and opens the category page; pano_SelectionChanged
            // disables the new-template button while it is selected.
            p = new PanoramaItem();
            p.Header = "";

            TextBlock t2 = new TextBlock();
            t2.Text = "Tap to create a new category...";
            t2.FontSize = 24.0;
            t2.TextDecorations = System.Windows.TextDecorations.Underline;
            t2.Margin = new Thickness(20, 20, 0, 0);
            t2.Height = 74;
            t2.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            t2.MouseLeftButtonUp += delegate { this.NavigationService.Navigate(new Uri("/banks.xaml", UriKind.Relative)); };
            p.Content = t2;

            pano.Items.Add(p);

            // Refills the category picker in the editor with every category, keyed by ID, and
            // selects the first one.
            if (App.Banks.Count > 0)
            {
                bank.Clear();
                foreach (_Bank b in App.Banks) bank.addItem(b.name, b.ID);
                bank.selectedIndex = 0;
            }

        }

        /// <summary>
        /// editFlag opens the editor; delFlag deletes the template, rebuilds the panorama and
        /// returns to the item index held before the rebuild, which stays valid because the
        /// category count does not change.
        /// </summary>
        void x_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "editFlag") loadDetail(sender as _SMSCMD);
            else if (e.PropertyName == "delFlag")
            {
                App.CMDS.delCMD(sender as _SMSCMD);
                
                int i = pano.SelectedIndex;

                load();

                pano.DefaultItem = pano.Items[i];
            }
        }

        void libox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox boxer = sender as ListBox;
            _SMSCMD item = boxer.SelectedItem as _SMSCMD;
            
            // Prepare the command for sending
            if (item!=null) prepareToSend(item);
            
            // Resetting the selection lets a second tap on the same template raise
            // SelectionChanged again.
            boxer.SelectedIndex=-1;
        }

        // Move the editing panel to be visible
        void loadDetail(_SMSCMD CMD)
        {
            // Keeps captureCMD from treating the loaded template text as typing.
            noParse = true;
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.Buttons.Add((this.Resources["save"] as ApplicationBarIconButton));
            this.ApplicationBar.Buttons.Add((this.Resources["cancel"] as ApplicationBarIconButton));

            // A null template means a new one: icon 19, an empty name, the category of the current
            // panorama item and that category's recipient.
            if (CMD == null)
            {
                current = new _SMSCMD();
                iconID = 19;
                App.registerNewIcon(iconID);
                img.Source = App.groupimages.Single(x => x.ID == iconID).bitmap;
                newflag = true;

                name.Text = "";
                // Math.Min keeps the index in range when the last 'new category' item is showing,
                // e.g. two categories and panorama index 2 give 1.
                bank.selectedIndex = Math.Min(pano.SelectedIndex,App.Banks.Count-1);
                sms.Text = App.Banks[bank.selectedIndex].SMS;
            }
            else
            {
                // Load CMD content
                cmd.Text = CMD.CMD;
                sms.Text = CMD.SMS;
                name.Text = CMD.name;
                iconID = CMD.icon;
                img.Source = CMD.thumb;

                bank.selectedValue = CMD.bankID;

                // Labels are not stored, so they are rebuilt from varType before the list is
                // shown.
                foreach (_var p in CMD.PARAMS) p.varTypeName = getParamTypeText(p.varType);
                // current is the stored template itself, so parameters that captureCMD adds or
                // removes change it before save.
                current = CMD;
                newflag = false;
            }

            if (current.PARAMS.Count > 0) lbparams.Text = "Variable name               Type";
            
            listvars.ItemsSource = current.PARAMS;
            pnEdit.Visibility = Visibility.Visible;
        }

        // Show the panel where we will decide about the sending process
        void prepareToSend(_SMSCMD CMD)
        {
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.Buttons.Add((this.Resources["edit"] as ApplicationBarIconButton));
            this.ApplicationBar.Buttons.Add((this.Resources["cancel"] as ApplicationBarIconButton));
            // The menu stays disabled while the send panel is open; hideEdit enables it again.
            this.ApplicationBar.IsMenuEnabled = false;
            
            if (CMD == null)
                return;

            current = CMD;

            // resumeSend later uses this text as the address, so newlines from picked contacts are
            // turned into spaces here.
            sendsms.Text = CMD.SMS.Replace("\n", " ");

            // When no parameter needs input (none, or only types 3 and above), the send starts at
            // once without showing the panel.
            if (CMD.PARAMS.Count(x => x.varType < 3) == 0)
            {
                btnsend_Click(null, null);
                return;
            }

            sendname.Text = CMD.name;

            // The hint replaces an empty recipient; resumeSend checks CMD.SMS rather than this
            // text, so the hint never becomes an address.
            if (CMD.SMS.Length == 0) sendsms.Text = "(no predefined recipient - pick on next step)";

            // Long recipient lists get a smaller font; two picked numbers easily pass 30
            // characters.
            if (sendsms.Text.Length > 30) sendsms.FontSize = 16;

            img2.Source = CMD.thumb;

            lbParams.Visibility = CMD.PARAMS.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

            // Force re-rendering of variable entry slots if we have changed commands
            pnSendVars.Children.Clear();

            // Create non-auto variables
            foreach (var a in CMD.PARAMS)
                if (a.varType <= 2)
                {
                    // Only types 0 to 2 get an input, each preceded by its label, in parameter
                    // order.
                    pnSendVars.Children.Add(new TextBlock() { Text = a.varname + ":", FontSize = 36, HorizontalAlignment = System.Windows.HorizontalAlignment.Left });

                    // If this is a picklist, create a combobox, otherwise a textbox (either numeric or alphanumeric)
                    if (a.varType == 2)
                    {
                        ComboBox c = new ComboBox() { Width = 300, Margin = new Thickness(0, 0, 0, 16) };
                        
                        // We name the items like 'sendCBOxxx', where xxx is the name of the parameter
                        c.Name = "sendCbo" + a.varname;

                        // Options are split on commas without trimming, so 'a, b' gives the items
                        // 'a' and ' b' with a leading space.
                        string[] cs = a.options.Split(',');
                            foreach (string o in cs) c.addItem(o,0.0);

                        pnSendVars.Children.Add(c);
                    }
                    else
                    {
                        TextBox t = new TextBox() { Width = 320, FontSize = 30, Margin = new Thickness(-12, -12, 0, 0) };

                        // We name the items like 'sendTXTxxx', where xxx is the name of the parameter
                        t.Name = "sendTxt" + a.varname;

                        // Numeric parameters bring up the telephone-number keyboard; text
                        // parameters keep the default one.
                        if (a.varType == 0) t.InputScope = new System.Windows.Input.InputScope() { Names = { new System.Windows.Input.InputScopeName() { NameValue = System.Windows.Input.InputScopeNameValue.TelephoneNumber } } };

                        pnSendVars.Children.Add(t);
                    }
                }

            pnSend.Visibility = Visibility.Visible;
        }

        // If any of the variable name is changed, the SMS command will be updated accordingly
        void v_PropertyChanged2(string propertyName, string oldvalue, string newvalue, int ID)
        {
            // A rename replaces every '(old)' with '(new)' with noParse set, so the change is not
            // parsed again as new input; a delete mark removes the first parameter with that name
            // from current and puts a space in place of its markers.
            if (propertyName == "varname")
            {
                noParse = true;
                cmd.Text = cmd.Text.Replace("(" + oldvalue + ")", "(" + newvalue + ")");
            }else
                if (propertyName == "delMark")
                {
                    current.PARAMS.Remove(current.PARAMS.First(x => x.varname == oldvalue));
                    cmd.Text = cmd.Text.Replace("(" + oldvalue + ")", " ");
                }
        }

        // As we type new text, parse it for new variable names
        private void cmd_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reassigns the text and restores the caret before parsing; prevtxt is updated only
            // after captureCMD, so the comparison there still sees the earlier text.
            int pos = cmd.SelectionStart;
            cmd.Text = cmd.Text;
            cmd.Select(pos, 0);
            captureCMD(cmd.Text);
            prevtxt = cmd.Text;
        }

        private void captureCMD(string txt)
        {
            // Skipped while noParse is set, and when the text differs from last time only in
            // letter case.
            if (noParse) return;
            if (prevtxt.ToLower() == txt.ToLower()) return;

            int pos1 = 0, pos2 = 0;
            string v_name = "";

            _var par;

            // We currently can handle the following types:
            // a) numeric values
            // b) text strings
            // c) pickup lists - these are defined as comma-separated items
            // d) get current time
            // e) get current date
            // f) get current location

            // Keep parsing until we have no more parameter names
            while (pos1 > -1)
            {
                // Scans each '(' and the next ')', e.g. 'Hi (Name) at (Time)' yields Name and then
                // Time; '()' or a '(' with no later ')' ends the scan, so markers after it are
                // ignored.
                pos1 = txt.IndexOf("(", pos1);
                if (pos1 > -1)
                {
                    pos2 = txt.IndexOf(")", pos1);
                    if (pos2 > -1 && pos2 - pos1 > 1)
                    {
                        v_name = txt.Substring(pos1 + 1, pos2 - pos1 - 1);
                        
                        // Invalid names, do not parse...
                        if (v_name.Contains("(")) return;

                        // Check for duplicates
                        if (current.PARAMS.FirstOrDefault(x => x.varname == v_name) == null)
                        {
                            // Create this as a text param - we will parse it later for better type guess
                            par = new _var() { varname = v_name, varType = 1, varTypeName = getParamTypeText(1) };
                            // New parameters get the rename and delete handler, just as loaded
                            // ones do.
                            par.PropertyChanged2 += new customPropChanged(v_PropertyChanged2);

                            // The newly parsed variable will be flyed in with an animation
                            flyParamTxt.Text = v_name;
                            paramFly.Begin();

                            current.PARAMS.Add(par);
                            lbparams.Text = "Variable name              Type";
                        }

                        // Moves one character past the current '(' so the next IndexOf finds the
                        // following marker.
                        pos1 += 1;
                        pos2 += 1;
                    }
                    else break;
                }
                else break;
            }
        }

        private void cmd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Parsing resumes only when the user focuses the command box, after any text set from
            // code.
            noParse = false;
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            this.hideEdit();
        }

        private void hideEdit()
        {
            // A running location lookup is stopped before its panel is hidden.
            if (pnGPS.Visibility == Visibility.Visible)
            {
                if (LOCATION != null) LOCATION.STOP();
                pnGPS.Visibility = Visibility.Collapsed;
            }

            pnEdit.Visibility = Visibility.Collapsed;
            pnSend.Visibility = Visibility.Collapsed;
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.Buttons.Add((this.Resources["newcmd"] as ApplicationBarIconButton));
            this.ApplicationBar.IsMenuEnabled = true;

            // Closes the panels, restores the main application bar, leaves edit mode on every
            // template and clears current and newflag, so the next panel starts from a clean
            // state.
            cmd.Text = "";
            App.CMDS.ToList().ForEach(x => x.edit = "Collapsed");
            editMode = false;
            this.Focus();
            current = null;
            newflag = false;
        }

        private void save_Click(object sender, EventArgs e)
        {
            // Both the friendly name and the command text are required before anything is stored.
            if (cmd.Text == "" || name.Text == "")
            {
                MessageBox.Show("Complete the friendly name and SMS body.");
                return;
            }

            if (newflag)
            {
                // A new template takes current's parameter list, which captureCMD filled while
                // typing; AddCMD assigns its ID and saves.
                _SMSCMD newCmd = new _SMSCMD(name.Text, (int)bank.selectedValue, this.cmd.Text,iconID, sms.Text,current.PARAMS );
                // Gets the same edit and delete handler that the constructor attaches to loaded
                // templates.
                newCmd.PropertyChanged += new PropertyChangedEventHandler(x_PropertyChanged);
                App.CMDS.AddCMD(newCmd);
            }
            else
            {
                // An existing template is updated in place and the whole collection rewritten.
                current.bankID = (int)bank.selectedValue;
                current.name = name.Text;
                current.icon = iconID;
                current.CMD = this.cmd.Text;
                current.SMS = this.sms.Text;
                App.CMDS.Save();
            }

            // Rebuild, then reopen the category that was showing.
            int i = pano.SelectedIndex;
            load();
            pano.DefaultItem = pano.Items[i];

            hideEdit();
        }

        private void newcmd_Click(object sender, EventArgs e)
        {
            this.loadDetail(null);
        }
        
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/banks.xaml", UriKind.Relative));
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back closes the topmost open panel first, in this order: GPS wait, type options,
            // icon picker, options dialog, edit or send panel, then edit mode; only when none is
            // open does the page navigate back.
            if (pnGPS.Visibility==Visibility.Visible)
            {
                if (LOCATION != null) LOCATION.STOP();
                pnGPS.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            
                if (pnOptions.Visibility == Visibility.Visible)
                {
                    pnOptions.Visibility = Visibility.Collapsed;
                    e.Cancel = true;
                }
                else

            if (pnIcons.Visibility == Visibility.Visible)
            {
                pnIcons.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            if (dlgName.Visibility == Visibility.Visible)
            {
                dlgName.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            if (pnEdit.Visibility == Visibility.Visible || pnSend.Visibility == Visibility.Visible)
            {
                this.hideEdit();
                e.Cancel = true;
            }
            else if (editMode)
            {
                App.CMDS.ToList().ForEach(x => x.edit = "Collapsed");
                editMode = false;
                e.Cancel = true;
            }
        }

        private void roundButton_Click(object sender, RoutedEventArgs e)
        {
            ((roundButton)sender).Tag = "del";

            // Marks the tapped row's button with "del"; if no parameters remain, the header shows
            // '(No variables)'.
            if (current.PARAMS.Count == 0) lbparams.Text = "(No variables)";
        }

        private void ApplicationBarMenuItem_Click_1(object sender, EventArgs e)
        {
            // Enable/disable listboxEdit buttons
            App.CMDS.ToList().ForEach(x => x.edit = editMode ? "Collapsed" : "Visible");
            // Toggles the edit buttons on every template at once.
            editMode = !editMode;
        }

        private void btnedit_Click(object sender, RoutedEventArgs e)
        {
            ((roundButton)sender).Tag = 1;
        }

        private void btndel_Click(object sender, RoutedEventArgs e)
        {
            ((roundButton)sender).Tag = 1;
        }

        private void btnsend_Click(object sender, RoutedEventArgs e)
        {
            // When lic.canUse refuses, the trial page opens and nothing is sent.
            if (!lic.canUse())
            {
                this.NavigationService.Navigate(new Uri("/trial.xaml", UriKind.Relative));
                return;
            }

            // Starts from the template body and replaces each '(name)' marker: input types from
            // the controls that prepareToSend named sendTxt or sendCbo plus the name, time and
            // date from getAutoValue, and location separately below.
            string SMStext = current.CMD;

            foreach (var a in current.PARAMS)
            {
                // Were we got this value from the user?
                if (a.varType <= 2)
                {
                    TextBox cc=pnSendVars.FindName("sendTxt" + a.varname) as TextBox;
                    if (cc != null) SMStext = SMStext.Replace("(" + a.varname + ")", cc.Text);

                    ComboBox bb = pnSendVars.FindName("sendCbo" + a.varname) as ComboBox;
                    // A picklist with nothing selected leaves its marker in the text.
                    if (bb != null && bb.selectedIndex>-1) SMStext = SMStext.Replace("(" + a.varname + ")", bb.selectedItem);
                }
                else
                
                    // Get automatic variable value
                    if (a.varType!=5)
                    SMStext = SMStext.Replace("(" + a.varname + ")", getAutoValue(a.varType));              
            }

            // Only the first location parameter is filled; without one the message is composed at
            // once.
            _var gps=current.PARAMS.FirstOrDefault( x=> x.varType ==5);

            if (gps==null)
            {
                this.resumeSend(SMStext);
                return;
            }
            
            // Try getting GPS location


                pnGPS.Visibility = Visibility.Visible;


                // A new helper is created for each send; its reading handler acts only on the
                // third reading.
                LOCATION = new GPS();

                LOCATION.GPSEngaged += coords =>
                {
                    gpscount++;
                    if (gpscount == 3) // no matter what the first couple of tries turn out, lets exit
                    {
                        LOCATION.STOP();

                        // The bracketed degree text is used in the message when no network is
                        // available or the shortener fails, or appended to the short link when
                        // the "geo" setting is "1".
                        string cords = " [" + GPS.DDtoDMS(coords.Position.Location.Latitude, true) + ", " + GPS.DDtoDMS(coords.Position.Location.Longitude, false) + "]";

                        // With a network, the map address for this position is posted to the
                        // shortener and sending continues in its completion handler; without one,
                        // the degree text goes into the message directly.
                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            WebClient wc = new WebClient();
                            wc.UploadStringCompleted += (a, b) =>
                            {
                                // Runs when the shortener answers; its response text is used as
                                // the link in place of the placeholder. A failed request leaves
                                // the bracketed degree text alone, as without a network.
                                SMStext = SMStext.Replace("(" + gps.varname + ")", b.Error != null ? cords : b.Result + (App.settings.getSetting("geo", "0") == "1" ? cords : ""));
                                resumeSend(SMStext);
                            };

                            wc.UploadStringAsync(new Uri(bitlyuri), string.Format(bitlyparams, getMapUrl(coords.Position.Location.Latitude, coords.Position.Location.Longitude)));
                            // The return keeps resumeSend from running twice; the completion
                            // handler calls it once the shortener answers.
                            return;
                        }
                        else  SMStext = SMStext.Replace("(" + gps.varname + ")", cords);

                        resumeSend(SMStext);

                    };
                };

                // A failure resets the count and shows the message in the GPS panel, so three new
                // readings are needed after it.
                LOCATION.GPSFailed += b => { gpscount = 0; lbGPS.Text = b; };

                // Reset before starting, because an earlier send leaves the count at 3 and it
                // would then never equal 3 again.
                gpscount = 0;

                LOCATION.START(GeoPositionAccuracy.High);
        }

        private void resumeSend(string txt)
        {
            SmsComposeTask smstask = new SmsComposeTask();

            // The signature setting, when set, is appended after a blank line.
            smstask.Body = txt;

            string signature = App.settings.getSetting("signature", "");
            if (signature.Length > 0) smstask.Body += "\n\n" + signature;

            // The recipient is set only when the template has one, and is taken from the send
            // panel's text, which OnNavigatedTo may have restored.
            if (current.SMS.Length > 0)
                smstask.To = sendsms.Text;

            smstask.Show();
        }

        private string getAutoValue(int type)
        {
            // Types 3 and 4 format the present time or date with the stored format setting,
            // defaults '2' and '3'; types 0 to 2 and unknown codes give an empty string.
            if (type == 3)
            {
                DateTime d = System.DateTime.Now;
                return d.ToString(this.getTimeFormat(App.settings.getSetting("timeFormat", "2")));
            }

            if (type == 4) return DateTime.Now.ToString(this.getDateFormat(App.settings.getSetting("dateFormat", "3")));
            if (type == 5) return urlForBitly;

            return "";
        }

        /// <summary>
        /// Reuses the dlgName dialog to ask for text, with a prefilled default.
        /// </summary>
        private void askForParamOptions(string askText, string defval)
        {
            lbask.Text = askText;
            dlgResult.Text = defval;
            dlgName.Visibility = Visibility.Visible;
        }

        private void btnSavename_Click(object sender, RoutedEventArgs e)
        {
            // An empty entry keeps the dialog open; otherwise the text becomes the options of the
            // parameter named by currParam_Varname.
            if (dlgResult.Text != "")
            {
                current.PARAMS.Single(x => x.varname == currParam_Varname).options = dlgResult.Text;
                dlgName.Visibility = Visibility.Collapsed;
            }

        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Records an open, already saved template in page state: its ID, which panel was
            // visible (1 edit, 2 send, 0 none) and the recipient text; no template or a new
            // unsaved one clears the entry.
            if (current != null && !newflag)
            {
                State["currentID"] = current.ID.ToString();
                State["activepage"] = pnEdit.Visibility == Visibility.Visible ? 1 : pnSend.Visibility == Visibility.Visible ? 2 : 0;
                State["sms"] = sendsms.Text;
            }
            else State.Remove("currentID");
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Returning from the contact chooser must not reset the panels being edited; later
            // returns restore them again.
            if (choosingContact) { choosingContact = false; return; }



            if (State.ContainsKey("currentID"))
            {
                // The template is found again by ID and its panel reopened; Single throws if no
                // template has that ID.
                current = App.CMDS.Single(x => x.ID.ToString() == State["currentID"].ToString());

                switch ((int)State["activepage"])
                {
                    case 1: loadDetail(current);
                        break;
                    case 2: prepareToSend(current);
                        break;
                }

                // Restored last, because prepareToSend overwrites sendsms.
                sendsms.Text = State["sms"].ToString();
            }


        }

        private void ApplicationBarMenuItem_Click_2(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/about.xaml", UriKind.Relative));
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The icon picker is filled only on first use, with 80 images whose Tag holds their
            // number, 0 to 79.
            if (icons.Children.Count == 0)
                for (int i = 0; i < 80; i++)
                {
                    Image im = new Image();
                    im.Margin = new Thickness(12, 13, 0, 0);
                    im.Width = 36;
                    im.Height = 36;
                    im.Tag = i.ToString();
                    im.Source = new BitmapImage(new Uri("/icons/a/" + i.ToString() + ".png", UriKind.Relative));
                    im.MouseLeftButtonDown += delegate(object no, MouseButtonEventArgs ne)
                    {
                        chooseIcon(Convert.ToInt32(((Image)no).Tag));
                    };

                    icons.Children.Add(im);
                }

            pnIcons.Visibility = Visibility.Visible;
        }

        private void chooseIcon(int ID)
        {
            iconID = ID;
            // registerNewIcon runs before the lookup so that App.groupimages has an entry for this
            // ID.
            App.registerNewIcon(iconID);
            img.Source = App.groupimages.Single(a => a.ID == iconID).bitmap;
            pnIcons.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the first application bar button on the last, 'new category' item; with no
        /// panel open that button is the new-template one.
        /// </summary>
        private void pano_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = pano.SelectedIndex != pano.Items.Count - 1;
        }

        private void picksms_Click(object sender, RoutedEventArgs e)
        {
            PhoneNumberChooserTask task = new PhoneNumberChooserTask();
            // The chosen number is appended after ';' and a newline when the field already has
            // text; choosingContact makes the next OnNavigatedTo leave the editor untouched.
            task.Completed += new EventHandler<PhoneNumberResult>((a,b) => {
                choosingContact = true;
                if (sms.Text != "") sms.Text += ";\n";
                sms.Text += b.PhoneNumber;
                picksms.Visibility = Visibility.Collapsed;
            });

            task.Show();
        }

        private void sms_GotFocus(object sender, RoutedEventArgs e)
        {
            picksms.Visibility = Visibility.Visible;
        }

        private void sms_LostFocus(object sender, RoutedEventArgs e)
        {
            // Waits one second on a background thread, then hides the contact button through the
            // Dispatcher, since controls may only be changed on the UI thread.
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1000);
                
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    picksms.Visibility = Visibility.Collapsed;
                }));
            })).Start();
        }

        /// <summary>
        /// Switches from the send panel to the editor for the same template, stopping any location
        /// lookup first.
        /// </summary>
        private void edit_Click(object sender, EventArgs e)
        {
            if (LOCATION != null) LOCATION.STOP();
            pnGPS.Visibility = Visibility.Collapsed;
            pnSend.Visibility = Visibility.Collapsed;
            loadDetail(current);
        }

        _var pickToEdit;
        private void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the type options for the tapped parameter row and draws its current type in
            // the accent colour; the location entry is dimmed when location use is off.
            pickToEdit = ((TextBox)sender).DataContext as _var;
            pnOptions.Visibility = Visibility.Visible;
            t_num.Foreground = pickToEdit.varType == 0 ? accentColor : foreColor;
            t_text.Foreground = pickToEdit.varType == 1 ? accentColor : foreColor;
            t_list.Foreground = pickToEdit.varType == 2 ? accentColor : foreColor;
            t_time.Foreground = pickToEdit.varType == 3 ? accentColor : foreColor;
            t_date.Foreground = pickToEdit.varType == 4 ? accentColor : foreColor;
            if (!App.USELOC)
                t_gps.Opacity = 0.5;
            else
                t_gps.Foreground = pickToEdit.varType == 5 ? accentColor : foreColor;
        }

        private string getParamTypeText(int id)
        {
            // Labels shown in the parameter list; unknown codes give an empty string.
            switch (id)
            {
                case 0: return "numeric";
                case 1: return "text";
                case 2: return "picklist";
                case 3: return "current time";
                case 4: return "current date";
                case 5: return "my location";
                default: return "";
            }
        }

        private string getDateFormat(string id)
        {
            // An unknown setting gives an empty format, which DateTime.ToString treats as the
            // general format.
            switch (id)
            {
                case "0": return "ddd, MMM dd yyyy";
                case "1": return "dddd, MMMM dd yyyy";
                case "2": return "MMM-dd-yyyy";
                case "3": return "dd-MMM-yyyy";
                case "4": return "dd MMM";
                case "5": return "MMM dd";
                case "6": return "dddd dd";
                default: return "";
            }
        }

        private string getTimeFormat(string id)
        {
            // '2' and '3' use hh, a 12-hour clock without AM or PM, so 14:05 prints as 02:05.
            switch (id)
            {
                case "0": return "h:mm tt";
                case "1": return "h:mm:ss tt";
                case "2": return "hh:mm";
                case "3": return "hh:mm:ss";
                default: return "";
            }
        }

        private void t_text_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each type choice sets both the code and its label, then closes the options panel.
            pickToEdit.varType = 1;
            pickToEdit.varTypeName = getParamTypeText(1);
            pnOptions.Visibility = Visibility.Collapsed;
        }

        private void t_num_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pickToEdit.varType = 0;
            pickToEdit.varTypeName = getParamTypeText(0);
            pnOptions.Visibility = Visibility.Collapsed;

        }

        private void t_list_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Choosing picklist also opens the options dialog, prefilled with this parameter's
            // current options.
            pickToEdit.varType = 2;
            pickToEdit.varTypeName = getParamTypeText(2);
            pnOptions.Visibility = Visibility.Collapsed;

            dlgResult.Focus();
            currParam_Varname = pickToEdit.varname;
            askForParamOptions("Enter the list of options separated by commas (,)", current.PARAMS.Single(x => x.varname == currParam_Varname).options);
        }

        private void t_time_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pickToEdit.varType = 3;
            pickToEdit.varTypeName = getParamTypeText(3);
            pnOptions.Visibility = Visibility.Collapsed;
        }

        private void t_date_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pickToEdit.varType = 4;
            pickToEdit.varTypeName = getParamTypeText(4);
            pnOptions.Visibility = Visibility.Collapsed;
        }

        private void t_gps_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Location can be chosen only when location use is switched on in settings.
            if (App.USELOC)
            {
                pickToEdit.varType = 5;
                pickToEdit.varTypeName = getParamTypeText(5);
                pnOptions.Visibility = Visibility.Collapsed;
            }
            else
                MessageBox.Show("You must enable 'Location services' from the main settings.", "GPS location", MessageBoxButton.OK);
        }

        private void mnuSettings_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/settings.xaml", UriKind.Relative));
        }

        private string getMapUrl(double lat, double lon)
        {
            // Color.ToString gives '#AARRGGBB', and Substring(3) drops '#' and the alpha, e.g.
            // #FF1BA1E2 gives 1BA1E2.
            string color_no_alpha = this.accentColor.Color.ToString().Substring(3);
            
            // Coordinates use the round-trip format to keep full precision; zoom defaults to 16,
            // and map setting '0' gives a roadmap, anything else hybrid; the whole address is
            // encoded because it travels as one form value.
            return HttpUtility.UrlEncode(string.Format(mapUrl, 
                lat.ToString("R"), 
                lon.ToString("R"), 
                App.settings.getSetting("mapzoom","16"), 
                App.settings.getSetting("map","0")=="0" ? "roadmap" : "hybrid", 
                color_no_alpha));

        }
    }
}
