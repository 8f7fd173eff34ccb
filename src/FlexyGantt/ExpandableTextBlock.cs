/*
 * Shows read-only, indented tree-node text. The inherited container supplies the indent spacer and
 * the expander cue, and this class appends a TextBlock after them. The TextBlock's Text and Style
 * follow this control's Text and TextBlockStyle properties.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class ExpandableTextBlock : ExpandableTextContainer
    {

        public ExpandableTextBlock()
        {
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // Both bindings use this control as Source rather than the inherited DataContext, so
            // the inner TextBlock tracks the control's own properties while the DataContext stays
            // the row's node data.
            TextBlock t = new TextBlock() { Margin = new Thickness(3, 0, 4, 0) };
            Binding b = new Binding("Text");
            b.Source = this;
            t.SetBinding(TextBlock.TextProperty, b);
            b = new Binding("TextBlockStyle");
            b.Source = this;
            t.SetBinding(FrameworkElement.StyleProperty, b);
            Children.Add(t);
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(ExpandableTextBlock),
                new PropertyMetadata(null));

        public Style TextBlockStyle
        {
            get
            {
                return (Style)GetValue(TextBlockStyleProperty);
            }
            set
            {
                SetValue(TextBlockStyleProperty, value);
            }
        }
    }
}
