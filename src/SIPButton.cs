/*
 * While an editable TextBox or PasswordBox has focus, the page's application bar is replaced by a
 * single button that hides the keyboard. When focus moves elsewhere, the original bar comes back.
 * The constructor hooks the page's GotFocus event. page_GotFocus keeps the bar's visibility, menu
 * state and buttons in fields between the two changes, and SIPshown makes sure each change is
 * applied once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace SMSmachine
{
public class SIPButton
{
    private ApplicationBarIconButton SIPbtn;
    private List<ApplicationBarIconButton> tempBarbtns;
    private bool SIPshown;
    private bool hadAPPbar;
    private bool hadMenu;

    private PhoneApplicationPage P;
    private IApplicationBar A;

    public SIPButton(PhoneApplicationPage pageHost, IApplicationBar appBar)
    {
        A = appBar;
        P = pageHost;
        P.GotFocus += page_GotFocus;

        this.SIPbtn = new ApplicationBarIconButton();
        SIPbtn.IconUri = new Uri("icons/appbar.download.rest.png", UriKind.Relative);
        SIPbtn.Text = "hide SIP";
        // Moving focus to the page takes it away from the text box. That hides the on-screen
        // keyboard and, through page_GotFocus, restores the bar.
        SIPbtn.Click += delegate(object s, EventArgs a) { P.Focus();  };
    }

    void page_GotFocus(object sender, RoutedEventArgs e)
    {
        // The types are compared exactly, so subclasses of TextBox or PasswordBox do not count as
        // text boxes here.
        bool isTextBox = e.OriginalSource.GetType() == typeof(TextBox) || e.OriginalSource.GetType() == typeof(PasswordBox);

        // Read-only text boxes show no keyboard, so they fall through to the restore branch like
        // any other focus target.
        if (isTextBox && !(e.OriginalSource is TextBox && ((TextBox)e.OriginalSource).IsReadOnly))
        {
            if (!SIPshown)
            {
                // The bar's earlier visibility and menu state are kept so they can be restored. The
                // bar is forced visible so the hide button can be seen.
                hadAPPbar = A.IsVisible;
                hadMenu = A.IsMenuEnabled;
                A.IsVisible = true;
                A.IsMenuEnabled = false;
                tempBarbtns = new List<ApplicationBarIconButton>();
                // Buttons are removed from the end and inserted at the front, so tempBarbtns keeps
                // the bar's original order.
                for (int i = A.Buttons.Count - 1; i >= 0; i--)
                {
                    tempBarbtns.Insert(0, (ApplicationBarIconButton)A.Buttons[i]);
                    A.Buttons.RemoveAt(i);
                }
                A.Buttons.Add(SIPbtn);
                SIPshown = true;
            }
        }
        else
        {
            if (SIPshown)
            {
                A.IsVisible = hadAPPbar;
                A.IsMenuEnabled = hadMenu;
                // tempBarbtns is read here only when SIPshown is true, and by then the show branch
                // has filled it.
                A.Buttons.Clear();
                foreach (ApplicationBarIconButton AB in tempBarbtns) A.Buttons.Add(AB);
                SIPshown = false;
            }
        }
    }
}
}
