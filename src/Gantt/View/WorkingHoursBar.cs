/*
 * Draws a Gantt task bar as a row of rectangles inside a Grid, showing the working periods of a
 * work-time schedule, one rectangle behind them for the whole span, and a thinner progress
 * overlay. The constructor binds Margin, Width and Visibility to the DataContext, which is
 * expected to be a GanttTaskItemBar. On Loaded that bar is captured, its own rectangles are made
 * transparent, and its activity is read. UpdateUI then rebuilds every child, and it runs again on
 * size changes and on brush changes. Until Loaded has set the activity, UpdateUI does nothing, so
 * earlier brush changes draw nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class WorkingHoursBar : Grid
    {
        #region Fields (7) 
        /// <summary>
        /// Default 25. AddNonWorkingBars clamps it to 10–50 percent of ActualHeight. It has no
        /// change callback, so a new value shows only on the next size or brush change.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty = DependencyProperty.Register("NonWorkingBarHeightProportion", typeof(int), typeof(WorkingHoursBar), new PropertyMetadata(25));

        public static readonly DependencyProperty ProgressBarHeightProportionProperty = DependencyProperty.Register("ProgressBarHeightProportion", typeof(int), typeof(WorkingHoursBar), new PropertyMetadata(35));

        /// <summary>
        /// The three brush properties share LookChangedCallback, so changing any of them rebuilds
        /// the bar.
        /// </summary>
        public static readonly DependencyProperty ProgressBarBrushProperty = DependencyProperty.Register("ProgressBarBrush", typeof(Brush), typeof(WorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        public static readonly DependencyProperty TaskBrushProperty = DependencyProperty.Register("TaskBrush", typeof(Brush), typeof(WorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        public static readonly DependencyProperty TaskStrokeBrushProperty = DependencyProperty.Register("TaskStrokeBrush", typeof(Brush), typeof(WorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        /// <summary>
        /// Set once in the Loaded handler from the task bar's DataContext. A null value keeps
        /// UpdateUI from drawing.
        /// </summary>
        private IActivity activity;

        private GanttChart ganttChart;

        /// <summary>
        /// The GanttTaskItemBar taken from DataContext on Loaded. It supplies the start and end
        /// times, the visible range and the base time scale.
        /// </summary>
        private GanttTaskItemBar taskBar;
        #endregion Fields 

        #region Constructors (1) 

        public WorkingHoursBar()
        {
            // With false, GetSchedule uses the chart's schedule instead of the first assigned
            // resource's schedule.
            this.UseAssignedResourcesSchedule = false;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.SizeChanged += new SizeChangedEventHandler(WorkTimesBarContainer_SizeChanged);
            this.Loaded += new RoutedEventHandler(WorkTimesBarContainer_Loaded);

            // The Margin binding set just below replaces this local value. For regular tasks
            // MarginConverter returns the same vertical 2.
            this.Margin = new Thickness(0, 2, 0, 2);
            // A Binding with no path passes the DataContext itself to the converter. Margin and
            // Width are therefore recomputed only when the DataContext object is replaced.
            Binding binding = new Binding();
            binding.Converter = new MarginConverter();
            this.SetBinding(WorkingHoursBar.MarginProperty, binding);

            binding = new Binding();
            binding.Converter = new WidthConverter();
            this.SetBinding(WorkingHoursBar.WidthProperty, binding);

            binding = new Binding("IsRegularTask");
            binding.Converter = new BoolToVisibilityConverter();
            this.SetBinding(WorkingHoursBar.VisibilityProperty, binding);
        }

        #endregion Constructors 

        #region Properties (7) 

        /// <summary>
        /// Gets or sets whether the bar should display the working times for the assigned resources of the activities
        /// </summary>
        public bool UseAssignedResourcesSchedule { get; set; }

        /// <summary>
        /// Gets or sets the height proportion of the non-working bar element.
        /// Value is a percentage of the containing element's height.
        /// </summary>
        public int NonWorkingBarHeightProportion
        {
            get { return (int)GetValue(NonWorkingBarHeightProportionProperty); }
            set { SetValue(NonWorkingBarHeightProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height proportion of the progress bar element.
        /// Value is a percentage of the containing working bar element's height.
        /// </summary>
        public int ProgressBarHeightProportion
        {
            get { return (int)GetValue(ProgressBarHeightProportionProperty); }
            set { SetValue(ProgressBarHeightProportionProperty, value); }
        }

        public Brush TaskBrush
        {
            get { return (Brush)GetValue(TaskBrushProperty); }
            set { SetValue(TaskBrushProperty, value); }
        }

        public Brush TaskStrokeBrush
        {
            get { return (Brush)GetValue(TaskStrokeBrushProperty); }
            set { SetValue(TaskStrokeBrushProperty, value); }
        }

        public Brush ProgressBarBrush
        {
            get { return (Brush)GetValue(ProgressBarBrushProperty); }

            set { SetValue(ProgressBarBrushProperty, value); }
        }

        /// <summary>
        /// Looks up the nearest GanttChart ancestor on first use and caches it. If none is found,
        /// the field stays null and the lookup runs again on the next access.
        /// </summary>
        private GanttChart GanttChart
        {
            get
            {
                if (ganttChart == null)
                    ganttChart = Extensions.FindAncestor<GanttChart>(this);
                return ganttChart;
            }
        }
        #endregion Properties 

        #region Methods (5) 

        /// <summary>
        /// Adds one rectangle with no left margin, spanning startTime to endTime in
        /// schedule-converted units. The clamped height is, for example, 25% of a 40 px bar, which
        /// gives 10 px.
        /// </summary>
        private void AddNonWorkingBars(DateTime startTime, DateTime endTime, WorkTimeSchedule schedule)
        {
            double height;
            int barHeightPercentage;

            //Calculate the height of the non-working bar element
            barHeightPercentage = this.NonWorkingBarHeightProportion;
            if (barHeightPercentage < 10)
                barHeightPercentage = 10;
            if (barHeightPercentage > 50)
                barHeightPercentage = 50;
            height = this.ActualHeight * ((double)barHeightPercentage / 100.0);

            Brush brush = this.TaskBrush;

            Rectangle rect = new Rectangle
            {
                Height = height,
                Fill = brush,
                Stroke = this.TaskStrokeBrush,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Pixel width is the span converted to units of the task bar's base time scale, times
            // the chart's pixel width per unit.
            rect.Width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime, endTime, schedule) * GanttChart.BaseTimeUnitWidth;

            this.Children.Add(rect);
            // Send the bar to the back
            Canvas.SetZIndex(rect, -1);
        }

        /// <summary>
        /// GetTimeBreaks fills times with boundaries between startTime and endTime. Entries i and
        /// i+1 are drawn as one rectangle, and i then steps by 2, so the interval between pairs is
        /// left empty. If the returned flag is false, the first entry is skipped. For example,
        /// times 8:00, 12:00, 13:00, 17:00 with the flag true give rectangles for 8–12 and 13–17.
        /// An odd trailing entry is never used.
        /// </summary>
        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            List<DateTime> times = new List<DateTime>();
            bool testValueIsStartDate = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref times);
            if (times.Count > 1)
            {
                int i = 0;
                if (!testValueIsStartDate) i++;
                while (i < times.Count - 1)
                {
                    // Now create the bar
                    Rectangle rect = new Rectangle
                    {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment
                    };

                    // The width of the bar depends on the time scale used to render the chart
                    double barLeft = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime,
                        times[i], schedule) * GanttChart.BaseTimeUnitWidth;

                    // Both edges are measured from startTime, so they are pixel offsets from this
                    // Grid's left edge.
                    double barRight = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime,
                        times[i + 1], schedule) * GanttChart.BaseTimeUnitWidth;

                    // Try to expand our previous bar if possible, instead if adding
                    // a new one
                    bool barMerged = false;
                    // Only the last child is examined. If its right edge rounds to the same whole
                    // pixel as the new left edge, it is widened instead of adding a touching
                    // rectangle.
                    if (this.Children.Count > 0)
                    {
                        Rectangle previousBar = (this.Children[this.Children.Count - 1]) as Rectangle;
                        double previousBarRight = previousBar.Margin.Left + previousBar.Width;
                        if (Math.Round(barLeft, 0) == Math.Round(previousBarRight, 0))
                        {
                            previousBar.Width += barRight - barLeft;
                            barMerged = true;
                        }
                    }

                    if (!barMerged)
                    {
                        rect.Margin = new Thickness(barLeft, 0, 0, 0);
                        rect.Width = barRight - barLeft;
                        this.Children.Add(rect);
                    }

                    i = i + 2;
                }
            }
        }

        /// <summary>
        /// Returns the first assignment's resource schedule when UseAssignedResourcesSchedule is
        /// set and that schedule exists. Otherwise it returns the chart's schedule. It returns null
        /// only when no activity has been captured.
        /// </summary>
        private WorkTimeSchedule GetSchedule()
        {
            WorkTimeSchedule schedule = null;

            if (activity != null)
            {
                if (this.UseAssignedResourcesSchedule && activity.Assignments.Count > 0 && activity.Assignments[0].Resource.Schedule != null)
                    return activity.Assignments[0].Resource.Schedule;

                return this.GanttChart.WorkTimeSchedule;
            }

            return schedule;
        }

        /// <summary>
        /// Static callback shared by the brush properties. It forwards to the instance's UpdateUI.
        /// </summary>
        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            WorkingHoursBar me = sender as WorkingHoursBar;
            me.UpdateUI();
        }

        /// <summary>
        /// Rebuilds from scratch: first the working rectangles at full height with rounded corners,
        /// then the background span, then the progress rectangles. The Width &gt; 0 test fails for
        /// NaN, so nothing draws until the Width binding yields a positive value.
        /// </summary>
        private void UpdateUI()
        {
            //Only for tasks (rows without other activities)
            if (activity != null && this.Width > 0 && activity.ChildActivities.Count == 0)
            {
                // Children are cleared before the visibility test. A task outside the view is
                // therefore left empty rather than showing stale rectangles.
                this.Children.Clear();
                GanttChart ganttChart = this.GanttChart;

                DateTime startTime = taskBar.StartTime;
                DateTime endTime = taskBar.EndTime;
                DateTime progressEndTime = activity.ProgressEndTime;

                // Skips tasks that end before the view starts or start after it ends.
                if ((endTime < taskBar.ViewStartTime) || (startTime > taskBar.ViewEndTime))
                    return;

                WorkTimeSchedule schedule = this.GetSchedule();

                // Add bars for the regular work times
                AddWorkingBars(startTime, endTime, TaskBrush, TaskStrokeBrush, 4, 4, double.NaN, VerticalAlignment.Stretch, schedule);

                // Add bars for non-work times
                AddNonWorkingBars(startTime, endTime, schedule);

                // Get the height - it cannot be more than 50%
                int barHeightPercentage = this.ProgressBarHeightProportion;
                if (barHeightPercentage < 10)
                    barHeightPercentage = 10;
                if (barHeightPercentage > 50)
                    barHeightPercentage = 50;
                double height = this.ActualHeight * ((double)barHeightPercentage / 100.0);

                // Progress uses the same schedule and starts at the task start, so its gaps line
                // up with the working rectangles.
                AddWorkingBars(startTime, progressEndTime, ProgressBarBrush, null, 0, 0, height, VerticalAlignment.Center, schedule);

            }
        }

        private void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run only on the first Loaded event.
            this.Loaded -= new RoutedEventHandler(WorkTimesBarContainer_Loaded);
            taskBar = this.DataContext as GanttTaskItemBar;

            if (taskBar == null)
                return;

            // We don't want to see the containing rectangle
            if (taskBar.BarRectangle != null)
            {
                // The task bar's own rectangles are made transparent so that only the rectangles
                // drawn here are visible.
                taskBar.BarRectangle.Fill = new SolidColorBrush(Colors.Transparent);
                taskBar.BarRectangle.Stroke = new SolidColorBrush(Colors.Transparent);
            }
            if (taskBar.ProgressRect != null)
            {
                taskBar.ProgressRect.Fill = new SolidColorBrush(Colors.Transparent);
                taskBar.ProgressRect.Stroke = new SolidColorBrush(Colors.Transparent);
            }
            // The task bar's DataContext is expected to be an IActivityView, whose Activity drives
            // UpdateUI.
            activity = (taskBar.DataContext as IActivityView).Activity;
            UpdateUI();
        }

        /// <summary>
        /// Heights come from ActualHeight, so every resize triggers a full rebuild.
        /// </summary>
        private void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateUI();
        }
        #endregion Methods 

        #region Nested Classes (2) 
        #region MarginConverter class (1) 

        /// <summary>
        /// Places the Grid by giving it a left margin equal to the x position of the activity's
        /// start time. Non-regular tasks get a zero margin.
        /// </summary>
        private class MarginConverter : IValueConverter
        {
            #region IValueConverter Members (2) 

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                    return new Thickness(0);

                DateTime startTime = DateTime.MinValue;

                GanttTaskItemBar taskBar = value as GanttTaskItemBar;

                startTime = taskBar.ActivityView.Activity.StartTime;

                double x = taskBar.ConvertTimeToX(startTime);
                if (taskBar.IsRegularTask)
                    return new Thickness(x, 2, 0, 2);
                else
                    return new Thickness(0);
            }

            /// <summary>
            /// Only used in one-way bindings; conversion back always throws.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            #endregion IValueConverter Members 
        }

        #endregion MarginConverter class 

        #region WidthConverter class (1) 

        /// <summary>
        /// Width is the difference of the x positions of the activity's end and start. For example,
        /// x0 = 100 and x1 = 260 give 160. Non-regular tasks and a null DataContext give 0.
        /// </summary>
        private class WidthConverter : IValueConverter
        {
            #region IValueConverter Members (2) 

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                    return 0;

                GanttTaskItemBar taskBar = value as GanttTaskItemBar;

                DateTime startTime = DateTime.MinValue;
                DateTime finishTime = DateTime.MinValue;
                if (taskBar.IsRegularTask)
                {
                    startTime = taskBar.ActivityView.Activity.StartTime;
                    finishTime = taskBar.ActivityView.Activity.EndTime;

                    double x1 = taskBar.ConvertTimeToX(finishTime);
                    double x0 = taskBar.ConvertTimeToX(startTime);

                    return x1 - x0;
                }
                else
                    return 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            #endregion IValueConverter Members 
        }

        #endregion WidthConverter class 
    #endregion Nested Classes 
    }
}
