/*
 * Implements a multi-select drop-down on top of FilterComboBox. Each value of ItemsSource is
 * wrapped in a SelectionModel row, which carries a checked flag and a filter flag. Clicking a
 * checkbox rebuilds SelectedItems from the checked rows. Any change to ItemsSource or
 * SelectedItems from outside rebuilds the rows, recomputes SelectionText and, for SelectedItems,
 * raises SelectionChanged. Typing in the filter box hides unchecked rows whose text does not
 * match, because FilterComboBox binds each item container's Visibility to the row's IsVisible.
 */
extern alias AGC;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public partial class CheckboxDropDown : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnItemsSourceChanged)
            );

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(System.Collections.IEnumerable), typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnSelectedItemsChanged)
            );

        /// <summary>
        /// Comma-separated display texts of the checked rows. It stays "" until SelectedItems or
        /// ItemsSource first changes.
        /// </summary>
        public static readonly DependencyProperty SelectionTextProperty =
            DependencyProperty.Register("SelectionText", typeof(string), typeof(CheckboxDropDown),
            new PropertyMetadata("")
            );

        /// <summary>
        /// Row model for one source item. It is created fresh on every rebuild, so its checked and
        /// filter state lasts only until the next rebuild.
        /// </summary>
        public class SelectionModel : INotifyPropertyChanged
        {
            private object Item { get; set; }

            /// <summary>
            /// Returns the binder's Value when a display member was given; otherwise it returns the
            /// item's own ToString().
            /// </summary>
            public string DisplayText
            {
                get 
                {
                    if (_dispTextBinder != null)
                    {
                        return _dispTextBinder.Value;
                    }

                    return Item.ToString();
                }
            }
            
            public bool IsSelected { get; set; }

            /// <summary>
            /// A checked row stays visible even when the filter rejects it. Only IsFilteredOut
            /// raises the IsVisible change; setting IsSelected does not.
            /// </summary>
            public bool IsVisible { get { return IsSelected || (!IsFilteredOut); } }

            private bool _isFilteredOut;
            /// <summary>
            /// Gets or sets a value indicating whether this instance is filtered out.
            /// </summary>
            public bool IsFilteredOut 
            {
                get { return _isFilteredOut; }
                set { _isFilteredOut = value; OnPropertyChanged("IsVisible"); }
            }
        
            Utils.ValueBinder<string> _dispTextBinder;

            public SelectionModel(object item, string displayMember, bool isSelected)
            {
                Item = item;
                if (!string.IsNullOrEmpty(displayMember))
                {
                    _dispTextBinder = new Utils.ValueBinder<string>(Item, new Binding(displayMember));
                }
                IsSelected = isSelected;
            }

            /// <summary>
            /// Yields rows lazily, one per value. A null values sequence gives no rows, and a null
            /// selectedItems leaves every row unchecked.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<SelectionModel> BuildSelectionModel(System.Collections.IEnumerable values, System.Collections.IEnumerable selectedItems, 
                string displayMember)
            {
                if (values != null)
                {
                    if (selectedItems != null)
                    {
                        foreach (var value in values)
                        {
                            yield return new SelectionModel(value, displayMember, IsIn(selectedItems, value));
                        }
                    }
                    else
                    {
                        foreach (var value in values)
                        {
                            yield return new SelectionModel(value, displayMember, false);
                        }
                    }
                }
            }

            /// <summary>
            /// First compares by reference. When the element is a string, it then compares text, so
            /// a selected "A" matches a different object whose ToString() gives "A".
            /// </summary>
            private static bool IsIn(System.Collections.IEnumerable list, object value)
            {
                foreach (var elem in list)
                {
                    if (elem == value)
                    {
                        return true;
                    }
                    if (elem.GetType() == typeof(string) && elem.ToString() == value.ToString())
                    {
                        return true;
                    }
                }
                return false;
            }


            public static string GetSelectionText(System.Collections.Generic.IEnumerable<SelectionModel> selection)
            {
                // For example, rows A (checked), B and C (checked) give "A, C". With no checked
                // rows the result is "".
                return string.Join(", ", (from x in selection where x.IsSelected select x.DisplayText).ToArray());
            }

            /// <summary>
            /// Builds a new list on every call, so assigning the result to SelectedItems always
            /// counts as a changed value.
            /// </summary>
            public static System.Collections.IEnumerable GetSelectedItems(System.Collections.Generic.IEnumerable<SelectionModel> items)
            {
                var list = new System.Collections.Generic.List<object>();
                foreach (var item in items)
                {
                    if (item.IsSelected)
                    {
                        list.Add(item.Item);
                    }
                }
                return list;
            }

            protected virtual void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
        /// <summary>
        /// Set only while CheckBox_Click writes SelectedItems, so that OnSelectedItemsChanged keeps
        /// the existing rows instead of rebuilding them.
        /// </summary>
        bool _loading;

        public delegate void SelectionchangedHandler(System.Object sender, System.EventArgs e);

		public event SelectionchangedHandler SelectionChanged;

		public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as CheckboxDropDown;
            if (ctrl != null)
            {
                ctrl.OnItemsSourceChanged(e.OldValue as System.Collections.IEnumerable, e.NewValue as System.Collections.IEnumerable);

                // Clearing the source also clears SelectedItems if it was non-null. That empties
                // the list and the text and raises SelectionChanged.
                if (e.NewValue == null)
                {
                    ctrl.SelectedItems = null;
                }
            }
        }

        public System.Collections.IEnumerable SelectedItems
        {
            get { return (System.Collections.IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        private static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as CheckboxDropDown;
            if (ctrl != null)
            {
                ctrl.OnSelectedItemsChanged(e.OldValue as System.Collections.IEnumerable, e.NewValue as System.Collections.IEnumerable);

                // Raised after the rows and SelectionText are updated, so handlers read current
                // values.
                ctrl.OnSelectionChanged();
            }
        }

        public string SelectionText
        {
            get { return (string)GetValue(SelectionTextProperty); }
            set { SetValue(SelectionTextProperty, value); }
        }

        public string DisplayMember { get; set; }

		public CheckboxDropDown()
        {
            this.InitializeComponent();

            // Bindings inside the root element resolve against this control's properties.
            root.DataContext = this;
        }

        protected virtual void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            // ToList is needed so that later passes over dropdown.ItemsSource (click, filter,
            // text) see the same row objects. A lazy sequence would create new, unchecked rows on
            // each pass. Rows are marked as checked using the current SelectedItems.
            dropdown.ItemsSource = SelectionModel.BuildSelectionModel(newValue, SelectedItems, DisplayMember).ToList();
            UpdateSelectionText();
        }

        protected virtual void OnSelectedItemsChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            if (!_loading)
            {
                // The rebuild resets every row's filter state, because new rows start with
                // IsFilteredOut false.
                dropdown.ItemsSource = SelectionModel.BuildSelectionModel(ItemsSource, SelectedItems, DisplayMember).ToList();
            }
            UpdateSelectionText();
        }


        public double MaxDropDownHeight
        {
            get { return dropdown.MaxDropDownHeight; }
            set
            {
                // Assigns only when the value differs.
                if (dropdown.MaxDropDownHeight != value)
                {
                    dropdown.MaxDropDownHeight = value;
                }
            }
        }

        public bool ShowFilterTextBox
        {
            get { return dropdown.FilterTextBoxVisibility == Visibility.Visible; }
            set { dropdown.FilterTextBoxVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _loading = true;
            // Reads the checked state from the existing rows and pushes it out as a new
            // SelectedItems value.
            SelectedItems = SelectionModel.GetSelectedItems(dropdown.ItemsSource as System.Collections.Generic.IEnumerable<SelectionModel>);
            _loading = false;
        }

        private void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
            	SelectionChanged(this, System.EventArgs.Empty);
            }
        }

        private void UpdateSelectionText()
        {
            SelectionText = SelectionModel.GetSelectionText(dropdown.ItemsSource as System.Collections.Generic.IEnumerable<SelectionModel>);
        }

        private void dropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the combo box's own selection empty, because the checked state lives in the
            // rows.
            dropdown.SelectedItem = null;
        }

        private void filterTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            var filterTB = sender as TextBox;

            foreach (var item in (dropdown.ItemsSource as System.Collections.Generic.IEnumerable<SelectionModel>) ?? Enumerable.Empty<SelectionModel>())
            {
                // Case-insensitive substring test. An empty filter gives index 0 and shows every
                // row; "ab" against "Tab" gives index 1, so the row stays visible.
                item.IsFilteredOut = item.DisplayText.ToLower().IndexOf(filterTB.Text.ToLower()) == -1;
            }

            //This is a stupid hack to make the filterTB keep the focus.
            System.Threading.Timer t = new System.Threading.Timer(new System.Threading.TimerCallback((s) =>
                {
                    // The timer's due time is 0 and its period is ~0, which is -1, so the callback
                    // runs once, on a pool thread. BeginInvoke moves the Focus call back onto the
                    // UI thread.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            filterTB.Focus();
                        }));
                }), null, 0, ~0);
        }

        private void filterTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Enter - close the drop-down
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                dropdown.IsDropDownOpen = false;
            }
        }
    }


    /// <summary>
    /// A ComboBox that exposes the visibility of its filter text box and hides item containers
    /// through each row's IsVisible.
    /// </summary>
    public class FilterComboBox : System.Windows.Controls.ComboBox
    {
        public static readonly DependencyProperty FilterTextBoxVisibilityProperty =
            DependencyProperty.Register("FilterTextBoxVisibility", typeof(Visibility), typeof(FilterComboBox),
            new PropertyMetadata(Visibility.Collapsed));

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var cbi = element as ComboBoxItem;
            // The container's DataContext is its item, so the binding reads
            // SelectionModel.IsVisible and converts it to Visibility.
            cbi.SetBinding(VisibilityProperty, new Binding("IsVisible") { Converter = new ValueConverters.BoolToVisibilityConverter() });
        }

        public Visibility FilterTextBoxVisibility
        {
            get { return (Visibility)GetValue(FilterTextBoxVisibilityProperty); }
            set { SetValue(FilterTextBoxVisibilityProperty, value); }
        }

    }

}
