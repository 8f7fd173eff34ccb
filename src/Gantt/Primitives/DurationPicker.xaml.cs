/*
 * Implements a TimeSpan spin box that steps by 30 minutes and clamps every result between zero and
 * MaxTimeSpanValue. Both the arrows and typed text go through GetValidTimeSpan. Separately, the
 * text of the template's "Text" box is reparsed whenever it changes and on Loaded, and ToolTipText
 * is updated to show either a formatted duration or a localized prompt.
 */
namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    using System.Windows;
    using System.Windows.Controls;
    using System;

    using MelleRa.Windows.Controls.Gantt.Utils;

    /// <summary>
    /// Represents a control that enables you to provide time span input by
    /// using keyboard or up/down buttons.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    [TemplatePart(Name = "SpinnerName", Type = typeof(Spinner))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplatePart(Name = "TextName", Type = typeof(TextBox))]
    [StyleTypedProperty(Property = "SpinnerStyle", StyleTargetType = typeof(Spinner))]
    public class DurationPicker : RefreshableUpDownBase<TimeSpan>
    {
		private TextBox _textBox;

		public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
			"ToolTipText", typeof(string), typeof(DurationPicker), new PropertyMetadata(string.Empty));

		public string ToolTipText
		{
			get { return (string)GetValue(ToolTipTextProperty); }
			set { SetValue(ToolTipTextProperty, value); }
		}

	    /// <summary>
	    /// Upper bound applied by GetValidTimeSpan; it defaults to TimeSpan.MaxValue, which leaves
	    /// the top open.
	    /// </summary>
	    public static readonly DependencyProperty MaxTimeSpanValueProperty =
	        DependencyProperty.Register("MaxTimeSpanValue", typeof (TimeSpan), typeof (DurationPicker), new PropertyMetadata(TimeSpan.MaxValue));

	    public TimeSpan MaxTimeSpanValue
	    {
	        get { return (TimeSpan) GetValue(MaxTimeSpanValueProperty); }
	        set { SetValue(MaxTimeSpanValueProperty, value); }
	    }

	    private bool IsCyclic = true;

        public DurationPicker()
        {
            this.Value = TimeSpan.Zero;
            this.IsTabStop = false;
			this.Loaded += DurationPicker_Loaded;
        }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Depends on a template part named "Text"; without one, the tooltip always shows the
			// format prompt.
			_textBox = GetTemplateChild("Text") as TextBox;
			if (_textBox != null)
			{
				_textBox.TextChanged += _textBox_TextChanged;
			}
		}

		private void _textBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateTooltip();
		}

		private void DurationPicker_Loaded(object sender, RoutedEventArgs e)
		{
			// On Loaded the template is normally already applied, so the first tooltip can read
			// the text box.
			UpdateTooltip();
		}

		/// <summary>
		/// Parses the box's current text, not Value. For example, "1:30" parses to 01:30:00 and is
		/// shown with no rounding; unparsable text or a missing box gives the localized prompt.
		/// </summary>
		private void UpdateTooltip()
		{
			TimeSpan ts;
			if (_textBox != null && TimeSpan.TryParse(_textBox.Text, out ts))
			{
				this.ToolTipText = ToStringType.FromTimeSpan(ts, RoundToOptions.None);
			}
			else
			{
				this.ToolTipText =
					MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("PleaseProvideCorrectFormatString");
			}
		}
        
        /// <summary>
        /// Handles logic of incrementing the TimeSpan by 30 minutes.
        /// </summary>
        protected override void OnIncrement()
        {
            try
            {
                // For example, 00:45 becomes 01:15. If MaxTimeSpanValue is 01:00, the result is
                // clamped to 01:00.
                TimeSpan result = this.Value.Add(TimeSpan.FromMinutes(30));
                result = GetValidTimeSpan(result);

                this.Value = result;
            }
            catch (ArgumentOutOfRangeException)
            {
                this.Value = IsCyclic ? TimeSpan.MinValue : TimeSpan.MaxValue;
            }
        }

		/// <summary>
		/// Clamps to the upper bound first and then to zero. A value below zero, such as -00:15
		/// after stepping down from 00:15, becomes 00:00.
		/// </summary>
		private TimeSpan GetValidTimeSpan(TimeSpan newValue)
		{
		    if (newValue > MaxTimeSpanValue)
		    {
		        newValue = MaxTimeSpanValue;
		    }
            if (newValue < TimeSpan.Zero)
            {
                newValue = TimeSpan.Zero;
            }
			return newValue;
		}

        /// <summary>
        /// Handles logic of decementing of the value by 30 minutes.
        /// </summary>
        protected override void OnDecrement()
        {
            try
            {
                // Stepping down from 00:10 gives -00:20, which GetValidTimeSpan raises to zero.
                TimeSpan newValue = this.Value.Add(TimeSpan.FromMinutes(-30));
                this.Value = GetValidTimeSpan(newValue);
            }
            catch (ArgumentOutOfRangeException)
            {
                this.Value = IsCyclic ? TimeSpan.MaxValue : TimeSpan.MinValue;
            }
        }

        /// <summary>
        /// Parses a string into a TimeSpan value.
        /// </summary>
        protected override TimeSpan ParseValue(string text)
        {
            // TimeSpan.Parse throws FormatException on malformed text. A parsed value is clamped
            // like the arrow steps, so "-2:00" becomes 00:00.
            TimeSpan result = TimeSpan.Parse(text);
			return GetValidTimeSpan(result);
        }

        /// <summary>
        /// Formats a TimeSpan based on the editing text string.
        /// </summary>
        protected override string FormatValue()
        {
            // Uses TimeSpan's default format, such as "1.02:30:00", which ParseValue accepts when
            // reading back.
            return this.Value.ToString();
        }
    }
}
