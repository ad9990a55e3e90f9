/*
 * Shows resolutions split across three list boxes and hides itself once any of them gets a
 * selection. The chosen item goes into the static Current, which every instance shares, and its
 * name is passed to SettingsPage.Instance.SelectResolution. When the control is hidden, the entry
 * whose Name matches Current is selected again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RFLauncher.Core;

namespace RFLauncher.controls
{
    public partial class ResolutionList
    {
        public List<Resolution> Items
        {
            get => _items;
            set
            {
                _items = value;
                // Integer division puts the remainder into the third column. With 10 items, range
                // is 3, so l1 gets items 0–2, l2 gets 3–5 and l3 gets 6–9. Fewer than three items
                // leave l1 and l2 empty.
                int range = _items.Count / 3;

                l1.Items.Clear();
                foreach (var d in Items.GetRange(0, range))
                    l1.Items.Add(d);

                l2.Items.Clear();
                foreach (var d in Items.GetRange(range, range))
                    l2.Items.Add(d);

                l3.Items.Clear();
                foreach (var d in Items.GetRange(range * 2, _items.Count - range * 2))
                    l3.Items.Add(d);
            }
        }

        public static Resolution Current;

        private List<Resolution> _items = new List<Resolution>();

        public ResolutionList()
        {
            InitializeComponent();

            Items.Clear();

            l1.SelectionChanged += L1;
            l2.SelectionChanged += L2;
            l3.SelectionChanged += L3;

            IsVisibleChanged += OnIsVisibleChanged;
        }

        void L3(object sender, SelectionChangedEventArgs e)
        {
            Current = (Resolution)l3.SelectedItem;
            // The other lists' handlers are detached while their selection is cleared, since
            // setting SelectedIndex to -1 would otherwise fire them and overwrite Current with
            // null.
            l1.SelectionChanged -= L1;
            l2.SelectionChanged -= L2;

            l1.SelectedIndex = l2.SelectedIndex = -1;
            Visibility = Visibility.Hidden;

            // Current is null when the selection was cleared, so nothing is sent to the settings
            // page then.
            if (Current != null)
                SettingsPage.Instance.SelectResolution(Current.Name);

            l1.SelectionChanged += L1;
            l2.SelectionChanged += L2;
        }

        void L2(object sender, SelectionChangedEventArgs e)
        {
            Current = (Resolution)l2.SelectedItem;
            l1.SelectionChanged -= L1;
            l3.SelectionChanged -= L3;

            l1.SelectedIndex = l3.SelectedIndex = -1;
            Visibility = Visibility.Hidden;

            if (Current != null)
                SettingsPage.Instance.SelectResolution(Current.Name);

            l1.SelectionChanged += L1;
            l3.SelectionChanged += L3;
        }

        void L1(object sender, SelectionChangedEventArgs e)
        {
            Current = (Resolution)l1.SelectedItem;

            l2.SelectionChanged -= L2;
            l3.SelectionChanged -= L3;

            l2.SelectedIndex = l3.SelectedIndex = -1;
            Visibility = Visibility.Hidden;

            if (Current != null)
                SettingsPage.Instance.SelectResolution(Current.Name);

            l2.SelectionChanged += L2;
            l3.SelectionChanged += L3;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Current != null)
            {
                if (!IsVisible)
                {
                    // Matching by Name rather than by reference lets a Current from an earlier
                    // Items set still find its entry; when nothing matches, res is null.
                    var res = _items.FirstOrDefault(d => d.Name == Current.Name);
                    l1.SelectedItem = res;
                    l2.SelectedItem = res;
                    l3.SelectedItem = res;
                }
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
