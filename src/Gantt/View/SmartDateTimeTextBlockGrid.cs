/*
 * Shows a date in a header cell using the first of several formats that fits. On Loaded it reads
 * the TimeUnit from DataContext and tries each '|'-separated entry of its TextFormat, keeping the
 * first whose measured width fits the unit. It also hooks MouseEnter and MouseLeave on the parent
 * Border and unhooks them on Unloaded. Hovering sets the TimeUnit's IsHighlighted and repaints the
 * parent and grandparent borders, and chart background cells bound to the same TimeUnit can follow
 * that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Input;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class SmartDateTimeTextBlockGrid : Grid
    {
        #region DP
        /// <summary>
        /// Setting Text writes straight into the inner TextBlock; UpdateContent writes to the
        /// TextBlock directly and leaves this property unchanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SmartDateTimeTextBlockGrid), new PropertyMetadata(string.Empty, TextChanged));
        #endregion

        TextBlock TextBlock
        {
            get;
            set;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartDateTimeTextBlockGrid)d).TextBlock.Text = (string)e.NewValue;
        }

        public SmartDateTimeTextBlockGrid()
        {
            TextBlock q = new TextBlock
            {
                Text = " "
            };

            // Kept so TextChanged and UpdateContent can write to the child without searching
            // Children.
            TextBlock = q;

            this.Children.Add(q);

            this.Loaded += new RoutedEventHandler(SmartDateTimeTextBlockGrid_Loaded);
            this.Unloaded += new RoutedEventHandler(SmartDateTimeTextBlockGrid_Unloaded);
        }

        private void SmartDateTimeTextBlockGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            StopListenToMouseMove();
        }

        private void SmartDateTimeTextBlockGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Fitting runs at load time only, so a later change of width or format does not redo
            // it.
            UpdateContent();
            ListenToMouseMove();
        }

        /// <summary>
        /// Requires Parent to be a Border; the cast throws otherwise.
        /// </summary>
        private void ListenToMouseMove()
        {
            ((Border)this.Parent).MouseEnter += new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_Parent_MouseEnter);
            ((Border)this.Parent).MouseLeave += new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_MouseLeave);
        }

        private void StopListenToMouseMove()
        {
            ((Border)this.Parent).MouseEnter -= new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_Parent_MouseEnter);
            ((Border)this.Parent).MouseLeave -= new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_MouseLeave);
        }

        /// <summary>
        /// Clears the unit's highlight and resets both borders to transparent, undoing the enter
        /// handler.
        /// </summary>
        void SmartDateTimeTextBlockGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((TimeUnit)((Border)this.Parent).DataContext).IsHighlighted = false;
            ((Border)((Border)this.Parent).Parent).Background = new SolidColorBrush(Colors.Transparent);
            ((Border)this.Parent).Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Marks the TimeUnit highlighted so bound chart cells can highlight the same column, then
        /// fills the grandparent border with a solid color and the parent border with a vertical
        /// gradient.
        /// </summary>
        void SmartDateTimeTextBlockGrid_Parent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((TimeUnit)((Border)this.Parent).DataContext).IsHighlighted = true;
            ((Border)((Border)this.Parent).Parent).Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x44, 0x8D, 0xCA));

            LinearGradientBrush rect2fill = new LinearGradientBrush();
            // The start and end points share the same x, so the gradient runs straight from top to
            // bottom.
            rect2fill.StartPoint = new Point(.7, 0);
            rect2fill.EndPoint = new Point(.7, 1);

            var grad = new GradientStop { Color = Color.FromArgb(0xfc, 0xff, 0xff, 0xff), Offset = 0.015 };
            rect2fill.GradientStops.Add(grad);

            grad = new GradientStop { Color = Color.FromArgb(0xf2, 0xff, 0xff, 0xff), Offset = 0.375 };
            rect2fill.GradientStops.Add(grad);

            grad = new GradientStop { Color = Color.FromArgb(0xcc, 0xff, 0xff, 0xff), Offset = 0.600 };
            rect2fill.GradientStops.Add(grad);

            grad = new GradientStop { Color = Color.FromArgb(0x7f, 0xff, 0xff, 0xff), Offset = 1 };
            rect2fill.GradientStops.Add(grad);


            ((Border)this.Parent).Background = rect2fill;           
        }



        private void UpdateContent()
        {
            // Tag must hold a DateTime; the unboxing cast sits outside the try and throws for any
            // other value.
            TimeUnit t = this.DataContext as TimeUnit;
            if (t != null)
            {
                string stringFormat = t.TextFormat;
                System.DateTime dateTimeValue = (System.DateTime)t.Tag;
                double width = t.Width;

                if (string.IsNullOrEmpty(stringFormat))
                    return;

                // Formats are tried in order, e.g. "dddd d|ddd d|d" falls back to shorter text as
                // the unit narrows. Empty entries from doubled bars are skipped.
                string[] formats = stringFormat.Split('|');
                foreach (string format in formats)
                {
                    if (!string.IsNullOrEmpty(format))
                    {
                        try
                        {
                            
                            this.TextBlock.Text = dateTimeValue.ToString(format);
                            this.TextBlock.Measure(new System.Windows.Size(width, Double.MaxValue));

                            var sz = this.TextBlock.DesiredSize;
                            // Stops at the first text at least 6 pixels narrower than the unit,
                            // e.g. with width 40 a 36-pixel text is rejected because it must be
                            // under 34. If none fits, the last format that formatted without error
                            // stays shown.
                            if (sz.Width < width - 6)
                                return;
                        }
                        catch
                        { }
                    }
                }
            }
        }
    }
}
