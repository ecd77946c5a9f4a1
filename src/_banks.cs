/*
 * Keeps a list of banks, each with an ID, name and SMS text, in an XML file in the app's isolated
 * storage. _Bank wraps one entry, raising change notifications for name, SMS and delFlag so bound
 * UI updates, and converts to and from a bank element with ID, name and sms attributes. _Banks
 * loads the file when it is constructed, writing an empty banks root first if the file does not
 * exist. Save rewrites the whole file from the current collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.Linq;
using System.Windows;

namespace SMSmachine
{
    public class _Bank : INotifyPropertyChanged
    {
        public int ID { get; set; }
        private string _name;
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("name");
            }
        }
        private string _SMS;
        public string SMS
        {
            get 
            {
                return _SMS;
            }
            set
            {
                _SMS = value;
                RaisePropertyChanged("SMS");
            }
        }
        /// <summary>
        /// Marks an entry for deletion in the UI; it is never written to XML, so it is false again
        /// after a reload.
        /// </summary>
        private bool _delFlag = false;
        public bool delFlag
        {
            get
            {
                return _delFlag;
            }
            set
            {
                _delFlag = value;
                RaisePropertyChanged("delFlag");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigns the backing fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public _Bank(int _ID, string _name, string _sms)
        {
            ID = _ID;
            this._name = _name;
            this._SMS = _sms;
        }

        public _Bank(XElement xElement)
        {
            // Requires ID, name and sms attributes: a missing one throws NullReferenceException,
            // and a non-numeric ID throws FormatException.
            ID = Convert.ToInt32(xElement.Attribute("ID").Value);
            _name = xElement.Attribute("name").Value;
            _SMS = xElement.Attribute("sms").Value;
        }

        public XElement info
        {
            get
            {
                // Builds a new element on every read and leaves delFlag out.
                return new XElement("bank",
                    new XAttribute("ID", ID),
                    new XAttribute("name", _name),
                    new XAttribute("sms", _SMS)
                );
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class _Banks : ObservableCollection<_Bank>
    {
        const string xmlfile = "banks.xml";

        public _Banks()
        {
            Load();
        }
        /// <summary>
        /// Appends to whatever the collection already holds, so calling it a second time duplicates
        /// the entries.
        /// </summary>
        public void Load()
        {
            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();

            XDocument doc;
            IsolatedStorageFileStream rawStream;
            if (ISF.FileExists(xmlfile))
            {
                using (rawStream = new IsolatedStorageFileStream(_Banks.xmlfile, FileMode.Open, ISF))
                    doc = XDocument.Load(rawStream);
            }
            else
            {
                // On first run an empty root is written, so later loads find a well-formed file.
                doc = new XDocument(new XElement("banks"));
                rawStream = new IsolatedStorageFileStream(xmlfile, FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication());
                doc.Save(rawStream);
                rawStream.Close();
            }
            // Descendants finds bank elements at any depth, not just as direct children of the
            // root.
            doc.Descendants("bank").ToList().ForEach(x => this.Add(new _Bank(x)));
        }

        public void Save()
        {
            try
            {
                XElement doc = new XElement("banks", this.Select(p => p.info));
                // FileMode.Create truncates an existing file, so after a save the file holds
                // exactly the current collection; any failure is shown in a message box and not
                // rethrown.
                using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream(xmlfile, FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
                    doc.Save(rawStream);
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }
        public _Bank getBank(int ID)
        {
            // Linear search that returns the first bank with the given ID, or null when none
            // matches.
            foreach (_Bank bank in this)
            {
                if (bank.ID == ID) return bank;
            }
            return null;
        }

        public void AddBank(_Bank bank)
        {
            this.Add(bank);
        }
    }
}
