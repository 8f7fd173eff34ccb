/*
 * A chart background panel built on the scale panel renderer. It exposes a work-time schedule and
 * two brushes, one for working time and one for non-working time, for its style to use. It also
 * stops mouse-wheel and vertical navigation keys from bubbling past it, and it takes keyboard
 * focus when clicked.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttChartBackground : ScalePanelRendererBase
    {
        public GanttChartBackground()
            : base()
        {
            // Makes the control pick up the theme style keyed to GanttChartBackground instead of
            // the base class's style.
            DefaultStyleKey = typeof(GanttChartBackground);
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartBackground), new PropertyMetadata(null));

        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
            DependencyProperty.Register("WorkingTimeBackground", typeof(System.Windows.Media.Brush), typeof(GanttChartBackground), new PropertyMetadata(null));

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
            DependencyProperty.Register("NonWorkingTimeBackground", typeof(System.Windows.Media.Brush), typeof(GanttChartBackground), new PropertyMetadata(null));

        public WorkTimeSchedule WorkTimeSchedule
		{
			get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
			set { SetValue(WorkTimeScheduleProperty, value); }
		}

		public Brush WorkingTimeBackground
		{
			get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
		}

		public Brush NonWorkingTimeBackground
		{
			get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps it from bubbling to ancestor handlers, such as
            // an enclosing scroll viewer, which would otherwise scroll.
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Taking focus on click is what routes later key presses to OnKeyDown below.
            Focus();
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only the four vertical navigation keys are marked handled, and this happens before
            // the base call. Other keys, such as Left and Right, still bubble normally.
            if (e.Key == Key.PageUp || e.Key == Key.PageDown ||
                e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
    }

    
}
