/*
 * Drives sending and editing through the phone host as a user would. SendingTests covers the
 * seeded start data, filling a template's variables into the SMS composer, and the location
 * variable, which needs a fix and a shortened map link fetched over the network. EditingTests
 * covers creating, editing and deleting templates and adding or deleting categories. Each test
 * starts clean with start() and sets settings or data directly through App where screens would be
 * slow to reach. It then uses start(keep: true) to show the change was stored and not only held in
 * memory.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using SMSmachine;
using Xunit;
using static SMSmachine.Tests.Phone;

namespace SMSmachine.Tests
{
    /// <summary>Driven through the host as a user would.</summary>
    public class SendingTests
    {
        [Fact]
        public void start_seeds_categories_and_templates_once_and_asks_the_services()
        {
            // A clean start seeds the categories and four templates and asks the services, which
            // set the sale price and leave "cil" empty. Each page holds one category, and an empty
            // last page offers a new one with new still disabled.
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

            // A second start on kept data must not seed again, so the counts stay at four
            // templates and two categories.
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
            // Typed values replace (Name) and (Time to call), and the signature follows the body
            // after a blank line.
            string s = run("tap \"Call you back\"\ntype sendTxtName Ann\ntype \"sendTxtTime to call\" 5pm\ntap send");
            Assert.Contains("SMS composer: to 5550100123\nHey Ann, I'm busy right now - will call you back at 5pm\n\nBob", s);

            s = run("back\ntap \"Arriving home...\"");
            // The picklist variable is set by opening its panel and tapping an option.
            s = run("tap " + num(s, "<StackPanel>") + "\ntap \"1 hour\"\ntap send");
            Assert.Contains("to 555010045\nHoney, I'm arriving home in 1 hour", s);

            Assert.Contains("to 33456\nBALANCE", run("back\nswipe\ntap \"Check my balance\""));

            // timeFormat 3 and dateFormat 2 make varType 3 print the time as hh:mm:ss and varType
            // 4 print the date as a month abbreviation, day and year, as the regex expects.
            App.settings.setSetting("timeFormat", "3");
            App.settings.setSetting("dateFormat", "2");
            add("Stamp", "at (t) on (d)", new MainPage._var { varname = "t", varType = 3 }, new MainPage._var { varname = "d", varType = 4 });
            s = start(keep: true);
            Assert.Matches(@"to 555\nat \d\d:\d\d:\d\d on [A-Z][a-z]{2}-\d\d-\d{4}", run("tap Stamp"));
        }

        [Fact]
        public void location_becomes_a_short_link_to_the_map_or_waits_for_a_fix()
        {
            start();
            App.settings.setSetting("useLoc", "1");
            App.settings.setSetting("warned", "1");
            App.settings.setSetting("geo", "1");
            add("Here", "I am at (where)", new MainPage._var { varname = "where", varType = 5 });
            // 47.6205,-122.3493 prints as 47°37'13.8", rounded to 14", N, and 122°20'57.48",
            // rounded to 57", W.
            start(keep: true, location: "47.6205,-122.3493");
            string s = run("tap Here");
            Match m = Regex.Match(s, @"I am at (http://\S+) \[47°37'14""N, 122°20'57""W\]");
            Assert.True(m.Success, s);
            // Redirects are not followed, so the short link's Location header, the map address,
            // can be read directly.
            var web = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });
            string map = web.Send(new HttpRequestMessage(HttpMethod.Get, m.Groups[1].Value)).Headers.Location.ToString();
            Assert.StartsWith("http://maps.google.com/maps/api/staticmap?center=47.6205,-122.3493&zoom=16", map);
            Assert.Contains("maptype=roadmap", map);

            var proxy = WebRequest.DefaultWebProxy;
            // An unreachable proxy makes shortening fail, which leaves the link empty but keeps
            // the coordinates. The proxy is put back before asserting, so a failure here can't
            // leave it set for other tests.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            start(keep: true, location: "47.6205,-122.3493");
            s = run("tap Here");
            WebRequest.DefaultWebProxy = proxy;
            Assert.Contains("I am at  [47°37'14\"N, 122°20'57\"W]", s);

            // Without a location the send panel keeps waiting for a fix, and back closes the wait.
            start(keep: true);
            s = run("tap Here");
            Assert.Contains("GPS data unavailable. Retrying...", s);
            Assert.DoesNotContain("Getting your location...", run("back"));
        }
    }
}
namespace SMSmachine.Tests
{
    public class EditingTests
    {
        [Fact]
        public void new_template_takes_its_fields_variables_and_icon_and_is_kept()
        {
            start();
            // Saving with an empty name and body is refused with a message box. Typing shows the
            // "hide SIP" button in the app bar.
            Assert.Contains("message box: Complete the friendly name and SMS body.", run("tap new\ntap save"));
            Assert.Matches(@"app bar: #\d+ \[hide SIP\]\n", run("type name Late"));
            // answer is the number the contact picker returns for the SMS box.
            answer = "5550142";
            run("tap sms\ntap \"pick a contact\"");
            string s = run("type cmd \"Late, at (where) by (when)\"\ntap \"hide SIP\"");
            // The "when" variable becomes a picklist of two options. where stays varType 1 and
            // when becomes 2, as read back below.
            s = run("tap " + num(s, "\"text\" (read-only)", "\"when\"") + "\ntap picklist\ntype dlgResult \"5 min,10 min\"\ntap ok");
            // Choosing "Bank ops." sets bankID 1, and tapping image 42 in the icon picker sets
            // icon 42.
            s = run("tap " + num(s, "<StackPanel>") + "\ntap \"Bank ops.\"");
            s = run("tap " + num(s, "<Rectangle>"));
            s = run("tap " + num(s, "<Image 42>") + "\ntap save");

            start(keep: true);
            Assert.Contains("Late", run("swipe"));
            MainPage._SMSCMD c = App.CMDS.Single(x => x.name == "Late");
            Assert.Equal(new object[] { 1, "5550142", "Late, at (where) by (when)", 42 }, new object[] { c.bankID, c.SMS, c.CMD, c.icon });
            Assert.Equal("where:1 when:2:5 min,10 min", string.Join(" ", c.PARAMS.Select(p => p.varname + ":" + p.varType + (p.options == "" ? "" : ":" + p.options))));
        }

        [Fact]
        public void edit_renames_and_deletes_variables_in_the_body()
        {
            start();
            string s = run("tap \"edit / delete templates\"");
            s = run("tap " + num(s, "[roundButton]"));
            Assert.Contains("cmd: \"Hey (Name), I'm busy right now - will call you back at (Time to call)\"", s);
            // Typing over the Name box renames (Name) in the body at once.
            s = run("type " + num(s, "text box: \"Name\"") + " Who");
            Assert.Contains("cmd: \"Hey (Who), I'm busy right now - will call you back at (Time to call)\"", s);
            // The round button beside "Time to call" deletes that variable. This takes (Time to
            // call) out of the body and leaves the blanks around it, as the saved text shows.
            s = run("tap " + num(s, "[roundButton]", "\"Time to call\"") + "\ntap \"hide SIP\"\ntype name \"Call back\"\ntap \"hide SIP\"\ntap save");

            start(keep: true);
            MainPage._SMSCMD c = App.CMDS.Single(x => x.ID == 0);
            Assert.Equal("Call back: Hey (Who), I'm busy right now - will call you back at  ", c.name + ": " + c.CMD);
            Assert.Equal("Who", c.PARAMS.Single().varname);
        }

        [Fact]
        public void delete_removes_the_template()
        {
            start();
            string s = run("tap \"edit / delete templates\"");
            // The regex takes the second round button on the "Arriving home..." row, the one that
            // deletes.
            s = run("tap " + Regex.Match(s, @"Arriving home\.\.\.\n.*\[roundButton\]\n\s*(#\d+) \[roundButton\]").Groups[1].Value);
            Assert.DoesNotContain("Arriving home...", s);
            start(keep: true);
            Assert.DoesNotContain(App.CMDS, x => x.name == "Arriving home...");
            Assert.Equal(3, App.CMDS.Count);
        }

        [Fact]
        public void categories_are_added_and_deleted_only_when_unused()
        {
            start();
            string s = run("tap categories\ntap new");
            // The new row's name and number boxes are both empty text boxes, told apart by num
            // through the text near them.
            s = run("type " + num(s, "text box: \"\"", "123-BANK") + " Family");
            s = run("type " + num(s, "text box: \"\"", "Family") + " 5550199\ntap \"hide SIP\"\ntap save\nswipe\nswipe");
            Assert.Contains("« Family »", s);
            Assert.Equal("5550199", App.Banks.Single(b => b.name == "Family").SMS);

            s = run("tap categories");
            // A category that still has templates can't be deleted: the app only warns. With no
            // box ticked, delete is disabled.
            s = run("tap " + num(s, "[ ]") + "\ntap delete");
            Assert.Contains("message box: Some of the categories have SMS templates associated, you need to remove them first.", s);
            s = run("tap " + num(s, "[ ]", "Misc.") + "\ntap " + num(s, "[ ]", "Bank ops."));
            Assert.Contains("[delete] (disabled)", s);
            // The warning still comes for the used categories, but Family, which has no templates,
            // is gone.
            s = run("tap " + num(s, "[x]") + "\ntap delete");
            Assert.Contains("message box: Some of the categories", s);
            Assert.DoesNotContain("Family", s);
            // A new row left with back is dropped, so two rows remain, and saving stores two
            // categories, read back through a new _Banks.
            s = run("tap new\nback");
            Assert.Equal(2, s.Split("item:").Length - 1);
            run("tap save");
            Assert.Equal(2, new _Banks().Count);

            // A directory put in place of banks.xml makes saving fail, which shows a message box.
            // It is removed before asserting so later tests can write the file.
            var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            run("tap categories");
            store.DeleteFile("banks.xml");
            store.CreateDirectory("banks.xml");
            s = run("tap save");
            store.DeleteDirectory("banks.xml");
            Assert.Contains("message box: ", s);
        }
    }
}
