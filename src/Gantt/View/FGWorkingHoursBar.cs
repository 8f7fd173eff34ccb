/*
 * Draws a gantt task as rounded rectangles for the working spans of its time range, laid over one
 * thinner, vertically centred rectangle that spans the whole task. Each redraw clears the grid's
 * children and rebuilds them from the host TaskItemControl's start and end times, the schedule
 * found on the task object or the chart, and the chart's base scale and unit width. Nothing is
 * drawn until Loaded has captured the DataContext and hooked the host control. After that, size
 * changes, brush changes and the host's LocationRecomputed event each trigger a redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Reflection;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.FlexyGantt;
using System.Collections.Generic;


namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents a bar that visualizes the working part of a gantt task.
    /// </summary>
    public class FGWorkingHoursBar : Grid
    {


        /// <summary>
        /// Percentage of the bar's actual height given to the non-working rectangle;
        /// AddNonWorkingBars clamps it to 10..50. It has no change callback, so a new value shows
        /// only on the next redraw.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty = DependencyProperty.Register("NonWorkingBarHeightProportion", typeof(int), typeof(FGWorkingHoursBar), new PropertyMetadata(25));

        /// <summary>
        /// Identifies the <see cref="TaskBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskBrushProperty = DependencyProperty.Register("TaskBrush", typeof(Brush),
          typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        /// <summary>
        /// Identifies the <see cref="TaskStrokeBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskStrokeBrushProperty = DependencyProperty.Register("TaskStrokeBrush", typeof(Brush),
            typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        /// <summary>
        /// Identifies the <see cref="NonWorkingTimeTaskBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingTimeTaskBrushProperty = DependencyProperty.Register("NonWorkingTimeTaskBrush", typeof(Brush),
             typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        /// <summary>
        /// Identifies the <see cref="NonWorkingTimeTaskStrokeBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingTimeTaskStrokeBrushProperty = DependencyProperty.Register("NonWorkingTimeTaskStrokeBrush", typeof(Brush),
             typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));



        /// <summary>
        /// Filled lazily by the GanttChart property; supplies the scale type, the unit width and
        /// the fallback schedule.
        /// </summary>
        private GanttChart ganttChart;
        /// <summary>
        /// The DataContext as captured once in the Loaded handler; UpdateUI does nothing while it
        /// is null, and later DataContext changes do not replace it.
        /// </summary>
        private object taskObject;

        /// <summary>
        /// Host control that supplies the task's start and end times and the visible view window.
        /// </summary>
        private TaskItemControl tic;





        /// <summary>
        /// Initializes a new instance of the <see cref="FGWorkingHoursBar"/> class.
        /// </summary>
        public FGWorkingHoursBar()
        {
            this.UseAssignedResourcesSchedule = false;
            // When true, the schedule is passed to the time-to-units conversion of every bar; when
            // false, null is passed instead.
            this.TasksDontStartAndEndInNonWorkingTime = true;

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.SizeChanged += WorkTimesBarContainer_SizeChanged;
            // Loaded must run before any drawing, since it sets taskObject and subscribes to the
            // host control.
            this.Loaded += WorkTimesBarContainer_Loaded;
        }



        public bool UseAssignedResourcesSchedule
        {
            get;
            set;
        }




        public int NonWorkingBarHeightProportion
        {
            get
            {
                return (int)this.GetValue(NonWorkingBarHeightProportionProperty);
            }
            set
            {
                this.SetValue(NonWorkingBarHeightProportionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to fill the caption bar of the task.
        /// </summary>
        public Brush TaskBrush
        {
            get
            {
                return (Brush)this.GetValue(TaskBrushProperty);
            }
            set
            {
                this.SetValue(TaskBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush to used to paint the graphical bar representing the task on the chart.
        /// </summary>
        public Brush TaskStrokeBrush
        {
            get
            {
                return (Brush)this.GetValue(TaskStrokeBrushProperty);
            }
            set
            {
                this.SetValue(TaskStrokeBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to fill the non-working bar of the task.
        /// </summary>
        public Brush NonWorkingTimeTaskBrush
        {
            get
            {
                return (Brush)this.GetValue(NonWorkingTimeTaskBrushProperty);
            }
            set
            {
                this.SetValue(NonWorkingTimeTaskBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush to used to paint the non-working non-working time in the graphical bar representing the task on the chart.
        /// </summary>
        public Brush NonWorkingTimeTaskStrokeBrush
        {
            get
            {
                return (Brush)this.GetValue(NonWorkingTimeTaskStrokeBrushProperty);
            }
            set
            {
                this.SetValue(NonWorkingTimeTaskStrokeBrushProperty, value);
            }
        }

        public bool TasksDontStartAndEndInNonWorkingTime
        {
            get;
            set;
        }




        /// <summary>
        /// Name of a public property on the task's runtime type that holds a WorkTimeSchedule, read
        /// by reflection in GetSchedule; null or empty means the chart's schedule is used.
        /// </summary>
        public string SchedulePropertyName { get; set; }



        private GanttChart GanttChart
        {
            get
            {
                // A null lookup result is not cached, so the search is repeated on every access
                // until an ancestor is found.
                if (this.ganttChart == null)
                {
                    this.ganttChart = this.FindAncestor<GanttChart>();
                }

                return this.ganttChart;
            }
        }


        private TaskItemControl TaskItemControl
        {
            get
            {
                if (this.tic == null)
                {
                    this.tic = this.FindAncestor<TaskItemControl>();
                }

                return this.tic;
            }
        }



        private void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so a later reload does not subscribe to
            // LocationRecomputed a second time.
            this.Loaded -= WorkTimesBarContainer_Loaded;

            this.taskObject = this.DataContext;

            if (this.TaskItemControl != null)
            {
                // Keeps the bars in step with each location recompute of the host control.
                this.TaskItemControl.LocationRecomputed += TaskItemControl_LocationRecomputed;
            }


            this.UpdateUI();
        }


        private void TaskItemControl_LocationRecomputed(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// Shared by the four brush properties. Before Loaded, UpdateUI returns without drawing, so
        /// brushes set in markup take effect on the load-time redraw.
        /// </summary>
        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FGWorkingHoursBar workTimesBarContainer = sender as FGWorkingHoursBar;
            workTimesBarContainer.UpdateUI();
        }



        private void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateUI();
        }


        private void UpdateUI()
        {
            // Both values are only available once the Loaded handler has run; until then every
            // trigger does nothing.
            if (this.taskObject != null && this.TaskItemControl != null)
            {
                this.Children.Clear();

                GanttChart gantt = this.GanttChart;

                DateTime startTime = this.TaskItemControl.StartTime;
                DateTime endTime = this.TaskItemControl.EndTime;


                // A task wholly outside the visible window ends with no children, because the
                // clear above has already run.
                if (endTime < this.TaskItemControl.ViewStartTime ||
                    startTime > this.TaskItemControl.ViewEndTime)
                {
                    return;
                }

                WorkTimeSchedule schedule = this.GetSchedule();

                // Working bars get 4-pixel corner radii and a NaN height, so they stretch to the
                // grid's height. They are added first, so the merge test in AddWorkingBars only
                // ever sees working bars.
                this.AddWorkingBars(startTime, endTime, this.TaskBrush, this.TaskStrokeBrush, 4, 4, double.NaN, VerticalAlignment.Stretch, schedule);
                this.AddNonWorkingBars(startTime, endTime, schedule);
            }
        }



        /// <summary>
        /// A property found on the task wins even when its value is null or is not a
        /// WorkTimeSchedule, in which case null is returned. The chart's schedule is used only when
        /// no name is set or no such property exists.
        /// </summary>
        private WorkTimeSchedule GetSchedule()
        {
            if (this.taskObject != null && !String.IsNullOrEmpty(this.SchedulePropertyName))
            {
                Type taskType = this.taskObject.GetType();

                PropertyInfo pi = taskType.GetProperty(this.SchedulePropertyName);

                if (pi != null)
                {
                    return pi.GetValue(this.taskObject, null) as WorkTimeSchedule;
                }

            }

            return this.GanttChart.WorkTimeSchedule;
        }





        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            List<DateTime> breaks = new List<DateTime>();

            // GetTimeBreaks fills breaks with boundary times and returns a flag; the loop pairs
            // consecutive entries, starting at index 0 when the flag is true and at index 1
            // otherwise.
            bool startsWithBreak = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref breaks);

            if (breaks.Count > 1)
            {

                // Example: with four entries, a true flag draws pairs 0-1 and 2-3, while a false
                // flag draws only 1-2, since index 3 has no partner. Fewer than two entries draw
                // nothing.
                int i = 0;

                if (!startsWithBreak)
                    i = 1;


                for (;
                        i < breaks.Count - 1;
                        i += 2)
                {

                    Rectangle bar = new Rectangle()
                    {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment
                    };

                    // The same schedule, or null, is used for both edge conversions of this span.
                    WorkTimeSchedule unitsToTimeConversionSchedule = (this.TasksDontStartAndEndInNonWorkingTime ? schedule : null);


                    // Both edges are measured from the task start, as base-scale units times the
                    // unit width, so x is relative to the bar's own left edge.
                    double workPartStartX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.GanttChart.BaseTimeScaleType, startTime, breaks[i], unitsToTimeConversionSchedule) * this.GanttChart.BaseTimeUnitWidth;
                    double workPartEndX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.GanttChart.BaseTimeScaleType, startTime, breaks[i + 1], unitsToTimeConversionSchedule) * this.GanttChart.BaseTimeUnitWidth;


                    bool lastDrawnRectangleHasBeenResized = false;

                    if (this.Children.Count > 0)
                    {

                        Rectangle lastDrawnRectangle = this.Children[this.Children.Count - 1] as Rectangle;

                        double lastDrawnRectangleX = lastDrawnRectangle.Margin.Left + lastDrawnRectangle.Width;


                        // A span whose start rounds to the same pixel as the previous bar's right
                        // edge widens that bar instead of adding a new one. Example: a bar at
                        // margin 10 with width 20 ends at 30, so a span starting at 29.6 rounds to
                        // 30 and extends it.
                        if (Math.Round(workPartStartX, 0) == Math.Round(lastDrawnRectangleX, 0))
                        {
                            lastDrawnRectangle.Width += (workPartEndX - workPartStartX);
                            lastDrawnRectangleHasBeenResized = true;
                        }
                    }


                    if (!lastDrawnRectangleHasBeenResized)
                    {
                        // The left-aligned rectangle is placed in the grid through its left
                        // margin, which is also the value the merge test reads back.
                        bar.Margin = new Thickness(workPartStartX, 0, 0, 0);

                        bar.Width = workPartEndX - workPartStartX;

                        this.Children.Add(bar);
                    }

                }



            }

        }



        private void AddNonWorkingBars(DateTime startTime, DateTime endTime, WorkTimeSchedule schedule)
        {
            // Returns without adding a non-working rectangle when the end precedes the start.
            if (endTime < startTime)
                return;


            int size = this.NonWorkingBarHeightProportion;

            // Example: the default 25 on a 40-pixel-high bar gives a 10-pixel rectangle; a value
            // of 5 is raised to 10 and a value of 80 is cut to 50.
            if (size < 10) size = 10;
            else if (size > 50) size = 50;


            Brush brush = this.NonWorkingTimeTaskBrush;

            Rectangle nonWorkingBarRectangle = new Rectangle()
            {
                Height = this.ActualHeight * (size / 100.0),
                Fill = brush,
                Stroke = this.NonWorkingTimeTaskStrokeBrush,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            WorkTimeSchedule unitsToTimeConversionSchedule = (this.TasksDontStartAndEndInNonWorkingTime ? schedule : null);


            // The width covers the whole task from its start, using the same schedule-or-null
            // choice as the working bars. With no margin set, it sits at the grid's left edge.
            nonWorkingBarRectangle.Width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.GanttChart.BaseTimeScaleType, startTime, endTime, unitsToTimeConversionSchedule) * this.GanttChart.BaseTimeUnitWidth;
            this.Children.Add(nonWorkingBarRectangle);
            // A negative z-index draws it beneath the working bars, even though it is the last
            // child added.
            Canvas.SetZIndex(nonWorkingBarRectangle, -1);
        }



    }
}
