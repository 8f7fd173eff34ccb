/*
 * Places one TimeUnit per SpecialLineInfo, with its Tag holding the info and its Width set to the
 * pixel distance from the view start to the info's LineDateTime. The list is rebuilt when the
 * collection changes, when the work-time schedule changes and when the control loads. How that
 * distance is counted depends on BaseTimeScaleType: fractional minutes, hours or days, whole
 * weeks, or calendar month and year differences. Collection-change handlers are attached when the
 * property is set and on Loaded, and detached on Unloaded and when the property is replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class SpecialLines : ScaleRendererBase
    {
        /// <summary>
        /// Setting SpecialLineInfos here fires SpecialLineInfosChanged, which attaches the change
        /// handler before the control ever loads.
        /// </summary>
        public SpecialLines()
        {
            this.DefaultStyleKey = typeof(SpecialLines);
            this.SpecialLineInfos = new ObservableCollection<SpecialLineInfo>();
            this.Unloaded += SpecialLines_Unloaded;
            this.Loaded += SpecialLines_Loaded;
        }

        private void SpecialLines_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.SpecialLineInfos != null)
            {
                // Removing before adding leaves exactly one handler whether or not Unloaded ran
                // before; the rebuild then picks up changes made while detached.
                SpecialLineInfos.CollectionChanged -= new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
                SpecialLineInfos.CollectionChanged += new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
                UpdateTimeUnits();
            }
        }

        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }

        public static readonly DependencyProperty SpecialLineInfosProperty =
            DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(SpecialLines), new PropertyMetadata(null, new PropertyChangedCallback(SpecialLineInfosChanged)));

        private static void SpecialLineInfosChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SpecialLines spLinesObj = (SpecialLines)sender;


            spLinesObj.UpdateSpecialLinesInfo(args);

        }

        /// <summary>
        /// Replacing the collection only moves the handler from the old collection to the new one;
        /// it does not rebuild, so the new items show on the next change, load or schedule update.
        /// </summary>
        private void UpdateSpecialLinesInfo(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                ObservableCollection<SpecialLineInfo> oldCol = args.OldValue as ObservableCollection<SpecialLineInfo>;
                oldCol.CollectionChanged -= new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
            if (args.NewValue != null)
            {
                ObservableCollection<SpecialLineInfo> newCol = args.NewValue as ObservableCollection<SpecialLineInfo>;
                newCol.CollectionChanged += new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
        }

        void spLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTimeUnits();
        }

        /// <summary>
        /// Detaches from the collection on unload. A later Loaded re-attaches, so a reloaded
        /// control keeps reacting to its changes.
        /// </summary>
        void SpecialLines_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.SpecialLineInfos != null)
            {
                SpecialLineInfos.CollectionChanged -= new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
        }

        protected override WorkTimeSchedule GetWorkTimeSchedule()
        {
            return this.WorkTimeSchedule;
        }

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(SpecialLines),
            new PropertyMetadata(null, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

        static void WorkTimeScheduleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SpecialLines)sender).UpdateTimeUnits();
        }

        /// <summary>
        /// The current TimeUnits are cleared in place first, so an empty view (end not after start)
        /// leaves an empty list rather than stale lines; otherwise a new TimeUnits replaces it at
        /// the end.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            if (this.TimeUnits != null)
            {
                this.TimeUnits.Clear();
            }

            if (this.ViewEndTime <= this.ViewStartTime)
            {
                return;
            }

            // When SpecialLineInfos is null, this list stays empty but is still assigned.
            TimeUnits units = new TimeUnits();
            if (this.SpecialLineInfos != null)
            {
                foreach (SpecialLineInfo info in this.SpecialLineInfos)
                {


                    TimeUnit unit = new TimeUnit();
                    // A date before the view start gives a negative span, which can give a
                    // negative Width.
                    TimeSpan timeSpanFromViewStartTime = info.LineDateTime - ViewStartTime;


                    unit.Tag = info;

                    // Only the six listed scale types set Type and Width; for any other value the
                    // unit is added with just its Tag.
                    switch (this.BaseTimeScaleType)
                    {
                        case TimeScaleType.Minutes:
                            unit.Type = TimeScaleType.Minutes;
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(
                                this.BaseTimeScaleType, TimeScaleType.Minutes, timeSpanFromViewStartTime.TotalMinutes)
                                * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Hours:
                            unit.Type = TimeScaleType.Hours;
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(
                                this.BaseTimeScaleType, TimeScaleType.Hours, timeSpanFromViewStartTime.TotalHours)
                                * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Days:
                            unit.Type = TimeScaleType.Days;
                            unit.Tag = info;
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(
                                this.BaseTimeScaleType, TimeScaleType.Days, timeSpanFromViewStartTime.TotalDays)
                                * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Weeks:
                            unit.Type = TimeScaleType.Weeks;
                            unit.Tag = info;
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(
                                this.BaseTimeScaleType, TimeScaleType.Weeks, (int)(timeSpanFromViewStartTime.TotalDays / 7))
                                * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Months:
                            unit.Type = TimeScaleType.Months;
                            unit.Tag = info;
                            DateTime curDateTime = this.ViewStartTime;
                            // Month distance counted as calendar months, ignoring the day. For
                            // example, a view start in March 2020 and a line date in May 2021 give
                            // 12 + 2 = 14; a line date in January 2021 gives 12 - 2 = 10.
                            int wholeMonthsOffset = (info.LineDateTime.Year - curDateTime.Year) * 12;
                            int monthsDelta = (info.LineDateTime.Month - curDateTime.Month);
                            wholeMonthsOffset += monthsDelta;
                            

                            // The month count is passed with TimeScaleType.Months, so each month is
                            // converted as one month.
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Months, wholeMonthsOffset)
                                * this.BaseTimeUnitWidth;
                            break;
                        // Only the year numbers count: a view start in December and a line date in
                        // the following January give a difference of 1.
                        case TimeScaleType.Years:
                            unit.Type = TimeScaleType.Years;
                            unit.Tag = info;
                            // The year difference is passed with TimeScaleType.Years, so each year
                            // is converted as one year.
                            unit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Years, (info.LineDateTime.Year - this.ViewStartTime.Year))
                                * this.BaseTimeUnitWidth;
                            break;
                    }
                    units.Add(unit);
                }
            }
            this.TimeUnits = units;
        }

        /// <summary>
        /// Ctrl+Left is marked handled before the base runs, so routed handlers that honor Handled
        /// skip it; other keys pass through unchanged.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

    }
}
