/*
 * Paints the background cell for one time unit in the chart grid. The constructor binds Level to
 * the parent scale background, binds the two brushes to the nearest GanttChartBackground ancestor,
 * and binds IsWorkingTime to the TimeUnit that arrives as content. Setting Content also sets
 * TimeUnit and, when header-hover highlighting is on, binds IsHighlighted to that unit. A change
 * to any of the five properties with a callback runs OnRecomputeLookAndFeel. That method picks the
 * highlight fill, the working or non-working brush, or a transparent cell with a right border.
 * ClearBindings undoes the constructor bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttTimeUnitBackground : ContentControl, ICanClearBindings
    {
        #region DependencyProperties
        /// <summary>
        /// No change callback, so a new TimeUnit repaints the cell only through the IsWorkingTime
        /// binding that reads through it.
        /// </summary>
        public static readonly DependencyProperty TimeUnitProperty =
            DependencyProperty.Register("TimeUnit", typeof(TimeUnit), typeof(GanttTimeUnitBackground), new PropertyMetadata(null));
        public static readonly DependencyProperty IsWorkingTimeProperty =
            DependencyProperty.Register("IsWorkingTime", typeof(bool), typeof(GanttTimeUnitBackground), new PropertyMetadata(true, PropertyChangedCallback));
        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
            DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttTimeUnitBackground), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
            DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttTimeUnitBackground), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(GanttTimeUnitBackground), new PropertyMetadata(TimeScaleType.Days));
        /// <summary>
        /// Default -1 matches neither level branch of OnRecomputeLookAndFeel, so until the binding
        /// supplies 0 or 1 only the highlight case sets a background.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level", typeof(int), typeof(GanttTimeUnitBackground), new PropertyMetadata(-1, PropertyChangedCallback));
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttTimeUnitBackground), new PropertyMetadata(false, PropertyChangedCallback));
        #endregion

        /// <summary>
        /// Scale background that created this cell; it is the source of Level, of the chart whose
        /// highlight fill is used, and of the highlight behavior flags.
        /// </summary>
        private GanttChartScaleBackground _parent;
        public GanttTimeUnitBackground(GanttChartScaleBackground parent)
        {
            DefaultStyleKey = typeof(GanttTimeUnitBackground);
            _parent = parent;

            Binding b = new Binding("Level");
            b.Source = parent;
            this.SetBinding(LevelProperty, b);

            b = new Binding("WorkingTimeBackground");
            // The ancestor is resolved once here, and the binding keeps that source afterwards.
            b.Source = parent.FindAncestor<GanttChartBackground>();
            this.SetBinding(WorkingTimeBackgroundProperty, b);

            b = new Binding("NonWorkingTimeBackground");
            b.Source = parent.FindAncestor<GanttChartBackground>();
            this.SetBinding(NonWorkingTimeBackgroundProperty, b);

            // The path runs relative to this control through TimeUnit, so it follows whatever unit
            // OnContentChanged assigns and yields the default true while TimeUnit is null.
            b = new Binding("TimeUnit.IsWorkingTime");
            b.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
            this.SetBinding(IsWorkingTimeProperty, b);
        }

        /// <summary>
        /// Clears the four bindings made in the constructor; the IsHighlighted binding made in
        /// OnContentChanged is left in place.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(LevelProperty);
            this.ClearValue(IsWorkingTimeProperty);
            this.ClearValue(WorkingTimeBackgroundProperty);
            this.ClearValue(NonWorkingTimeBackgroundProperty);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            this.TimeUnit = newContent as TimeUnit;
            // Bitwise test: the hover flag must be set in HighlightBehavior, and other flags may
            // be combined with it.
            if (_parent != null && (_parent.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover) == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover && this.TimeUnit != null)
            {
                Binding b = new Binding("IsHighlighted");
                b.Source = this.TimeUnit;
                this.SetBinding(IsHighlightedProperty, b);
            }
            else
            {
                // The local value replaces any earlier IsHighlighted binding, so content that is
                // not a TimeUnit, or a disabled hover flag, stops the cell from following an
                // earlier unit.
                IsHighlighted = false;
            }
        }


        #region Properties

        public TimeUnit TimeUnit
        {
            get { return (TimeUnit)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); }
        }


        /// <summary>
        /// Is this TimeUnit in working time
        /// </summary>
        public bool IsWorkingTime
        {
            get { return (bool)GetValue(IsWorkingTimeProperty); }
            set { SetValue(IsWorkingTimeProperty, value); }
        }

        /// <summary>
        /// Background Brush for non-working time
        /// </summary>
        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Background Brush for working time
        /// </summary>
        public Brush WorkingTimeBackground
        {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        public TimeScaleType Type
        {
            get { return (TimeScaleType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }


        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        #endregion

        /// <summary>
        /// Shared by five properties; every change recomputes the whole look rather than the single
        /// affected value.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttTimeUnitBackground b = d as GanttTimeUnitBackground;
            b.OnRecomputeLookAndFeel();
        }

        private void OnRecomputeLookAndFeel()
        {
            // Highlight wins over level. The test reads TimeUnit.IsHighlighted directly; the bound
            // IsHighlighted property only triggers the recompute.
            if (this.TimeUnit != null && _parent.GanttChart != null && this.TimeUnit.IsHighlighted)
            {
                this.Background = _parent.GanttChart.TimeUnitHighlightFill;
            }
            else
                if (this.Level == 0)
                {
                    // Level 0 cells show shading, e.g. a unit whose IsWorkingTime is false gets
                    // NonWorkingTimeBackground.
                    if (this.IsWorkingTime)
                    {
                        this.Background = this.WorkingTimeBackground;
                    }
                    else
                    {
                        this.Background = this.NonWorkingTimeBackground;
                    }
                    // Zero thickness so shaded level 0 cells sit edge to edge.
                    this.BorderThickness = new Thickness();
                }
                else
                    if (this.Level == 1)
                    {
                        // Level 1 cells are transparent with only a one-pixel right border, which
                        // draws a divider per unit; any other level leaves Background unchanged.
                        this.Background = new SolidColorBrush(Colors.Transparent);
                        this.BorderThickness = new Thickness(0, 0, 1, 0);
                    }
        }
    }
}
