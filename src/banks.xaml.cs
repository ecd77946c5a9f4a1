/*
 * Page for editing the bank list. A _Banks instance loaded from storage is bound to the list once
 * the page loads, and an app bar button appends blank entries. newBank tracks the last entry added
 * so that it can be dropped on cancel or back while still empty. save writes the file, hands the
 * collection to App.Banks and sets App.reloadMain. Flagged banks are deleted only when no App.CMDS
 * entry refers to their ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SMSmachine.locals;

namespace SMSmachine
{
    public partial class funds : PhoneApplicationPage
    {
        _Banks banks = new _Banks();
        _Bank newBank;
        public funds()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(funds_Loaded);
            SIPButton sip = new SIPButton(this, ApplicationBar);
        }

        void funds_Loaded(object sender, RoutedEventArgs e)
        {
            list.ItemsSource = banks;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            banks.Save();
            this.NavigationService.GoBack();
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // The new ID is one above the largest existing ID, so IDs 1, 4 and 2 give 5, and an
            // empty list gives 1.
            int ID = (banks.Count > 0 ? banks.Max(x => x.ID) : 0) + 1;
            newBank = new _Bank(ID, "", "");
            banks.AddBank(newBank);
        }

        // Make sure the new template would not accidentally be saved.
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the back press keeps the page open after discarding the blank entry; a
            // second press, with newBank now null, navigates normally.
            if (newBank != null && newBank.name == "" && newBank.SMS == "")
            {
                banks.Remove(newBank);
                newBank = null;
                e.Cancel = true;
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            // Nothing is saved here, so any edits made on this page are discarded from storage
            // when leaving.
            if (newBank != null && newBank.name == "" && newBank.SMS == "")
            {
                banks.Remove(newBank);
            }
            this.NavigationService.GoBack();
        }

        private void save_Click(object sender, EventArgs e)
        {
            banks.Save();
            App.Banks = banks;
            App.reloadMain = true;
            this.NavigationService.GoBack();
        }

        private void checkDel_Click(object sender, RoutedEventArgs e)
        {
            // Delete, the third app bar button, is enabled only when at least one bank but not
            // every bank is flagged: 2 of 5 flagged enables it, and 5 of 5 disables it.
            int count = banks.Count(x => x.delFlag);
            ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().ToList()[2].IsEnabled =
                    count > 0 && count < banks.Count;
        }

        private void delete_Click(object sender, EventArgs e)
        {
            var msg = false;
            // Walks backwards so RemoveAt does not shift indexes that are still to be visited.
            for (int i = banks.Count - 1; i > -1; i--)
            {
                if (banks[i].delFlag)
                {
                    // Banks whose ID is still used as a bankID in App.CMDS are kept with their
                    // flag set, and a single message is shown after the loop.
                    if (App.CMDS.Count(x => x.bankID == banks[i].ID) == 0)
                    {
                        banks.RemoveAt(i);
                    }
                    else {
                        msg = true;
                    }
                }
            }
            if (msg)
            {
                MessageBox.Show("Some of the categories have SMS templates associated, you need to remove them first.");
            }
            ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().ToList()[2].IsEnabled = false;
        }
    }
}
