/*
 * Exposes one shared AppResources instance through the instance property app, so bindings can
 * reach the localized strings.
 */
using SMSmachine.locals;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SMSmachine.locals
{
    public class localization
    {
        private static AppResources localizedresources = new AppResources();
        public AppResources app { get { return localizedresources; } }
    }
}
