/*
 * An items control whose items are time-scale header definitions. It pushes its view start time,
 * view end time and base unit width into every item. One shared callback does this whenever one of
 * those properties changes, and PrepareContainerForItemOverride does it again when an item gets a
 * container. Items that arrive later therefore start with the current values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ScalePanelRendererTimeType = System.DateTime;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class ScalePanelRendererBase : ItemsControl
    {
        #region BaseTimeUnitWidthProperty

        /// <summary>
        /// The default is 25 per base unit. Changes go through the shared callback below.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(ScalePanelRendererBase), 
            new PropertyMetadata(25d, PropertyChangedCallback));
        
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        #endregion

        #region ViewStartTimeProperty

        /// <summary>
        /// DateTime.UtcNow in the metadata is evaluated once, when the property is registered.
        /// Every instance without its own value shares that fixed moment.
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty =
            DependencyProperty.Register("ViewStartTime", typeof(ScalePanelRendererTimeType), typeof(ScalePanelRendererBase),
            new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        public ScalePanelRendererTimeType ViewStartTime
        {
            get { return (ScalePanelRendererTimeType)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        #endregion

        #region ViewEndTimeProperty

        public static readonly DependencyProperty ViewEndTimeProperty =
            DependencyProperty.Register("ViewEndTime", typeof(ScalePanelRendererTimeType), typeof(ScalePanelRendererBase),
            new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        public ScalePanelRendererTimeType ViewEndTime
        {
            get { return (ScalePanelRendererTimeType)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        #endregion

        /// <summary>
        /// The same callback is registered for all three properties, so OnUpdatedScaleTime has to
        /// tell them apart by e.Property.
        /// </summary>
        internal static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScalePanelRendererBase scaleRenderer = d as ScalePanelRendererBase;

            scaleRenderer.OnUpdatedScaleTime(e.Property, e.NewValue);
        }

        /// <summary>
        /// Picks the matching definition property by the identity of the changed property and
        /// copies newValue into every item. Any other property is ignored. Each item is cast to
        /// TimeScaleHeaderDefinition, so an item of another type would throw during the loop.
        /// Subclasses may override this to react differently.
        /// </summary>
        public virtual void OnUpdatedScaleTime(DependencyProperty prop, object newValue)
        {
            if (prop == ViewStartTimeProperty)
            {
                foreach (TimeScaleHeaderDefinition m in this.Items)
                {
                    m.SetValue(TimeScaleHeaderDefinition.StartTimeProperty, newValue);
                }
            }
            else if (prop == ViewEndTimeProperty)
            {
                foreach (TimeScaleHeaderDefinition m in this.Items)
                {
                    m.SetValue(TimeScaleHeaderDefinition.EndTimeProperty, newValue);
                }
            }
            else if (prop == BaseTimeUnitWidthProperty)
            {
                foreach (TimeScaleHeaderDefinition m in this.Items)
                {
                    m.SetValue(TimeScaleHeaderDefinition.BaseTimeUnitWidthProperty, newValue);
                }
            }

        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // This needs to be here. The ItemsSource may be injected after this control is created.
            // We must ensure that all TimeScaleHeaderDefinitions from TimeScaleDefnCollectionSource
            // are setup correctly.
            ((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.StartTimeProperty, ViewStartTime);
            ((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.EndTimeProperty, ViewEndTime);
            ((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.BaseTimeUnitWidthProperty, BaseTimeUnitWidth);
        }
    }
}
