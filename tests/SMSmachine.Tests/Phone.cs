using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using SMSmachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMSmachine.Tests
{
    /// <summary>Starts the app as the host does, on fresh storage, and plays the user through the host.</summary>
    public static class Phone
    {
        public static readonly int shortener;
        public static string answer = "";

        static Phone()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "smsmachine-tests-" + Environment.ProcessId));
            shortener = Shortener.Shortener.start(0);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + shortener);
        }

        /// <summary>A fresh install (or, with keep, the same storage again), started.</summary>
        public static string start(bool keep = false, string location = null)
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!keep) foreach (string f in store.GetFileNames()) store.DeleteFile(f);
            Environment.SetEnvironmentVariable("PHONE_LOCATION", location);
            Microsoft.Phone.Marketplace.LicenseInformation.trial = true;
            App.settings = new settings();
            App.CMDS = new MainPage._SMSCMDS();
            App.Banks = new _Banks();
            App.reloadMain = false;
            App.PPenabled = false;
            App.SalePrice = "";
            string s = PhoneHost.Program.start();
            Host.ask = () => answer;
            return s;
        }

        /// <summary>A template stored as the app stores one, in the first category.</summary>
        public static void add(string name, string body, params MainPage._var[] vars)
        {
            App.CMDS.AddCMD(new MainPage._SMSCMD(name, 0, body, 1, "555", new System.Collections.ObjectModel.ObservableCollection<MainPage._var>(vars)));
        }

        /// <summary>The stored first use, days ago.</summary>
        public static string daysAgo(int days)
        {
            return (DateTime.Today.AddDays(-days) - new DateTime(2010, 1, 1)).Ticks.ToString();
        }

        /// <summary>The "#n" of the first shown line that holds the text (after the line that holds after).</summary>
        public static string num(string screen, string text, string after = "")
        {
            var lines = screen.Split('\n').SkipWhile(l => !l.Contains(after));
            return lines.First(l => l.Contains(text)).Trim().Split(' ')[0];
        }

        /// <summary>Runs the host's commands, one a line; gives what the last one printed.</summary>
        public static string run(string commands)
        {
            string s = "";
            foreach (string line in commands.Split('\n')) s = PhoneHost.Program.run(line);
            return s;
        }
    }
}
