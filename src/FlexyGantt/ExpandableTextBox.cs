/*
 * Editable version of the text block. A TextBox placed after the inherited spacer and cue is
 * two-way bound to this control's Text and styled from TextBoxStyle. RefreshValue copies the box's
 * current text back into Text when a caller asks for it.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.Primitives;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class ExpandableTextBox : ExpandableTextContainer, IRefreshable
    {
        private TextBox TextBox { get; set; }

        public ExpandableTextBox()
        {
            TextBox t = new TextBox() { Margin = new Thickness(3, 0, 4, 0) };
            Binding b = new Binding("Text");
            b.Source = this;
            // TwoWay, so edits made in the box flow back into this control's Text instead of only
            // being displayed.
            b.Mode = BindingMode.TwoWay;
            t.SetBinding(TextBox.TextProperty, b);
            b = new Binding("TextBoxStyle");
            b.Source = this;
            t.SetBinding(FrameworkElement.StyleProperty, b);
            Children.Add(t);
            TextBox = t;
            ExpanderCue.IsReadOnly = true;
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ExpandableTextBox),
                new PropertyMetadata(null));

        public Style TextBoxStyle
        {
            get
            {
                return (Style)GetValue(TextBoxStyleProperty);
            }
            set
            {
                SetValue(TextBoxStyleProperty, value);
            }
        }

        /// <summary>
        /// Copies the TextBox text straight into Text without waiting for the binding. By default a
        /// TextBox.Text binding only updates its source when the box loses focus, so this gives
        /// callers the current typed value.
        /// </summary>
        public void RefreshValue()
        {
            this.Text = TextBox.Text;
        }
    }
}
