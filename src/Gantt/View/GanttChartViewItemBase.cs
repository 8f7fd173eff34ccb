/*
 * Provides the shared base for WPF controls drawn as items in a Gantt chart row. It binds the time
 * scale, view range, row height and work schedule from the owning items control, and sends changes
 * of those values through one static callback into the abstract OnUpdateUI. Brush changes instead
 * flip a private boolean dependency property, whose own callback runs the abstract UpdateColors. A
 * CustomColorBinding acts as a template: its Path and Converter are copied into a new binding on a
 * property chosen by the derived class, with a source object the derived class also supplies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public abstract class GanttChartViewItemBase : ContentControl
    {

        /// <summary>
        /// Changing this value rebuilds the derived item's color binding through
        /// CustomColorBindingChanged and UpdateColorBinding.
        /// </summary>
        public static readonly DependencyProperty CustomColorBindingProperty = DependencyProperty.Register("CustomColorBinding",
            typeof(Binding), typeof(GanttChartViewItemBase), new PropertyMetadata(null, CustomColorBindingChanged));

        /// <summary>
        /// The constructor binds this from the parent. Like the other layout and time properties
        /// below, any change goes to PropertyChangedCallback and from there to OnUpdateUI.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register("BaseTimeScaleType",
            typeof(TimeScaleType),
            typeof(GanttChartViewItemBase), new PropertyMetadata(TimeScaleType.Hours, PropertyChangedCallback));

        /// <summary>
        /// The three default brushes share DefaultColorsChanged, so setting any of them reaches
        /// UpdateColors through the ColorsChanged toggle.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register("TaskItemBarStroke",
            typeof(Brush),
            typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));

        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register("SummaryItemBarStroke",
            typeof(Brush),
            typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));

        public static readonly DependencyProperty DependencyLineBarStrokeProperty = DependencyProperty.Register("DependencyLineBarStroke",
            typeof(Brush),
            typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));

        /// <summary>
        /// The 25.0 default applies only until the constructor's binding to the parent's
        /// BaseTimeUnitWidth supplies a value.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register("BaseTimeUnitWidth",
            typeof(double),
            typeof(GanttChartViewItemBase), new PropertyMetadata(25.0, PropertyChangedCallback));

        /// <summary>
        /// The DateTime.UtcNow default is evaluated once, when the metadata is created. Every
        /// instance without a value therefore shares that same instant, and ClearBindings returns
        /// the view range to it.
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty = DependencyProperty.Register("ViewStartTime",
            typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        public static readonly DependencyProperty ViewEndTimeProperty = DependencyProperty.Register("ViewEndTime",
            typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        /// <summary>
        /// StartTime and EndTime, unlike the view range, are not bound by the constructor, but
        /// their changes still reach OnUpdateUI.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime",
            typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime",
            typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register("WorkTimeSchedule",
            typeof(WorkTimeSchedule), typeof(GanttChartViewItemBase), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// The value itself carries no meaning; only the flip matters. Each toggle stores the
        /// opposite of the current value, so WPF always sees a change and runs
        /// ColorsChangedChanged.
        /// </summary>
        private static readonly DependencyProperty ColorsChangedProperty = DependencyProperty.Register("ColorsChanged", 
            typeof(bool),typeof(GanttChartViewItemBase), new PropertyMetadata(true,ColorsChangedChanged));

        /// <summary>
        /// Owning items control, set once in the constructor. It is the source of every constructor
        /// binding and the starting point for ancestor lookups.
        /// </summary>
        GanttItemsControlBase _parent;

        // this are used to resolve bar strokes 
        public static readonly DependencyProperty ResolvedBarStrokeProperty = DependencyProperty.Register("ResolvedBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));
        /// <summary>
        /// The resolved strokes have no change callback; they only hold values that other code
        /// assigns.
        /// </summary>
        public static readonly DependencyProperty ResolvedSummaryItemBarStrokeProperty = DependencyProperty.Register("ResolvedSummaryItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ResolvedDependencyLineStrokeProperty = DependencyProperty.Register("ResolvedDependencyLineStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));

        GanttBase _gbase;
        protected GanttBase GanttBase
        {
            get
            {
                // The lookup result is cached only when it is non-null, so while no ancestor is
                // found, each access searches again.
                if (_gbase == null)
                {
                    _gbase = _parent.FindAncestor<GanttBase>();
                }
                return _gbase;
            }
        }

        GanttChart _gchart;
        protected internal GanttChart GanttChart
        {
            get
            {
                // This uses the same lazy lookup as GanttBase, caching only a non-null result.
                if (_gchart == null)
                {
                    _gchart = _parent.FindAncestor<GanttChart>();
                }
                return _gchart;
            }
        }

        // each derived control should declare this method to get the dependency property so a custom color binding can be performed
        protected abstract DependencyProperty GetItemSpecificLookProperty();

        // the data source used to create the custom color bindings. this can be any object with a Path property on it.
        protected abstract object GetDataSourceForColorBinding();

        /// <summary>
        /// Supplies the ConverterParameter for the binding that UpdateColorBinding builds, because
        /// the template binding's own parameter is not copied.
        /// </summary>
        protected abstract object GetConverterParamForColorBinding();

        /// <summary>
        /// Rebuilds the binding on the derived class's look property. Only Path and Converter come
        /// from CustomColorBinding, while Source and ConverterParameter come from the derived
        /// class, so the template's own Source and parameter are ignored. With a null template, the
        /// property's local value, including any earlier binding, is removed.
        /// </summary>
        protected void UpdateColorBinding()
        {
            var dataSource = GetDataSourceForColorBinding();
            // With no data source, nothing changes and UpdateColors is not called, so any earlier
            // binding stays in place.
            if (dataSource == null)
                return;
            var customColorBinding = CustomColorBinding;
            if (customColorBinding==null)
            {
                ClearValue(GetItemSpecificLookProperty());
            }
            else
            {
                var binding = new Binding();
                binding.Source = dataSource;
                binding.Path = customColorBinding.Path;
                binding.Converter = customColorBinding.Converter;
                binding.ConverterParameter = GetConverterParamForColorBinding();
                SetBinding(GetItemSpecificLookProperty(), binding);
            }
            // Runs once after the binding is set or cleared, so colors reflect the new state
            // directly.
            UpdateColors();
        }

        /// <summary>
        /// Shared change callback for all layout and time properties. It forwards to the instance's
        /// virtual method, so derived classes can react to a specific property through e.Property.
        /// </summary>
        internal static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GanttChartViewItemBase;
            control.OnBoundPropertyChanged(e);
        }

        // default is just call into the control to update
        protected virtual void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            OnUpdateUI();
        }

        // control dependent properties
        protected static void ItemSpecificColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GanttChartViewItemBase;
            // when these change do the same like when defaults change
            // have another dependecy property to detect a change
            control.ColorsChanged = !control.ColorsChanged;
        }
        // default color changed (of parent control)
        internal static void DefaultColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GanttChartViewItemBase;
            control.ColorsChanged = !control.ColorsChanged;
        }
        protected abstract void UpdateColors();

        /// <summary>
        /// Runs on every flip of ColorsChanged, which is the path from brush changes to
        /// UpdateColors.
        /// </summary>
        private static void ColorsChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GanttChartViewItemBase;
            control.UpdateColors();
        }

        public abstract void OnUpdateUI();

        /// <summary>
        /// Each binding uses the parent as its Source and reads the property of the same name, with
        /// three exceptions. ViewStartTime and ViewEndTime read the parent's StartTime and EndTime,
        /// and Height follows RowHeight, so each item matches the row height.
        /// </summary>
        public GanttChartViewItemBase(GanttItemsControlBase parent)
        {
            _parent = parent;

            Binding binding;

            // When a bound value differs from its default, SetBinding can raise the change
            // callback at once, so OnUpdateUI may run before the derived constructor body has
            // executed.
            binding = new Binding("BaseTimeScaleType");
            binding.Source = parent;
            SetBinding(BaseTimeScaleTypeProperty, binding);

            binding = new Binding("BaseTimeUnitWidth");
            binding.Source = parent;
            SetBinding(BaseTimeUnitWidthProperty, binding);

            binding = new Binding("StartTime");
            binding.Source = parent;
            SetBinding(ViewStartTimeProperty, binding);

            binding = new Binding("EndTime");
            binding.Source = parent;
            SetBinding(ViewEndTimeProperty, binding);

            binding = new Binding("RowHeight");
            binding.Source = parent;
            SetBinding(HeightProperty, binding);

            binding = new Binding("WorkTimeSchedule");
            binding.Source = parent;
            SetBinding(WorkTimeScheduleProperty, binding);
        }

        /// <summary>
        /// ClearValue removes these bindings to the parent, so the properties return to their
        /// metadata defaults and stop following it. The item is then collapsed rather than removed
        /// from the tree.
        /// </summary>
        internal virtual void ClearBindings()
        {
            ClearValue(BaseTimeScaleTypeProperty);
            ClearValue(ViewStartTimeProperty);
            ClearValue(ViewEndTimeProperty);
            ClearValue(WorkTimeScheduleProperty);
            Visibility= Visibility.Collapsed;
        }

        public Binding CustomColorBinding
        {
            get { return (Binding)GetValue(CustomColorBindingProperty); }
            set { SetValue(CustomColorBindingProperty, value); }
        }

        private static void CustomColorBindingChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var task = ((GanttChartViewItemBase)source);
            task.UpdateColorBinding();
        }


        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            // The setter is internal, so code outside the assembly cannot assign this value
            // through the property.
            internal set  { SetValue(BaseTimeScaleTypeProperty, value);}
        }

        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        public DateTime ViewStartTime
        {
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        /// <summary>
        /// Protected so derived classes can flip it, as ItemSpecificColorsChanged does, to force a
        /// call to UpdateColors.
        /// </summary>
        protected bool ColorsChanged
        {
            get { return (bool)GetValue(ColorsChangedProperty); }
            set { SetValue(ColorsChangedProperty, value); }
        }

        public Brush ResolvedBarStroke
        {
            get { return (Brush)GetValue(ResolvedBarStrokeProperty); }
            set { SetValue(ResolvedBarStrokeProperty, value); }
        }

        public Brush ResolvedSummaryItemBarStroke
        {
            get { return (Brush)GetValue(ResolvedSummaryItemBarStrokeProperty); }
            set { SetValue(ResolvedSummaryItemBarStrokeProperty, value); }
        }

        public Brush ResolvedDependencyLineStroke
        {
            get { return (Brush)GetValue(ResolvedDependencyLineStrokeProperty); }
            set { SetValue(ResolvedDependencyLineStrokeProperty, value); }
        }
    }

}
