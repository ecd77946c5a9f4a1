/*
 * Checks the rules the pages rest on: how variable names are read out of a template body, how GPS
 * degrees are printed, how the five day trial is counted, and that settings and templates read
 * back the same after a reload from storage.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SMSmachine;
using Xunit;
using static SMSmachine.Tests.Phone;

namespace SMSmachine.Tests
{
    /// <summary>The rules that sending and editing rest on.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Hiding the keyboard and cancelling first leave any open editor, so each call starts a
        /// new template. The regex takes the text box after each "item:" line, which holds one
        /// variable name.
        /// </summary>
        static string variables(string body)
        {
            string s = run("tap \"hide SIP\"\ntap cancel\ntap new\ntype cmd \"" + body + "\"");
            return string.Join(",", Regex.Matches(s, "item:\n *#\\d+ text box: \"([^\"]*)\"").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void body_parsing_takes_each_name_once_and_stops_at_empty_unclosed_or_nested_parentheses()
        {
            start();
            // (a) twice yields one a, and the empty () ends the scan, so (c) is never read.
            Assert.Equal("a,b", variables("(a) and (a), (b) () (c)"));
            // The unclosed "(y" ends the scan after x.
            Assert.Equal("x", variables("(x) (y"));
            // A ( inside a name gives up on the whole body, so even the later (r) is lost.
            Assert.Equal("", variables("(p(q)) (r)"));
        }

        [Fact]
        public void degrees_become_degrees_minutes_seconds_with_carries_and_hemispheres()
        {
            // 12.99999 gives 59.9994 minutes and 59.964 seconds, which rounds to 60 and carries
            // into a minute and then a degree. -12.516666 gives 59.9976 seconds, which carries to
            // 31'. The sign only picks S or W. 151.21 gives 12.6 minutes, so 12' and 36".
            Assert.Equal("13°00'00\"N", GPS.DDtoDMS(12.99999, true));
            Assert.Equal("12°31'00\"S", GPS.DDtoDMS(-12.516666, true));
            Assert.Equal("0°15'00\"W", GPS.DDtoDMS(-0.25, false));
            Assert.Equal("151°12'36\"E", GPS.DDtoDMS(151.21, false));
        }

        [Fact]
        public void trial_counts_five_days_from_the_first_use_and_a_store_licence_lifts_it()
        {
            start();
            Assert.Null(App.settings.getSetting("sew"));
            // The first canUse stamps "sew" with today. Five days later it still passes, six
            // fails, and a licence that is not a trial passes regardless.
            Assert.True(lic.canUse());
            Assert.Equal(daysAgo(0), App.settings.getSetting("sew"));
            App.settings.setSetting("sew", daysAgo(5));
            Assert.True(lic.canUse());
            App.settings.setSetting("sew", daysAgo(6));
            Assert.False(lic.canUse());
            Microsoft.Phone.Marketplace.LicenseInformation.trial = false;
            Assert.True(lic.canUse());
            // The static trial flag is set back so later tests start as a trial.
            Microsoft.Phone.Marketplace.LicenseInformation.trial = true;
        }

        [Fact]
        public void settings_and_templates_read_back_after_a_reload()
        {
            start();
            // Setting a name twice keeps a single entry with the last value, read back through a
            // new settings list.
            App.settings.setSetting("signature", "a");
            App.settings.setSetting("signature", "b");
            Assert.Equal("b", new settings().Single(x => x.name == "signature").value);

            // After ID 1 is deleted, the added template takes 4 rather than the freed ID. A
            // freshly read list matches the one in memory, picklist options included.
            App.CMDS.delCMD(App.CMDS.getCMD(1));
            add("New", "x");
            MainPage._SMSCMDS read = new MainPage._SMSCMDS();
            Assert.Equal(new[] { 0, 2, 3, 4 }, read.Select(x => x.ID));
            Assert.Equal(App.CMDS.getCMD(2).info.ToString(), read.getCMD(2).info.ToString());
            Assert.Equal("My account,Account3534", read.getCMD(2).PARAMS[1].options);
        }
    }
}
