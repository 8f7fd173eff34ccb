namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;


    using MelleRa.Windows.Controls.Gantt.Utils;
    /// <summary>
    /// Represents a control for selecting date and time.
    /// </summary>
    /// <QualityBand>Preview</QualityBand>
    public partial class DateTimePicker : StackPanel, IRefreshable
    {
        /// <summary>
        /// Set while UpdateValue writes SelectedDateTime. It keeps the change callback from pushing
        /// the combined value back into the child pickers, whose bindings would call UpdateValue
        /// again.
        /// </summary>
        private bool inUpdate;

        /// <summary>
        /// Identifies the SelectedDateTime dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register(
                "SelectedDateTime",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(DateTime.UtcNow, SelectedDateTimeChangedCallback));

		/// <summary>
		/// Date taken from the date picker plus time of day from the time picker, with seconds
		/// dropped.
		/// </summary>
		public DateTime SelectedDateTime
		{
			get { return (DateTime)GetValue(SelectedDateTimeProperty); }
			set { SetValue(SelectedDateTimeProperty, value); }
		}

        /// <summary>
        /// Identifies the SelectedDate dependency property.
        /// </summary>
        internal static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register(
                "SelectedDate",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(DateTime.UtcNow.Date, ChangeDirtyFlagCallback));

        /// <summary>
        /// Identifies the SelectedTime dependency property.
        /// </summary>
        internal static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(
                "SelectedTime",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(new DateTime(DateTime.Now.Ticks - DateTime.Today.Ticks, DateTimeKind.Utc), ChangeDirtyFlagCallback));
        
        /// <summary>
        /// Gets the time picker child control.
        /// </summary>
        public TimePicker TimePickerControl
        {
            get { return tmPicker; }
        }

        /// <summary>
        /// Gets the date picker child control.
        /// </summary>
        public DatePicker DatePickerControl
        {
            get { return dtPicker; }
        }

        /// <summary>
        /// Initializes a new instance of the DateTimePicker class.
        /// </summary>
        public DateTimePicker()
        {
            this.InitializeComponent();

            // Create bindings to the drop downs
            Binding b = new Binding()
            {
                Path = new System.Windows.PropertyPath("Value"),
                Source = this.TimePickerControl
            };
            // Every change of the time picker's Value reaches ChangeDirtyFlagCallback and
            // recomputes SelectedDateTime.
            this.SetBinding(DateTimePicker.SelectedTimeProperty, b);

            b = new Binding()
            {
                Path = new System.Windows.PropertyPath("SelectedDate"),
                Source = this.DatePickerControl,
                Converter = new NullDateToDateConverter()
            };
            // The converter turns a cleared date into now, so SelectedDate never receives null.
            // ConvertBack throws, so this binding has to stay one-way.
            this.SetBinding(DateTimePicker.SelectedDateProperty, b);

            // The bindings are set first, so pushing the default into the children flows back
            // through ChangeDirtyFlagCallback.
            this.UpdateChildren(this.SelectedDateTime);
        }

        /// <summary>
        /// Callback to update the timepicker and datepicker when the SelectedDateTime property changed.
        /// </summary>
        /// <param name="d">The instance owner.</param>
        /// <param name="e">The event argument.</param>
        internal static void SelectedDateTimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //To handle cases where the user sets the dependency property explicitly, timepicker and datepicker need to be updated
            ((DateTimePicker)d).UpdateChildren((DateTime)e.NewValue);
        }

		/// <summary>
        /// The callback to handle the changes when time or date picker and update the dependency property.
        /// </summary>
        /// <param name="d">Sender object, which is a DateTimePicker in this case.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        internal static void ChangeDirtyFlagCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker parent = (DateTimePicker)d;
            parent.UpdateValue();
        }

        /// <summary>
        /// Updates the drop downs when the selected date is changed.
        /// </summary>
        /// <param name="newDate">Value of the newly selected date.</param>
        internal void UpdateChildren(DateTime newDate)
        {
            // Skipped while UpdateValue is writing, so the children are not reset in the middle of
            // their own change. The time part is stored as a DateTime on the minimum date; 14:30
            // on any day becomes 14h30m of ticks.
            if (!this.inUpdate)
            {
                // Update Date Picker
                this.DatePickerControl.SelectedDate = newDate.Date;

                // Update Time Picker
                this.TimePickerControl.Value = new DateTime(newDate.Ticks - newDate.Date.Ticks, DateTimeKind.Utc);
            }
        }

        #region IRefreshable interface implementation

        /// <summary>
        /// Mark a section of the view containing changes.
        /// </summary>
        internal void BeginUpdate()
        {
            this.inUpdate = true;
        }

        /// <summary>
        /// Mark end of updating changes.
        /// </summary>
        internal void EndUpdate()
        {
            this.inUpdate = false;
        }

        /// <summary>
        /// Refreshes the edited value.
        /// </summary>
        public void RefreshValue()
        {
            // Copying the inner TextBox's text into Text makes the DatePicker take up text that
            // was typed but not yet committed.
            TextBox innerTextBox = DatePickerControl.GetChild<TextBox>(true);
            DatePickerControl.Text = innerTextBox.Text;

            this.TimePickerControl.RefreshValue();
            // Runs after both children have refreshed, so the combined value reflects both edits.
            this.UpdateValue();
        }

        #endregion

        /// <summary>
        /// Updates the value of the dependency property with current selected date and time values.
        /// </summary>
        public void UpdateValue()
        {
            this.BeginUpdate();

            try
            {
                // The try/finally clears inUpdate even when the setter throws, so later external
                // changes still reach the children.
                this.SelectedDateTime = this.GetCurrentValueFromChildren();
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the current selected date value from the date and time pickers.
        /// </summary>
        /// <returns>The current selected DateTime.</returns>
        internal DateTime GetCurrentValueFromChildren()
        {
            // With no date picked, today at midnight is used, marked Utc.
            DateTime currentdate = new DateTime(DateTime.Now.Date.Ticks, DateTimeKind.Utc);
            if (this.dtPicker.SelectedDate != null)
            {
                currentdate = this.dtPicker.SelectedDate.Value;
            }

            // Only the time of day is kept. Example: 14:30:45 on the picked date yields 14:30 on
            // that date.
            var time = this.TimePickerControl.Value - this.TimePickerControl.Value.Date;
            time = new TimeSpan(time.Hours, time.Minutes, 0);
            return currentdate + time;
        }
    }

    /// <summary>
    /// A converter to convert between a null DateTime and the current day.
    /// </summary>
    internal class NullDateToDateConverter : IValueConverter
    {
        /// <summary>
        /// Convert null DateTime to the current day.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target converted type.</param>
        /// <param name="parameter">Input Parameter.</param>
        /// <param name="culture">Current culture info.</param>
        /// <returns>A converted DateTime objet.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null becomes the current moment including its time of day, so an empty date picker
            // still yields a usable date.
            DateTime? t = (DateTime?)value;
			return t ?? new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Convert a DateTime back to null DateTime.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target converted type.</param>
        /// <param name="parameter">Input Parameter.</param>
        /// <param name="culture">Current culture info.</param>
        /// <returns>The converted DateTime object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
