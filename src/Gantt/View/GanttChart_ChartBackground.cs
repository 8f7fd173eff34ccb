/*
 * Paints user-defined time ranges behind the chart, one sized container per range.
 * GanttChartCustomRangeBackground gathers the fixed ranges from DiscreetCustomRanges plus
 * repeating ranges supplied through an event for the current view. It keeps those that overlap the
 * view and turns each into a CustomRangeTimeUnit with a pixel width and left offset. Each unit is
 * shown by a GanttCustomRangeBackground, which binds its Width and Canvas.Left to that unit and
 * keeps its Height equal to the parent's ActualHeight. The list is rebuilt when the ranges object
 * is replaced, when its discrete collection changes, and when the template is applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttChartCustomRangeBackground : GanttChartScaleBackground
    {
        #region Public members

        /// <summary>
        /// On replacement the old value's DiscreetCustomRanges loses the change handler and the new
        /// one gains it, so only the current collection triggers rebuilds.
        /// </summary>
        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
            DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttChartCustomRangeBackground),
                new PropertyMetadata(null, new PropertyChangedCallback(CustomRangesChanged)));

        #endregion

        #region Contructors

        public GanttChartCustomRangeBackground()
        {
            this.DefaultStyleKey = typeof(GanttChartCustomRangeBackground);
        }

        #endregion

        #region Overrides and component handlers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.UpdateTimeUnits();
        }

        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        static void CustomRangesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttChartCustomRangeBackground gcrb = (GanttChartCustomRangeBackground)sender;

            if (args.OldValue != null)
            {
                gcrb.CustomRangeUnset(args.OldValue as CustomRangesInfos);
            }

            if (args.NewValue != null)
            {
                gcrb.CustomRangeSet(args.NewValue as CustomRangesInfos);
            }

            gcrb.UpdateTimeUnits();
        }

        void CustomRangeUnset(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged -= new NotifyCollectionChangedEventHandler(DiscreetCustomRanges_CollectionChanged);
        }

        void CustomRangeSet(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged += new NotifyCollectionChangedEventHandler(DiscreetCustomRanges_CollectionChanged);
        }

        void DiscreetCustomRanges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateTimeUnits();
        }

        #endregion

        #region Scale rendering

        /// <summary>
        /// Replaces the cache-based version of the base class entirely. ItemsSource is cleared
        /// first and stays null when the view is empty (end not after start) or no ranges object is
        /// set.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            this.ItemsSource = null;

            if (this.ViewEndTime <= this.ViewStartTime || this.CustomChartBackgroundRanges == null)
            {
                return;
            }

            List<CustomRangeTimeUnit> units = new List<CustomRangeTimeUnit>();
            List<CustomRangeInfo> infos = new List<CustomRangeInfo>();

            foreach (var info in CustomChartBackgroundRanges.DiscreetCustomRanges)
            {
                infos.Add(info);
            }

            // Handlers of this event receive the view start and end; whatever ranges the args hold
            // after the raise are appended to the discrete ones for this pass only.
            CustomRangeInformationEventArgs rangeArgs = new CustomRangeInformationEventArgs(this.ViewStartTime, this.ViewEndTime);
            CustomChartBackgroundRanges.RaiseProvideRepeatingCustomRanges(rangeArgs);

            foreach (var info in rangeArgs.CustomRanges)
            {
                infos.Add(info);
            }

            // A range that only touches the view fails all three tests below and gets no unit: one
            // ending exactly at ViewStartTime, or starting exactly at ViewEndTime.
            foreach (CustomRangeInfo info in infos)
            {
                // A range is kept when its start or its end lies inside the view, or when it
                // starts before the view and ends after it.
                if ((info.StartTime >= this.ViewStartTime && info.StartTime < this.ViewEndTime)
                    || (info.EndTime > this.ViewStartTime && info.EndTime <= this.ViewEndTime)
                    || (info.StartTime < this.ViewStartTime && info.EndTime > this.ViewEndTime))
                {
                    // Width is the range length in hours, converted to base scale units and scaled
                    // by BaseTimeUnitWidth; a range from 10:00 to 13:30 gives an hour count of
                    // 3.5.
                    TimeSpan timeSpanBetween = info.EndTime - info.StartTime;
                    TimeScaleType timeType = TimeScaleType.Hours;
                    double totalHours = timeSpanBetween.TotalHours;

                    double width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType,
                        timeType, totalHours) * this.BaseTimeUnitWidth;

                    // Left uses the same conversion on the distance from the view start, so it is
                    // negative for a range that begins before the view; a view starting at 08:00
                    // and a range at 10:00 give 2 hours.
                    timeSpanBetween = info.StartTime - this.ViewStartTime;
                    totalHours = timeSpanBetween.TotalHours;

                    double left = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType,
                        timeType, totalHours) * this.BaseTimeUnitWidth;

                    units.Add(new CustomRangeTimeUnit(width, left, info));
                }
            }

            this.ItemsSource = units;

        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GanttCustomRangeBackground(this);
        }

        /// <summary>
        /// The base call is GanttChartScaleBackground's, which also calls ClearBindings on the
        /// element.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttCustomRangeBackground)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
    /// <summary>
    /// Item container for one CustomRangeTimeUnit; the parent is kept so the container can follow
    /// its height and later unsubscribe from its SizeChanged event.
    /// </summary>
    public class GanttCustomRangeBackground : ContentControl, ICanClearBindings
    {
        GanttChartCustomRangeBackground _parent;

        public GanttCustomRangeBackground(GanttChartCustomRangeBackground parent)
        {
            _parent = parent;

            // Both paths have no source, so they resolve against the DataContext, which
            // OnApplyTemplate expects to be a CustomRangeTimeUnit.
            Binding bw = new Binding("Width");
            SetBinding(ContentControl.WidthProperty, bw);

            Binding bl = new Binding("CanvasLeft");
            SetBinding(Canvas.LeftProperty, bl);

            // Subscribed here and again on Loaded; the Loaded handler removes first, so only one
            // handler stays attached.
            parent.SizeChanged += new SizeChangedEventHandler(parent_SizeChanged);
            this.Loaded += new RoutedEventHandler(GanttCustomRangeBackground_Loaded);
            this.Unloaded += new RoutedEventHandler(GanttCustomRangeBackground_Unloaded);
        }

        void GanttCustomRangeBackground_Loaded(object sender, RoutedEventArgs e)
        {
            _parent.SizeChanged -= new SizeChangedEventHandler(parent_SizeChanged);
            _parent.SizeChanged += new SizeChangedEventHandler(parent_SizeChanged);
            UpdateHeight();
        }

        /// <summary>
        /// Unloaded and ClearBindings both detach from the parent, so a container that is out of
        /// the tree no longer follows its size.
        /// </summary>
        void GanttCustomRangeBackground_Unloaded(object sender, RoutedEventArgs e)
        {
            _parent.SizeChanged -= new SizeChangedEventHandler(parent_SizeChanged);
        }

        void parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHeight();
        }

        void UpdateHeight()
        {
            this.Height = _parent.ActualHeight;
        }

        /// <summary>
        /// By now the DataContext must be a CustomRangeTimeUnit and the template must hold a
        /// ContentPresenter, or the cast or the call on cp fails.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var cp = this.GetChild<ContentPresenter>(false);
            cp.VerticalAlignment = VerticalAlignment.Stretch;
            this.ContentTemplate = ((CustomRangeTimeUnit)this.DataContext).ContentTemplate;

            this.UpdateHeight();
        }

        #region ICanClearBindings Members

        /// <summary>
        /// Called through the base class's ClearContainerForItemOverride when this container is
        /// released from its item.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(Canvas.LeftProperty);
            this.ClearValue(ContentControl.WidthProperty);
            _parent.SizeChanged -= new SizeChangedEventHandler(parent_SizeChanged);
        }

        #endregion
    }
}
