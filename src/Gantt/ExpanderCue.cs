using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Media.Effects;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Clickable marker that switches a task row between expanded and collapsed, showing this
    /// through the "Expanded" and "Collapsed" visual states.
    /// </summary>
    public class ExpanderCue : Control
    {

        #region DependencyProperty

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ExpanderCue), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the cue ignores mouse interaction.
        /// </summary>
        /// <value><c>true</c> if the cue is read-only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpanderCue),
            new PropertyMetadata(false, new PropertyChangedCallback(IsExpandedChangedHandler)));
        public bool UseTransitions { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set
            {
                SetValue(IsExpandedProperty, value);

            }
        }
        protected RotateTransform ExpanderRotateTranform { get; private set; }
        static void IsExpandedChangedHandler(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

            ExpanderCue expCue = obj as ExpanderCue;
            // Animates only when the instance allows transitions, which it does only after its
            // template has been applied.
            expCue.SetVisualState(true);
        }



        #endregion


        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpanderCue"/> class.
        /// </summary>
        public ExpanderCue()
        {
            base.DefaultStyleKey = typeof(ExpanderCue);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SimpleExpander_MouseLeftButtonDown);
            UseTransitions = false;
            this.Loaded += ExpanderCue_Loaded;
        }
  
        void ExpanderCue_Loaded(object sender, RoutedEventArgs e)
        {
            GanttBase gb = this.FindAncestor<GanttBase>();
        }
        #endregion

        #region Mouse events

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (!IsReadOnly)
            {
                // Shows a shadow on hover, but only on a cue that can be clicked.
                this.Effect = new DropShadowEffect()
                {
                    Color = Colors.Black,
                    Direction = 320,
                    ShadowDepth = 2,
                    BlurRadius = 5,
                    Opacity = 0.75,
                };
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaves the effect alone when the cue is read-only, so one set elsewhere is kept.
            if (!IsReadOnly)
            {
                this.Effect = null;
            }
        }
        #endregion
        #region Loaded
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a polygon named "Triangle", or this line throws.
            ExpanderRotateTranform = (base.GetTemplateChild("Triangle") as Polygon).RenderTransform as RotateTransform;
            // Sets the first state with no animation, so a cue that starts expanded does not
            // animate on load.
            SetVisualState(false);
            UseTransitions = true;
        }
        #endregion

        #region Others
        void SetVisualState(bool useTransitions)
        {
            useTransitions = useTransitions && UseTransitions;
            if (IsExpanded)
            {
                VisualStateManager.GoToState(this, "Expanded", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Collapsed", useTransitions);
            }
        }
        void SimpleExpander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsReadOnly)
            {
                IsExpanded = !IsExpanded;
                // Marking the click handled stops it from reaching the row underneath.
                e.Handled = true;
            }
        }
        #endregion
    }
}
