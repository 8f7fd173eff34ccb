/*
 * Data for one time-scale cell, shared by the header and chart views. Tag carries the cell's
 * value, which the header text fitting reads as a DateTime. TextFormat holds '|'-separated date
 * formats, and Width holds the cell's pixel size. IsHighlighted and IsWorkingTime are dependency
 * properties, so bound background cells repaint when they change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    [System.Diagnostics.DebuggerDisplay("TimeUnit: Tag={Tag}")]
    public class TimeUnit : DependencyObject
    {
        #region DPs
        /// <summary>
        /// Untyped here, but the header text fitter unboxes it as a DateTime.
        /// </summary>
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(TimeUnit), new PropertyMetadata(null));
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TimeUnit), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(TimeUnit), new PropertyMetadata(TimeScaleType.Days));
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TimeUnit), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true, so a unit counts as working time until it is set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsWorkingTimeProperty =
            DependencyProperty.Register("IsWorkingTime", typeof(bool), typeof(TimeUnit), new PropertyMetadata(true));
        #endregion

        public object Tag
        {
            get { return (object)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Plain CLR properties raise no change notice; the header reads them once, on Loaded.
        /// </summary>
        public string TextFormat
        {
            get;
            set;
        }

        public string ToolTipText
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the available width when fitting header text.
        /// </summary>
        public double Width
        {
            get;
            set;
        }

        public TimeScaleType Type
        {
            get { return (TimeScaleType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Indicates whether this TimeUnit is working or non-working time
        /// </summary>
        public bool IsWorkingTime
        {
            get { return (bool)GetValue(IsWorkingTimeProperty); }
            set { SetValue(IsWorkingTimeProperty, value); }
        }
    }
}
