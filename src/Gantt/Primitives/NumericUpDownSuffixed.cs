/*
 * Shows a numeric value followed by a unit suffix and strips that suffix out of typed text before
 * the base class parses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public class NumericUpDownSuffixed : NumericUpDown, IRefreshable
    {


        #region Constructors

        public NumericUpDownSuffixed()
        {
            // Maximum is int.MaxValue and Minimum is 0; Suffix starts empty, so ParseValue skips
            // its stripping step until a suffix is set.
            Maximum = 2147483647;
            Minimum = 0;
            Suffix = String.Empty;
        }

        #endregion

        #region Overridden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public string Suffix
        {
            get;
            set;
        }

        protected override void OnValueChanging(RoutedPropertyChangingEventArgs<double> e)
        {
            base.OnValueChanging(e);
        }


        protected override double ParseValue(string text)
        {
            string newValue = text;
            if (Suffix.Length > 0)
            {
                // Matching ignores case because both sides are lowercased: with suffix "px", the
                // text "12PX" becomes "12" before it is parsed.
                newValue = newValue.ToLower().Replace(Suffix.ToLower(), string.Empty);
                newValue.Trim();
            }
            return base.ParseValue(newValue);
        }


        protected override string FormatValue()
        {
            string baseFormat = base.FormatValue();
            // A space always goes between the number and the suffix, so a base text of "12" with
            // suffix "px" is shown as "12 px".
            return baseFormat + " " + Suffix;
        }

        #endregion

        public void RefreshValue()
        {
            // Sends the text now in the TextBox child found by GetChild back through the base
            // ApplyValue.
            TextBox tb = this.GetChild<TextBox>(true);
            base.ApplyValue(tb.Text);

        }
    }
}
