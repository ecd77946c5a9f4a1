/*
 * Drives the app's pages through the Phone helpers. start() opens the app with a clean store
 * unless keep: true is passed, run() plays a script of taps, typing, swipes and back presses and
 * returns the screen as text, and num() picks the #number of an element in that text so taps don't
 * rest on fixed positions. Each test asserts on that text and on App's settings, lists and licence
 * state. Setting "sew" to six days ago is how these tests make the trial lapse, since five days
 * still pass.
 */
using System;
using System.Text.RegularExpressions;
using SMSmachine;
using Xunit;
using static SMSmachine.Tests.Phone;

namespace SMSmachine.Tests
{
    public class PagesTests
    {
        [Fact]
        public void settings_are_saved_followed_and_shown_again_and_the_trial_fixes_the_signature()
        {
            start();
            // The date option is tapped by its own text, today's date in the MMM-dd-yyyy form, and
            // the assertions below show that choice is saved as dateFormat "2".
            string date = DateTime.Now.ToString("MMM-dd-yyyy"), s = run("tap settings");
            // num takes the #number of the panel that follows the cboDate label, so the script
            // opens that picker before choosing the date. Ticking "use location" is why saving
            // lands on the location notice.
            s = run("tap " + num(s, "<StackPanel>", "cboDate:") + "\ntap " + date + "\ntap \"use location\"\ntype txtSign Sig\ntap save");
            Assert.Contains("== location", s);
            Assert.True(App.USELOC);
            Assert.Equal("2", App.settings.getSetting("dateFormat"));
            // Ticking "Do not show again" before OK dismisses the notice, so reopening settings
            // goes straight to the page and shows the stored choices again.
            s = run("tap \"Do not show again\"\ntap OK\ntap settings");
            Assert.Matches("cboDate:\n.*<StackPanel>\n *" + date, s);
            Assert.Contains("[x] use location", s);
            Assert.Contains("txtSign: \"Sig\"", s);

            // Six days after the first use the trial has lapsed, so the signature falls back to
            // the fixed text and is read-only, and its link leads to the trial page.
            App.settings.setSetting("sew", daysAgo(6));
            s = run("back\ntap settings");
            Assert.Contains("txtSign: \"Sent from WP7 using SMSmachine\" (read-only)", s);
            Assert.Contains("== trial", run("tap \"get the full version to edit the signature\""));
        }

        [Fact]
        public void about_shows_version_and_edition_and_opens_its_tasks()
        {
            start();
            string s = run("tap about");
            Assert.Contains("version 1.5.0.0", s);
            Assert.Contains("full (trial)", s);
            // Each about link hands off to a phone task, which the host reports as a line of text
            // instead of leaving the app.
            Assert.Contains("email composer: to mail@smsapp.example, subject About SMS Machine version 1.5.0.0", run("tap contact"));
            Assert.Contains("web browser: http://smsapp.example/smsmachine/versions.aspx", run("tap \"version history\""));
            Assert.Contains("marketplace: search Sample Software Studio", run("tap \"more apps\""));
            Assert.Contains("web browser: http://www.facebook.com/sharer.php", run("tap share"));
            Assert.Contains("marketplace: review this app", run("tap \"rate this app\""));
            Assert.Contains("== trial", run("tap \"get the full version\""));
        }

        [Fact]
        public void trial_page_offers_the_store_the_sale_paypal_and_subscribing()
        {
            start();
            string s = run("tap about\ntap \"get the full version\"");
            // Both the store price and the lower sale price are shown. An address without an @
            // gives no message box, a valid one gives a confirmation box, and following PayPal
            // leaves the "cil" setting empty.
            Assert.Contains("$1.99", s);
            Assert.Contains("$1.90", s);
            Assert.Contains("marketplace: buy this app", run("tap \"VISIT STORE\""));
            Assert.DoesNotContain("message box", run("type mail abc\ntap SUBSCRIBE"));
            Assert.Contains("message box: [true] ", run("type mail a@b.c\ntap SUBSCRIBE"));
            s = run("tap PayPal");
            Assert.Contains("browser: https://www.paypal.com/", s);
            Assert.Contains("url: \"https://www.paypal.com/", s);
            Assert.Equal("", App.settings.getSetting("cil"));
            Assert.Contains("== about", run("tap \"Continue Free Trial\""));
        }

        [Fact]
        public void an_expired_trial_sends_to_the_trial_page_instead_of_the_composer()
        {
            start();
            App.settings.setSetting("sew", daysAgo(6));
            // With the trial lapsed, tapping a template goes to the trial page and no SMS is
            // composed.
            string s = run("swipe\ntap \"Check my balance\"");
            Assert.Contains("== trial", s);
            Assert.DoesNotContain("SMS composer", s);
        }

        [Fact]
        public void location_notice_shows_until_ticked_and_back_on_it_ends_the_app()
        {
            start();
            // useLoc alone brings up the location notice on each start and on each return to the
            // start page, until "Do not show again" is ticked. Clearing "warned" makes it show
            // again, and back from the notice closes the app rather than reaching the start page.
            App.settings.setSetting("useLoc", "1");
            Assert.Contains("== location", start(keep: true));
            Assert.Contains("== location", run("tap OK\ntap about\nback"));
            Assert.Contains("== MainPage", run("tap \"Do not show again\"\ntap OK\ntap about\nback"));
            App.settings.setSetting("warned", "");
            start(keep: true);
            Assert.Contains("(the app has closed)", run("back"));
        }

        [Fact]
        public void back_closes_the_overlays_in_order_then_leaves()
        {
            start();
            App.settings.setSetting("useLoc", "1");
            App.settings.setSetting("warned", "1");
            // With location on and the notice already dismissed, a template with a location
            // variable (varType 5) is added so the send panel's GPS wait can be opened at the end.
            add("Here", "I am at (where)", new MainPage._var { varname = "where", varType = 5 });
            string s = start(keep: true);
            s = run("tap \"edit / delete templates\"");
            s = run("tap " + num(s, "[roundButton]"));
            s = run("tap " + num(s, "\"text\" (read-only)"));
            Assert.Contains("current date", s);
            // Each overlay opened from the editor (the variable type menu, the icon picker, the
            // picklist dialog) is closed by one back press, innermost first. Further backs close
            // the editor, the edit list and the GPS wait before back finally ends the app.
            s = run("back");
            Assert.DoesNotContain("current date", s);
            s = run("tap " + num(s, "<Rectangle>"));
            Assert.Contains("<Image 0>", s);
            s = run("back");
            Assert.DoesNotContain("<Image 0>", s);
            s = run("tap " + num(s, "\"text\" (read-only)") + "\ntap picklist");
            Assert.Contains("Enter the list of options", s);
            s = run("back");
            Assert.DoesNotContain("Enter the list of options", s);
            Assert.Contains("Friendly name", s);
            Assert.DoesNotContain("Friendly name", run("back"));
            Assert.Contains("[roundButton]", run("tap \"edit / delete templates\""));
            Assert.DoesNotContain("[roundButton]", run("back"));
            Assert.Contains("GPS data unavailable. Retrying...", run("tap Here"));
            Assert.DoesNotContain("Getting your location...", run("back"));
            Assert.Contains("(the app has closed)", run("back"));
        }

        [Fact]
        public void return_to_the_start_page_keeps_the_open_editor_or_send_panel()
        {
            start();
            // answer is what the contact picker returns. Picking appends it to the number box
            // after a semicolon and a new line.
            answer = "5550177";
            string s = run("tap \"Call you back\"\ntap edit\ntap sms\ntap \"pick a contact\"");
            Assert.Contains("sms: \"5550100123;\n5550177\"", s);
            Assert.Contains("cmd: \"Hey (Name)", s);

            start();
            s = run("tap \"edit / delete templates\"");
            // The editor opened from the edit list must survive a visit to about and back.
            s = run("tap " + num(s, "[roundButton]") + "\ntap about\nback");
            Assert.Contains("name: \"Call you back\"", s);

            start();
            // With the trial lapsed, sending goes to the trial page, and back returns to the send
            // panel, still open with its sendTxtName box.
            App.settings.setSetting("sew", daysAgo(6));
            s = run("tap \"Call you back\"\ntap send\nback");
            Assert.Contains("sendTxtName", s);
        }
    }
}
