/*
 * Spins a percentage in whole steps between 0 and 100, clamps typed values to that range and shows
 * the value rounded up to an integer.
 */
using System;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public class PercentUpDown : RefreshableUpDownBase<double>
    {

        private bool IsCyclic = false;

        public PercentUpDown()
        {
            Value = 0;
        }

        /// <summary>
        /// Value goes up by 1 only while it is below 100; at 100 or above it wraps to 0 only if
        /// IsCyclic is set. Any ArgumentOutOfRangeException from the Value setter is swallowed.
        /// </summary>
        protected override void OnIncrement()
        {
            try
            {
                if (Value < 100.0)
                {
                    Value += 1.0;
                }
                else if (IsCyclic)
                {
                    Value = 0;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
            }
        }
        protected override void OnDecrement()
        {
            try
            {
                if (Value > 0.0) 
                {
                    Value -= 1.0;
                }
                else if (IsCyclic)
                {
                    Value = 100.0;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
            }
        }

        protected override double ParseValue(string text)
        {
            // Parses with the current culture and then clamps the result, so "150" gives 100 and
            // "-5" gives 0.
            double value = double.Parse(text, CultureInfo.CurrentCulture);
            if(value > 100.0)
                return 100.0;
            if (value < 0)
                return 0;
            return value;
        }

        protected override string FormatValue()
        {
            // Rounds up before display, so 42.1 is shown as "43".
            return ((int)Math.Ceiling(Value)).ToString();
        }
    }
}
