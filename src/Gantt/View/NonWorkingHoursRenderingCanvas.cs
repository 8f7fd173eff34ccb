/*
 * Paints rectangles over spans of the StartTime..EndTime window, chosen from the schedule's time
 * breaks with the opposite pairing to FGWorkingHoursBar's working bars. Positions come from the
 * bound GanttChart's base scale and unit width. Drawing happens on Loaded and whenever Schedule
 * changes. The other properties have no change callbacks, so their new values show only on the
 * next such redraw, which clears the canvas and rebuilds every rectangle.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.FlexyGantt;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class NonWorkingHoursRenderingCanvas : Canvas
    {
        /// <summary>
        /// Both times default to DateTime.MinValue; rectangles are placed relative to StartTime.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime),
            typeof(NonWorkingHoursRenderingCanvas), new PropertyMetadata(DateTime.MinValue));
        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(DateTime),
            typeof(NonWorkingHoursRenderingCanvas), new PropertyMetadata(DateTime.MinValue));

        public static readonly DependencyProperty RectBrushProperty = DependencyProperty.Register("RectBrush", typeof(Brush),
            typeof(NonWorkingHoursRenderingCanvas), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x88, 0xD3, 0xD3, 0xD3))));
        public static readonly DependencyProperty GanttChartProperty = DependencyProperty.Register("GanttChart", typeof(GanttChart),
            typeof(NonWorkingHoursRenderingCanvas), new PropertyMetadata(null));

        /// <summary>
        /// Schedule is the only property whose change triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty ScheduleProperty = DependencyProperty.Register("Schedule", typeof(WorkTimeSchedule),
            typeof(NonWorkingHoursRenderingCanvas), new PropertyMetadata(null, LookChangedCallback));


        public NonWorkingHoursRenderingCanvas()
        {
            // Defaults to true, which hands the schedule to the time-to-units conversion; false
            // passes null instead.
            this.TasksDontStartAndEndInNonWorkingTime = true;

            this.Loaded += NonWorkingHoursRenderingCanvas_Loaded;
        }


        private void NonWorkingHoursRenderingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // One-shot handler, so later loads do not redraw by themselves.
            this.Loaded -= NonWorkingHoursRenderingCanvas_Loaded;
            this.UpdateUI();
        }




        private void UpdateUI()
        {
            // Without a chart or a schedule, nothing is cleared or drawn, so any earlier
            // rectangles stay in place.
            if (this.GanttChart != null && this.Schedule != null)
            {
                Children.Clear();

                GanttChart gantt = this.GanttChart;

                DateTime startTime = this.StartTime;
                DateTime endTime = this.EndTime;


                WorkTimeSchedule schedule = this.Schedule;

                // The brush serves as both fill and stroke, with zero corner radii; the canvas's
                // actual height is the rectangle height before the 2-pixel inset.
                this.AddNonWorkingRects(startTime, endTime, this.RectBrush, this.RectBrush, 0, 0, this.ActualHeight, VerticalAlignment.Stretch, schedule);
            }
        }





        public DateTime StartTime
        {
            get
            {
                return (DateTime)this.GetValue(StartTimeProperty);
            }
            set
            {
                this.SetValue(StartTimeProperty, value);
            }
        }


        public DateTime EndTime
        {
            get
            {
                return (DateTime)this.GetValue(EndTimeProperty);
            }
            set
            {
                this.SetValue(EndTimeProperty, value);
            }
        }


        public Brush RectBrush
        {
            get
            {
                return (Brush)this.GetValue(RectBrushProperty);
            }
            set
            {
                this.SetValue(RectBrushProperty, value);
            }
        }



        public GanttChart GanttChart
        {
            get
            {
                return (GanttChart)this.GetValue(GanttChartProperty);
            }
            set
            {
                this.SetValue(GanttChartProperty, value);
            }
        }



        public WorkTimeSchedule Schedule
        {
            get
            {
                return (WorkTimeSchedule)this.GetValue(ScheduleProperty);
            }
            set
            {
                this.SetValue(ScheduleProperty, value);
            }
        }



        public bool TasksDontStartAndEndInNonWorkingTime
        {
            get;
            set;
        }



        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            NonWorkingHoursRenderingCanvas workTimesBarContainer = sender as NonWorkingHoursRenderingCanvas;
            workTimesBarContainer.UpdateUI();
        }


        private void AddNonWorkingRects(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            // A zero height, as when the canvas has not yet been laid out, draws nothing.
            if (height == 0.0)
                return;


            List<DateTime> breaks = new List<DateTime>();

            bool startsWithBreak = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref breaks);

            // A single break that does not start the list is closed with the window end, so it
            // still forms a pair. Example: breaks [t] with a false flag become [t, EndTime], and
            // the loop draws t..EndTime.
            if (!startsWithBreak && breaks.Count == 1)
                breaks.Add(endTime);


            if (breaks.Count > 1)
            {

                int i = 0;

                // The parity is the reverse of FGWorkingHoursBar: a true flag starts pairing at
                // index 1, drawing pairs 1-2, 3-4 and so on.
                if (startsWithBreak)
                    i = 1;


                for (;
                        i < breaks.Count - 1;
                        i += 2)
                {

                    // Height minus 2, with 1-pixel top and bottom margins, leaves a thin gap along
                    // both edges of the canvas.
                    Rectangle bar = new Rectangle()
                    {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height - 2,
                        VerticalAlignment = vAlignment,
                        Margin = new Thickness(0, 1, 0, 1)
                    };

                    WorkTimeSchedule unitsToTimeConversionSchedule = (this.TasksDontStartAndEndInNonWorkingTime ? schedule : null);


                    // X is measured from StartTime, as base-scale units times the chart's unit
                    // width.
                    double workPartStartX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.GanttChart.BaseTimeScaleType, startTime, breaks[i], unitsToTimeConversionSchedule) * this.GanttChart.BaseTimeUnitWidth;
                    double workPartEndX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.GanttChart.BaseTimeScaleType, startTime, breaks[i + 1], unitsToTimeConversionSchedule) * this.GanttChart.BaseTimeUnitWidth;


                    bool lastDrawnRectangleHasBeenResized = false;

                    if (this.Children.Count > 0)
                    {

                        Rectangle lastDrawnRectangle = this.Children[this.Children.Count - 1] as Rectangle;

                        double lastDrawnRectangleX = lastDrawnRectangle.Margin.Left + lastDrawnRectangle.Width;


                        if (Math.Round(workPartStartX, 0) == Math.Round(lastDrawnRectangleX, 0))
                        {
                            lastDrawnRectangle.Width += (workPartEndX - workPartStartX);
                            lastDrawnRectangleHasBeenResized = true;
                        }
                    }


                    if (!lastDrawnRectangleHasBeenResized)
                    {
                        // On the canvas, the left edge is set through Canvas.Left rather than
                        // through a margin.
                        Canvas.SetLeft(bar, workPartStartX);

                        bar.Width = workPartEndX - workPartStartX;

                        this.Children.Add(bar);
                    }

                }



            }
        }







    }
}
