/*
 * Implements a drop-down picker as a user control. Items, each with an optional image, text and a
 * numeric value, live in ITEMS, which is bound to the inner list, and the selection can be read or
 * set by index, text or value. Pressing the header records its vertical position and opens a popup
 * sized to the item count, shifted upward when it would run past the bottom. Losing focus on btn
 * closes the popup and raises comboClosed, and picking an item copies its text and image into the
 * header.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace SMSmachine
{
    public partial class ComboBox : UserControl
    {
        /// <summary>
        /// Raised only from hide, and only when the popup was open just before; the sender is this
        /// control and the event args are null.
        /// </summary>
        public event EventHandler comboClosed;

        public class _ITEMS
        {
            public ImageSource img { get; set; }
            public string text { get; set; }
            public double value { get; set; }
        }
        /// <summary>
        /// Created in the constructor and set as the list's ItemsSource, so an index into ITEMS
        /// matches list.SelectedIndex, and collection changes reach the list through its
        /// notifications.
        /// </summary>
        public ObservableCollection<_ITEMS> ITEMS;
        /// <summary>
        /// Window Y of the header panel, captured on every press and used by show to work out the
        /// room left below it.
        /// </summary>
        private double originalTop;
        /// <summary>
        /// Checked before show and set false on selection; no shown code sets it true.
        /// </summary>
        private bool open = false;
        public bool textAllowed = true;
        /// <summary>
        /// Row height in pixels used by show to size the popup, which always reserves one row
        /// beyond the item count.
        /// </summary>
        public int itemHeight = 50;
        public Boolean forceUP { get; set; }

        public ComboBox()
        {
            InitializeComponent();
            ITEMS = new ObservableCollection<_ITEMS>();
            list.ItemsSource = ITEMS;
        }

        public string tag
        {
            get
            {
                return (String)title.Tag;
            }
            set
            {
                title.Tag = value;
            }
        }

        public string selectedItem
        {
            get
            {
                // Requires a selection: with SelectedIndex at -1 the indexer throws.
                return ITEMS[list.SelectedIndex].text;
            }
            set
            {
                // Selects the first item whose text matches exactly; if none matches, the current
                // selection is left unchanged.
                for (int i = 0; i < list.Items.Count; i++)
                {
                    if (ITEMS[i].text == value)
                    {
                        list.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        public int selectedIndex
        {
            get
            {
                return list.SelectedIndex;
            }
            set
            {
                list.SelectedIndex = value;
            }
        }

        public double selectedValue
        {
            get
            {
                return ITEMS[list.SelectedIndex].value;
            }
            set
            {
                for (int i = 0; i < ITEMS.Count; i++)
                {
                    // Uses exact double equality, and the first match wins.
                    if (ITEMS[i].value == value)
                    {
                        list.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        public void addItem(string text, double value)
        {
            ITEMS.Add(new _ITEMS() { img = null, text = text, value = value });
        }

        public void addItem(ImageSource img, string text, double value)
        {
            ITEMS.Add(new _ITEMS() { img = img, text = text, value = value });
        }

        public void Clear()
        {
            // Closes the popup before emptying the list, so comboClosed fires while the items
            // still exist.
            hide();
            ITEMS.Clear();
        }

        private void hide()
        {
            // Remembers the previous state so that closing a popup that is already closed raises
            // no event.
            Boolean b = pop.IsOpen;
            pop.IsOpen = false;
            if (b && comboClosed != null)
                comboClosed(this, null);
        }

        private void show()
        {
            grid.Width = this.Width;
            pop.IsOpen = true;
            // Example: with originalTop 500, topSpace is 228, and 10 items at 50 need min(688,
            // 550) = 550, so spaceNeed is 322 and the popup moves up 322 pixels; with originalTop
            // 100, spaceNeed is negative and is clamped to 0.
            double topSpace = 728 - originalTop;
            double spaceNeed = Math.Min(688, itemHeight * (ITEMS.Count + 1)) - topSpace;
            if (spaceNeed < 0) spaceNeed = 0;
            pop.Margin = new Thickness(pop.Margin.Left, -spaceNeed, 0, 0);
            grid.Height = Math.Min(688, itemHeight * (ITEMS.Count + 1));
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing ITEMS or the selection fires this handler with -1; skipping that case keeps
            // the header text as it was.
            if (selectedIndex > -1)
            {
                title.Text = selectedItem;
                img.Source = ITEMS[list.SelectedIndex].img;
                // Only ever makes the image visible; an item without an image leaves its
                // Visibility as it was.
                if (img.Source != null)
                {
                    img.Visibility = Visibility.Visible;
                }
                open = false;
            }
        }

        private void inputBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Margin = new Thickness(this.Margin.Left, 100, this.Margin.Right, this.Margin.Bottom);
            // Clears the placeholder on the first tap and restyles the box for input; text the
            // user typed is left alone.
            if (inputBox.Text == "Type to filter")
            {
                inputBox.Text = "";
                inputBox.Opacity = 1;
                inputBox.FontStyle = FontStyles.Normal;
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click's window Y minus its Y within the panel gives the panel's top edge in
            // window coordinates.
            originalTop = e.GetPosition(null).Y - e.GetPosition(((StackPanel)sender)).Y;
            if (!open) show();
            // Giving btn focus is what lets btn_LostFocus close the popup when the user taps
            // elsewhere.
            btn.Focus();
        }

        private void btn_LostFocus(object sender, RoutedEventArgs e)
        {
            hide();
        }
    }
}
