using System;
using System.Linq;
using System.Windows;
using SMSmachine;
using Xunit;

namespace SMSmachine.Tests
{
    public class JobsTests
    {
        [Fact]
        public void start_seeds_categories_and_templates_once_and_asks_the_services()
        {
            string s = Phone.start();
            Assert.Contains("« Misc. »", s);
            Assert.Contains("Call you back", s);
            Assert.Contains("Arriving home...", s);
            Assert.Equal("1.99", App.SalePrice);
            Assert.Equal("", App.settings.getSetting("cil"));
            s = Phone.run("swipe");
            Assert.Contains("Transfer money", s);
            Assert.Contains("Check my balance", s);
            s = Phone.run("swipe");
            Assert.Contains("Tap to create a new category...", s);
            Assert.Contains("[new] (disabled)", s);

            Phone.start(keep: true);
            Assert.Equal(4, App.CMDS.Count);
            Assert.Equal(2, App.Banks.Count);
            Assert.Contains("(the app has closed)", Phone.run("back"));
        }
    }
}
