/*
 * Keeps a Slider and a GanttBase's base time unit width in step in both directions. Moving the
 * slider calls ValidateAndSetBaseTimeUnitWidth. The chart's Zoomed event copies the range and
 * value back to the slider, and a flag stops those writes from echoing back as new zoom requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Helper class to synchronize the zoom-slider 
    /// </summary>
    public class ZoomSliderBinder
    {
        Slider ZoomSlider;
        GanttBase GanttBase;
        /// <summary>
        /// True only inside UpdateZoomValues, so slider writes made there do not call back into the
        /// chart.
        /// </summary>
        bool _ignoreZoomValueChange;
        public ZoomSliderBinder(Slider zoomSlider, GanttBase gantt)
        {
            if (zoomSlider == null)
            {
                throw new Exception("zoomSlider cannot be null in the call to ZoomSliderBinder.");
            }
            this.GanttBase = gantt;
            
            ZoomSlider = zoomSlider;

            ZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(zoomSlider_ValueChanged);

            //Binder to synchronize the zoom-slider with the gantt.
            Binding b = new Binding("Value") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self) };
            // The tooltip is bound to the slider's own Value through the converter, so it updates
            // as the slider moves.
            b.Converter = new Windows.Controls.Gantt.ValueConverters.ZoomSliderTooltipText(ZoomSlider);
            ZoomSlider.SetBinding(ToolTipService.ToolTipProperty, b);


            this.GanttBase.Zoomed += new ZoomedEventHandler(GanttBase_Zoomed);

            UpdateZoomValues();
        }

        void GanttBase_Zoomed(object sender, ZoomedEventArgs args)
        {
            // A hidden slider is not refreshed here and stays stale until UpdateZoomValues runs
            // again.
            if (ZoomSlider.Visibility == Visibility.Visible)
            {
                UpdateZoomValues();
            }
        }

        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double btuw = e.NewValue;
            
            if (GanttBase != null && !_ignoreZoomValueChange)
            {
                GanttBase.ValidateAndSetBaseTimeUnitWidth(btuw);
            }
        }


        public void UpdateZoomValues()
        {
            // Read before the range changes, because setting Minimum or Maximum can coerce Value,
            // and with the flag set that coerced value does not reach the chart.
            double btuw = GanttBase.BaseTimeUnitWidth;            
            _ignoreZoomValueChange = true;
            try
            {
                ZoomSlider.Minimum = GanttBase.BaseTimeUnitWidthMinimum;
                ZoomSlider.Maximum = GanttBase.BaseTimeUnitWidthMaximum;
                ZoomSlider.Value = btuw;                
            }
            finally
            {
                // Resetting in finally clears the flag even if a setter throws.
                _ignoreZoomValueChange = false;
            }
        }
    }
}
