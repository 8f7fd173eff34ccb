/*
 * Renders one row of the time-scale header and keeps the shared time-unit cache for its view range
 * current. Each rebuild clears HeaderInfo's TimeUnitsCache for the current start and end, then
 * lets the base renderer compute the units. It stores a non-empty result back into the cache,
 * where GanttChartScaleBackground reads it. Height follows HeaderInfo.HeaderHeight. On load, the
 * header background binding and the item template from the TimeScaleHeaderDefinition are applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class TimeSpanHeader : ScaleRendererBase
    {

        #region Public properties
        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TimeSpanHeader),
            new PropertyMetadata(null, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(TimeSpanHeader), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to an empty string; any change calls the virtual UpdateTimeUnits, which runs
        /// this class's override.
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(TimeSpanHeader), new PropertyMetadata(string.Empty, new PropertyChangedCallback(TextFormatChangedCallback)));

        #endregion

        #region Contructors

        public TimeSpanHeader()
        {
            DefaultStyleKey = typeof(TimeSpanHeader);
            // The binding source is this control itself, so the height tracks its own HeaderInfo
            // rather than the DataContext.
            Binding bh = new Binding("HeaderInfo.HeaderHeight");
            bh.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(TimeSpanHeader.HeightProperty, bh);

            this.Loaded += new RoutedEventHandler(TimeSpanHeader_Loaded);
        }

        #endregion

        #region Overrides and component handlers

        protected override WorkTimeSchedule GetWorkTimeSchedule()
        {
            return this.WorkTimeSchedule;
        }

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        static void WorkTimeScheduleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TimeSpanHeader)sender).UpdateTimeUnits();
        }

        /// <summary>
        /// The range is cleared before the base rebuild so the cache never keeps units from an
        /// earlier layout; a null or empty result is not stored.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            if (this.HeaderInfo != null)
            {
                this.HeaderInfo.TimeUnitsCache.ClearTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime);
            }

            base.UpdateTimeUnits();

            if (this.HeaderInfo != null && this.TimeUnits != null && TimeUnits.Count > 0)
            {
                this.HeaderInfo.TimeUnitsCache.SetTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime, TimeUnits);
            }
        }

        void TimeSpanHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // ugly fix, cannot find a good way to bind the HeaderBackground
            Binding b = new Binding("GC.GanttChartHeaderBackground");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(HeaderBackgroundProperty, b);

            // The DataContext must be a TimeScaleHeaderDefinition when Loaded fires; its
            // TimeUnitTemplate replaces ItemTemplate only when set.
            TimeScaleHeaderDefinition headerInfo = this.DataContext as TimeScaleHeaderDefinition;
            if (headerInfo.TimeUnitTemplate != null)
            {
                this.ItemTemplate = headerInfo.TimeUnitTemplate;
            }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }

        static void TextFormatChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleRendererBase)d).UpdateTimeUnits();
        }
        #endregion

    }
}
