/*
 * Presents one activity of the Gantt model as a WPF element, exposing its hierarchy, indentation,
 * expansion, selection, highlight and predecessor text as dependency properties. The constructor
 * subscribes to the activity's child list and property changes. From then on, a change in either
 * place recomputes IsParent, IsRegularTask and the indent width. The predecessor string works both
 * ways: a value written into PredecessorIndexString rebuilds the model's dependencies for this
 * activity, and the activity's own string is copied back. A guard flag stops that copy-back from
 * rebuilding the dependencies again. Dispose undoes the subscriptions and bindings that the
 * constructor sets up.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttActivityView : FrameworkElement, IActivityView
    {
        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).OnIsHighlightedChanged();
        }

        /// <summary>
        /// Passes the new highlight state of this view's activity to the owning control.
        /// </summary>
        internal void OnIsHighlightedChanged()
        {
            GC.OnActivityHighlighted(Activity, IsHighlighted);
        }

        public IGanttModel Model { get; private set; }

        /// <summary>
        /// Holds the control passed to the constructor; highlight changes are reported to it.
        /// </summary>
        private GanttControl GC { get; set; }

        /// <summary>
        /// Returns the element itself; assigning to it has no effect.
        /// </summary>
        public GanttActivityView Self
        {
            get { return this; }
            set { }
        }

        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }

        public double IndentWidth
        {
            get { return (double)GetValue(IndentWidthProperty); }
            set { SetValue(IndentWidthProperty, value); }
        }
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
        }

        public double SelectionFillOpacity
        {
            get { return (double)GetValue(SelectionFillOpacityProperty); }
        }

        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }
        /// <summary>
        /// Defaults to 0; the constructor binds it to the parent view's IndentLevel through
        /// ParentViewToIndentConverter, and any change recomputes IndentWidth.
        /// </summary>
        public static readonly DependencyProperty IndentLevelProperty =
            DependencyProperty.Register("IndentLevel", typeof(int), typeof(GanttActivityView),
            new PropertyMetadata(0, IsParentAndIndentLevelChangedCallback));

        /// <summary>
        /// The default is true, but the constructor copies the activity's own IsExpanded over it.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof (bool),
            typeof (GanttActivityView), new PropertyMetadata(true, IsExpandedChangedCallback));
        
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool),
            typeof(GanttActivityView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool),
            typeof(GanttActivityView), new PropertyMetadata(false));
        
        /// <summary>
        /// Set from the activity's child count in OnChildListChanged; it feeds both the indent
        /// width and the regular-task flag.
        /// </summary>
        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof (bool),
            typeof (GanttActivityView),
            new PropertyMetadata(false, IsParentAndIndentLevelChangedCallback));

        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool),
            typeof(GanttActivityView), 
            new PropertyMetadata(true));
        
        public static readonly DependencyProperty IndentWidthProperty =
            DependencyProperty.Register("IndentWidth", typeof(double),
            typeof(GanttActivityView),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush),
            typeof(GanttActivityView),
            new PropertyMetadata(null));
       
        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double),
            typeof(GanttActivityView),
            new PropertyMetadata(1.0));

        public static readonly DependencyProperty SelectionFillProperty 
            = DependencyProperty.Register("SelectionFill", typeof(Brush),
            typeof(GanttActivityView), 
            new PropertyMetadata(null));

        /// <summary>
        /// A change is passed to the control via IsHighlightedChanged.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttActivityView),
            new PropertyMetadata(false, IsHighlightedChanged));

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttActivityView),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ParentActivityProperty =
            DependencyProperty.Register("ParentActivity", typeof(IActivity),
            typeof(GanttActivityView),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ParentViewProperty =
            DependencyProperty.Register("ParentView", typeof(IActivityView),
            typeof(GanttActivityView),
            new PropertyMetadata(null));

        /// <summary>
        /// The change callback rebuilds this activity's dependencies from the new text unless
        /// _ignorePredUpdates is set; as with any dependency property, it fires only when the value
        /// really differs.
        /// </summary>
        public static readonly DependencyProperty PredecessorIndexStringProperty =
            DependencyProperty.Register("PredecessorIndexString", typeof(String),
            typeof(GanttActivityView),
            new PropertyMetadata(String.Empty, PredIndexStringChanged));

        private static void IsExpandedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).OnExpandedChanged();
        }

        public event EventHandler ExpandedChanged;

        #pragma warning disable
        /// <summary>
        /// Raises ExpandedChanged inside a DelayUpdates scope that ends once every handler has
        /// returned.
        /// </summary>
        private void OnExpandedChanged()
        {
            using (new DelayUpdates())
            {
                if (ExpandedChanged != null)
                    ExpandedChanged(this, EventArgs.Empty);
            }
        }
        #pragma warning restore

        private static void IsParentAndIndentLevelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).UpdateIndentWidth();
        }

        /// <summary>
        /// Width comes from the shared table rule for the current level and parent state; it runs
        /// whenever IndentLevel or IsParent changes, and once at the end of the constructor.
        /// </summary>
        private void UpdateIndentWidth()
        {
            #pragma warning disable
            IndentWidth = GanttTableBase.LevelToIndentWidth(IndentLevel, IsParent);
        }

        /// <summary>
        /// The order matters: the activity field must be set before OnChildListChanged and
        /// OnTimesChanged read Activity, and ParentView must be set before the Self-relative
        /// bindings resolve their ParentView paths.
        /// </summary>
        public GanttActivityView(IActivity activity, IActivityView parentView, IGanttModel model, GanttControl gc)
        {
            this.activity = activity;

            // Starts in the activity's expansion state; this raises ExpandedChanged only if it
            // differs from the default true, and at that point no handler can be attached yet.
            this.IsExpanded = activity.IsExpanded;
            this.ParentView = parentView;
            this.Model = model;
            this.GC = gc;

            this.activity.ChildActivities.CollectionChanged += ChildActivities_CollectionChanged;

            this.activity.PropertyChanged += activity_PropertyChanged;

            // Sets IsParent from the current children and then computes IsRegularTask.
            OnChildListChanged();

            OnTimesChanged();

            // ParentActivity follows ParentView.Activity, so it updates on its own when
            // ReparentView swaps the parent.
            Binding binding = new Binding("ParentView.Activity")
                                  {
                                      RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                                  };
            this.SetBinding(ParentActivityProperty, binding);

            // The indent level follows the parent view's IndentLevel as changed by
            // ParentViewToIndentConverter; with no parent, the binding path cannot resolve.
            binding = new Binding("ParentView.IndentLevel")
                          {
                              RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                              Converter = new ParentViewToIndentConverter()
                          };
            this.SetBinding(IndentLevelProperty, binding);

            // Copies the path, converter and parameter of the control's read-only binding but
            // resolves them against this view, so that path must be written relative to a
            // GanttActivityView.
            if (gc.IsTaskReadOnlyBinding != null)
            {
                binding = new Binding();
                binding.Path = gc.IsTaskReadOnlyBinding.Path;
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                binding.Converter = gc.IsTaskReadOnlyBinding.Converter;
                binding.ConverterParameter = gc.IsTaskReadOnlyBinding.ConverterParameter;
                this.SetBinding(IsReadOnlyProperty, binding);
            }

            // Loads the activity's predecessor text with the guard on, so building the view never
            // rebuilds dependencies.
            RefreshPredString(true);

            // Runs explicitly in case neither IndentLevel nor IsParent moved off its default,
            // which would leave the change callback unfired.
            UpdateIndentWidth();
        }

        /// <summary>
        /// Detaches from the activity's events and removes the three bindings set in the
        /// constructor; ClearValue on a bound property drops the binding too.
        /// </summary>
        public void Dispose()
        {
            this.activity.ChildActivities.CollectionChanged -= ChildActivities_CollectionChanged;
            this.activity.PropertyChanged -= activity_PropertyChanged;
            ClearValue(ParentActivityProperty);
            ClearValue(IndentLevelProperty);
            ClearValue(IsReadOnlyProperty);
        }

        /// <summary>
        /// Times and assignments refresh the regular-task flag; a change to the activity's
        /// predecessor text is copied into this view.
        /// </summary>
        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" 
                || e.PropertyName == "EndTime"
                || e.PropertyName == "Assignments")
            {
                OnTimesChanged();
            }
            else if (e.PropertyName == "PredecessorIndexString")
            {
                // While the dependency collection is mid-change, the text is copied with the guard
                // on, so dependencies are not rebuilt. Otherwise a real change to the text
                // rebuilds them through UpdateActivityDependencies.
                RefreshPredString(Model.Dependencies._inCollectionChanged);
            }
        }

        private void OnTimesChanged()
        {
            UpdateIsRegularTask();
        }

        /// <summary>
        /// A parent or a milestone is never a regular task; every other activity is.
        /// </summary>
        private void UpdateIsRegularTask()
        {
            if (this.IsParent || Activity.IsMilestone)
            {
                IsRegularTask = false;
            }
            else
            {
                IsRegularTask = true;
            }
        }

        /// <summary>
        /// Makes the activity zero-length by moving its end onto its start.
        /// </summary>
        public static void ConvertToMilestone(IActivity activity)
        {
            activity.EndTime = activity.StartTime;
        }

        /// <summary>
        /// Gives the activity a length of one unit of the lowest header time scale. If the control
        /// has no BottomTwoHeadersProperty value of that type, the activity is left unchanged.
        /// </summary>
        public static void ConvertToNormalTask(IActivity activity, GanttBase gc)
        {
            var bottomHeaders = gc.GetValue(GanttBase.BottomTwoHeadersProperty) as TimeScaleHeaderDefinitions;
            
            if (bottomHeaders != null)
            {
                // Index 0 is taken as the lowest of the bottom two headers.
                var lowestScale = bottomHeaders[0].BaseTimeScaleType;
                var naturalZoom = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(lowestScale, 1);
                activity.EndTime = activity.StartTime + naturalZoom;
            }
        }

        void ChildActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildListChanged();
        }

        /// <summary>
        /// An activity with one or more children counts as a parent; this runs on every add,
        /// remove, reset or move in the child list.
        /// </summary>
        private void OnChildListChanged()
        {
            IsParent = Activity.ChildActivities.Count > 0;
            UpdateIsRegularTask();
        }

        /// <summary>
        /// Does nothing when the parent is unchanged; otherwise the ParentView bindings
        /// (ParentActivity, IndentLevel) follow the new parent.
        /// </summary>
        public void ReparentView(IActivityView parent)
        {
            if (parent == ParentView)
                return;

            ParentView = parent;
            // Opening and then closing a collapsed parent leaves it collapsed. If the parent is a
            // GanttActivityView, though, it raises ExpandedChanged twice, so collapse handling
            // runs again with this view now beneath it.
            if (parent != null && !parent.IsExpanded)
            {
                parent.IsExpanded = true;
                parent.IsExpanded = false;
            } 
        }

        /// <summary>
        /// The private setter is rarely needed, because the value normally comes from the parent
        /// binding set in the constructor.
        /// </summary>
        public int IndentLevel
        {
            get { return (int)GetValue(IndentLevelProperty); }
            private set { SetValue(IndentLevelProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// A view has a parent exactly when ParentView is non-null.
        /// </summary>
        bool IParentData.HasParent
        {
            get { return ParentView != null; }
        }

        object IParentData.Parent
        {
            get { return ParentView; }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Reads and writes straight through to the activity, so the view keeps no row index of its
        /// own.
        /// </summary>
        public int DisplayIndex
        {
            get { return Activity.DisplayIndex; }
            set { Activity.DisplayIndex = value; }
        }

        private IActivity activity;
        public IActivity Activity
        {
            get { return activity; }
        }

        public IActivity ParentActivity
        {
            get { return (IActivity)GetValue(ParentActivityProperty); }
            set { SetValue(ParentActivityProperty, value); }
        }

        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }

        public IActivityView ParentView
        {
            get { return (IActivityView)GetValue(ParentViewProperty); }
            private set { SetValue(ParentViewProperty, value); }
        }

        public string PredecessorIndexString
        {
            get { return (string)GetValue(PredecessorIndexStringProperty); }
            set { SetValue(PredecessorIndexStringProperty, value); }
        }

        private static void PredIndexStringChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttActivityView)sender).UpdateActivityDependencies();
        }

        /// <summary>
        /// While true, PredecessorIndexString changes are shown but not turned into dependencies;
        /// RefreshPredString sets it and always resets it.
        /// </summary>
        private bool _ignorePredUpdates;

        /// <summary>
        /// Rebuilds every dependency that points into this activity from the text in
        /// PredecessorIndexString. Any parse result the model rejects is skipped, and the
        /// activity's resulting text is then written back.
        /// </summary>
        private void UpdateActivityDependencies()
        {
            if (_ignorePredUpdates) return;

            var value = this.PredecessorIndexString;
            var model = this.Model;
            var activity = this.Activity;

            int[] predecessorIndices;
            DependencyType[] dependencyTypes;
            TimeSpan[] lagTimespans;
            string lagString;

            // Splits the text into parallel arrays of predecessor indices, dependency types and
            // lag spans; lag units follow the model's LagStringUnitsInHours setting.
            DataBoundGanttModel.ProcessPredecessorString(value, model.LagStringUnitsInHours, out predecessorIndices, out dependencyTypes, out lagTimespans, out lagString);

            // Existing dependencies for this activity are removed first, in their own DelayUpdates
            // scope, so the text replaces rather than adds to them.
            using (new DelayUpdates())
            {
                model.Dependencies.ClearDependencies(activity);
            }

            using (new DelayUpdates())
            {
                for (int i = 0; i < predecessorIndices.Length; i++)
                {
                    // Predecessors are looked up by their index in the model; an index with no
                    // activity gives null and is skipped.
                    var other = model[predecessorIndices[i]];

                    // The model's CanAddNewDependency check can refuse a link, and a refused link
                    // is dropped without error.
                    if (other != null && this.Model.CanAddNewDependency(other, activity))
                    {
                        this.Model.CreateNewDependency(other, activity, dependencyTypes[i], lagTimespans[i]);
                    }
                }
            }

            // Copies back the activity's own predecessor text, which may differ from what was
            // typed after entries were dropped, with the guard on so this does not start another
            // rebuild.
            RefreshPredString(true);
        }

        /// <summary>
        /// Copies the activity's predecessor text into the view. Whether the resulting change
        /// callback rebuilds dependencies depends on ignoreUpdates.
        /// </summary>
        private void RefreshPredString(bool ignoreUpdates)
        {
            try
            {
                this._ignorePredUpdates = ignoreUpdates;
                PredecessorIndexString = this.Activity.PredecessorIndexString;
            }
            finally
            {
                // Runs even if the assignment throws, so a failed refresh cannot leave later edits
                // ignored.
                this._ignorePredUpdates = false;
            }
        }

        /// <summary>
        /// Shows an empty parent name when ParentActivity is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Parent: {1}, Indent:{2}, IsParent:{3}",
                Activity.ActivityName, ParentActivity == null? String.Empty: 
                ParentActivity.ActivityName, IndentLevel, IsParent);
        }
    }
}
