using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using SMSmachine;
using Xunit;
using static SMSmachine.Tests.Phone;

namespace SMSmachine.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, driven through the host as a user would.</summary>
    public class JobsTests
    {
        static void add(string name, string body, params MainPage._var[] vars)
        {
            App.CMDS.AddCMD(new MainPage._SMSCMD(name, 0, body, 1, "555", new ObservableCollection<MainPage._var>(vars)));
        }

        [Fact]
        public void start_seeds_categories_and_templates_once_and_asks_the_services()
        {
            string s = start();
            Assert.Contains("« Misc. »", s);
            Assert.Contains("Call you back", s);
            Assert.Contains("Arriving home...", s);
            Assert.Equal("1.99", App.SalePrice);
            Assert.Equal("", App.settings.getSetting("cil"));
            s = run("swipe");
            Assert.Contains("Transfer money", s);
            Assert.Contains("Check my balance", s);
            s = run("swipe");
            Assert.Contains("Tap to create a new category...", s);
            Assert.Contains("[new] (disabled)", s);

            start(keep: true);
            Assert.Equal(4, App.CMDS.Count);
            Assert.Equal(2, App.Banks.Count);
            Assert.Contains("(the app has closed)", run("back"));
        }

        [Fact]
        public void send_fills_the_variables_and_adds_the_signature()
        {
            start();
            App.settings.setSetting("signature", "Bob");
            string s = run("tap \"Call you back\"\ntype sendTxtName Ann\ntype \"sendTxtTime to call\" 5pm\ntap send");
            Assert.Contains("SMS composer: to 5550100123\nHey Ann, I'm busy right now - will call you back at 5pm\n\nBob", s);

            s = run("back\ntap \"Arriving home...\"");
            s = run("tap " + num(s, "<StackPanel>") + "\ntap \"1 hour\"\ntap send");
            Assert.Contains("to 555010045\nHoney, I'm arriving home in 1 hour", s);

            Assert.Contains("to 33456\nBALANCE", run("back\nswipe\ntap \"Check my balance\""));

            App.settings.setSetting("timeFormat", "3");
            App.settings.setSetting("dateFormat", "2");
            add("Stamp", "at (t) on (d)", new MainPage._var { varname = "t", varType = 3 }, new MainPage._var { varname = "d", varType = 4 });
            s = start(keep: true);
            Assert.Matches(@"to 555\nat \d\d:\d\d:\d\d on [A-Z][a-z]{2}-\d\d-\d{4}", run("tap Stamp"));
        }

        [Fact]
        public async System.Threading.Tasks.Task location_becomes_a_short_link_to_the_map_or_waits_for_a_fix()
        {
            start();
            App.settings.setSetting("useLoc", "1");
            App.settings.setSetting("warned", "1");
            App.settings.setSetting("geo", "1");
            add("Here", "I am at (where)", new MainPage._var { varname = "where", varType = 5 });
            start(keep: true, location: "47.6205,-122.3493");
            string s = run("tap Here");
            Match m = Regex.Match(s, @"I am at (http://\S+) \[47°37'14""N, 122°20'57""W\]");
            Assert.True(m.Success, s);
            var web = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });
            string map = (await web.GetAsync(m.Groups[1].Value)).Headers.Location.ToString();
            Assert.StartsWith("http://maps.google.com/maps/api/staticmap?center=47.6205,-122.3493&zoom=16", map);
            Assert.Contains("maptype=roadmap", map);

            start(keep: true);
            s = run("tap Here");
            Assert.Contains("GPS data unavailable. Retrying...", s);
            Assert.DoesNotContain("Getting your location...", run("back"));
        }
    }
}
