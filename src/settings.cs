/*
 * Keeps name and value string pairs in an XML file in isolated storage. Building a settings object
 * loads the file, creating it empty on first run. Every setSetting call writes the whole list back
 * to the file at once, so changes survive the app being closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;

namespace SMSmachine
{
    /// <summary>
    /// One name and value pair that converts to and from a "setting" XML element through its info
    /// property and its XElement constructor.
    /// </summary>
    public class setting
    {
        public string name;
        public string value;

        internal setting(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public setting(XElement xElement)
        {
            // An element without a "name" or "value" attribute throws here, since Attribute
            // returns null for a missing attribute.
            name = xElement.Attribute("name").Value;
            value = xElement.Attribute("value").Value;
        }

        public XElement info
        {
            get
            {
                return new XElement("setting",
                     new XAttribute("name", name),
                     new XAttribute("value", value)
                     );
            }
        }
    }

    public class settings : List<setting>
    {
        private const string xmlfile = "appsettings.xml";

        public settings()
            : base()
        {
            Load();
        }

        public void Load()
        {
            IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication();
            XDocument xDoc = null;
            IsolatedStorageFileStream resFileStream = null;
            if (f.FileExists(xmlfile))
            {
                using (resFileStream = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Open, f))
                    xDoc = XDocument.Load(resFileStream);
            }
            else
            {
                // On first run an empty root element is saved so later loads find a valid file.
                xDoc = new XDocument(new XElement("settings"));
                resFileStream = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication());
                xDoc.Save(resFileStream);
                resFileStream.Close();
            }

            var stored = from x in xDoc.Descendants("setting")
                         select new setting(x);

            // The list is cleared before adding so that calling Load again replaces the entries
            // instead of duplicating them.
            this.Clear();

            this.AddRange(stored);
        }

        /// <summary>
        /// Rewrites the whole file, because FileMode.Create truncates it. If writing fails, the
        /// message is shown and the in-memory list still holds the new value.
        /// </summary>
        void Save()
        {
            try
            {
                XElement xEle = new XElement("settings", from p in this select p.info);
                using (IsolatedStorageFileStream resFileStream = new IsolatedStorageFileStream(xmlfile, System.IO.FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
                    xEle.Save(resFileStream);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Returns the first entry whose name matches exactly (case-sensitive), or null when none
        /// does.
        /// </summary>
        public string getSetting(string name)
        {
            foreach (setting s in this)
            {
                if (s.name == name)
                {
                    return s.value;
                }
            }
            return null;
        }

        /// <summary>
        /// A stored empty string is returned as it is; defval is used only when the name is absent.
        /// </summary>
        public string getSetting(string name, string defval)
        {
            foreach (setting s in this)
            {
                if (s.name == name)
                {
                    return s.value;
                }
            }
            return defval;
        }

        /// <summary>
        /// Updates the first entry with a matching name or appends a new one, and saves the file
        /// after either path.
        /// </summary>
        public void setSetting(string name, string value)
        {
            foreach (setting s in this)
            {
                if (s.name == name)
                {
                    s.value = value;
                    Save();
                    return;
                }
            }

            this.Add(new setting(name, value));
            Save();
        }
    }

}
