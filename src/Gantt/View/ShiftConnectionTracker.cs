/*
 * Tracks mouse drags on task bars and the resizing of their ends. ShiftAndConnectionTracker is
 * used through a lazily created shared instance and runs one drag at a time. StartTracking records
 * the bar's original times and position. MouseMovedTo decides whether the drag is a vertical
 * connect or a horizontal shift and updates cues, popups, the drop target and the proposed times.
 * EndTracking commits or cancels and clears the state; the resize trackers hold a bar's original
 * times and expose the proposed end, the duration and their text for popup bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// A drag starts with StartTracking and finishes with EndTracking; most members read the
    /// renderer set by StartTracking, which EndTracking sets back to null.
    /// </summary>
    public class ShiftAndConnectionTracker : INotifyPropertyChanged
    {
        private string _connectingInfoFromTaskText;
        public string ConnectingInfoFromTaskText
        {
            get { return _connectingInfoFromTaskText; }
            set 
            {
                if (_connectingInfoFromTaskText != value)
                {
                    _connectingInfoFromTaskText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ConnectingInfoFromTaskText"));
                }
            }
        }

        private string _connectingInfoToTaskText;
        public string ConnectingInfoToTaskText
        {
            get { return _connectingInfoToTaskText; }
            set 
            {
                if (_connectingInfoToTaskText != value)
                {
                    _connectingInfoToTaskText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ConnectingInfoToTaskText"));
                }
            }
        }



        private GanttChart _gcView;
        private GanttControl _ganttControl;
        
        private static ShiftAndConnectionTracker _global;
        /// <summary>
        /// Created on the first read of Global and reused for every later drag.
        /// </summary>
        public static ShiftAndConnectionTracker Global
        {
            get
            {
                if (_global == null)
                    _global = new ShiftAndConnectionTracker();
                return _global;
            }
        }
       
        private GanttTaskItemBar _renderer;
        private GanttTaskItemsControl _itemsControl;
        private GanttTaskItemBar _currentDropTarget;
        private double _topInParent;
        /// <summary>
        /// Drag start coordinates passed to StartTracking; MouseMovedTo adds the deltas to them,
        /// and adds _startY to _topInParent, to place the pointer in the items control.
        /// </summary>
        private double _startX;
        private double _startY;
        private double deltaX;

        /// <summary>
        /// MouseMovedTo picks a mode only while neither is set, so a drag keeps the first mode it
        /// enters.
        /// </summary>
        public bool IsTracking { get { return IsConnecting || IsShifting; } }

        private bool _isConnecting;
        private bool _isShifting;

        public bool IsShifting
        {
            get { return _isShifting; }
            set 
            {
                if (_isShifting != value)
                {
                    _isShifting = value;                   
                }
            }
        }

        private DateTime _originalStart, _originalEnd;

        public DateTime ProposedEndTime
        {
            get;
            set;
        }

        public DateTime ProposedStartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Compares only the start time with the original; the proposed end is not considered.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return _originalStart != ProposedStartTime;
            }
        }

        private double _originalLeft;

        /// <summary>
        /// Changing the value toggles the bar's connector cue and, when turned on, fills the
        /// from-task text; both read _renderer, so it is set only while a bar is tracked.
        /// </summary>
        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                if (_isConnecting != value)
                {
                    _isConnecting = value;

                    if (value)
                        _renderer.ConnectorCueVisibility = System.Windows.Visibility.Visible;
                    else
                        _renderer.ConnectorCueVisibility = System.Windows.Visibility.Collapsed;

                    OnIsConnectingChanged();
                }
            }
        }

        private void OnIsConnectingChanged()
        {
            if (IsConnecting)
            {
                ConnectingInfoFromTaskText = _renderer.ActivityView.Activity.ActivityName;
            }
        }

        /// <summary>
        /// Changing the target hides the old bar's cue border and clears the to-text before showing
        /// the new bar's border and name, so only the current candidate among targets is outlined.
        /// </summary>
        public GanttTaskItemBar CurrentDropTarget 
        {
            get { return _currentDropTarget; }
            set
            {
                if (_currentDropTarget != value)
                {
                    if (_currentDropTarget != null)
                    {
                        _currentDropTarget.ConnectorCueBorderVisibility = Visibility.Collapsed;
                        ConnectingInfoToTaskText = string.Empty;
                    }
                    
                    _currentDropTarget = value;
                    
                    if (_currentDropTarget != null)
                    {
                        _currentDropTarget.ConnectorCueBorderVisibility = Visibility.Visible;
                        ConnectingInfoToTaskText = _currentDropTarget.ActivityView.Activity.ActivityName;
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentDropTarget"));
                }
            }
        }
        
        /// <summary>
        /// A drag still in progress is cancelled first. Ancestors are then looked up from the new
        /// bar and its original times and cue left are saved for cancel and HasChanged. The
        /// connector line collapses to a point at the press position, and the bar's top within the
        /// items control is kept for later hit tests.
        /// </summary>
        public void StartTracking(GanttTaskItemBar renderer, double x, double y)
        {
            // Resetting the counter means the first five moves of the new drag are ignored.
            totalMouseMoves = 0;
            if (_renderer != null)
                EndTracking(true);

            _ganttControl = renderer.FindAncestor<GanttControl>();
            _gcView = renderer.FindAncestor<GanttChart>();
            
            _startX = x;
            _startY = y;

            _renderer = renderer;
            _itemsControl = renderer.FindAncestor<GanttTaskItemsControl>();
            
            _originalStart = _renderer.ActivityView.Activity.StartTime;
            _originalEnd = _renderer.ActivityView.Activity.EndTime;
            _originalLeft = _renderer.CueBorderCanvasLeft;

            if (renderer.ConnectorCueLine != null)
            {
                renderer.ConnectorCueLine.X1 = x;
                renderer.ConnectorCueLine.Y1 = y;
                renderer.ConnectorCueLine.X2 = renderer.ConnectorCueLine.X1;
                renderer.ConnectorCueLine.Y2 = renderer.ConnectorCueLine.Y1;
            }
            // Both modes start off; movement decides the mode later.
            IsConnecting = false;
            renderer.ConnectorCueBorderVisibility = Visibility.Visible;
            
            Point position = new Point();

            position = _renderer.TransformToVisual(_itemsControl).Transform(new Point(0, 0));
            _topInParent = position.Y;
        }

        private int totalMouseMoves;

        /// <summary>
        /// Deltas are offsets from the drag start, not per-move steps: a shift sets the cue to the
        /// original left plus xDelta.
        /// </summary>
        public void MouseMovedTo(double xDelta, double yDelta)
        {
            totalMouseMoves++;
            // The first five calls after StartTracking return early; only the sixth and later can
            // pick a mode or move anything.
            if (totalMouseMoves < 6)
                return;

            if (!IsConnecting && !IsShifting)
            {
                // Vertical movement over 4 pixels is tested first and starts connecting unless
                // dependency lines are read-only, in which case the shift test runs instead. A
                // summary bar with auto-calculated times is never shifted. E.g. xDelta 10, yDelta
                // 5 connects; xDelta 10, yDelta 3 shifts.
                if (Math.Abs(yDelta) > 4 && !_itemsControl.IsDepLinesReadOnly)
                    IsConnecting = true;
                else if (!_renderer.IsParent || !GC.AutoCalculateSummaryTaskTimes)
                {
                    if (Math.Abs(xDelta) > 4 && !_itemsControl.IsStartTimesReadOnly)
                        IsShifting = true;
                }
            }

            if (IsConnecting)
            {
                if (_renderer.ConnectingInfoPopup != null)
                {
                    Popup popup = _renderer.ConnectingInfoPopup;
                    // horizontalOffeset starts as the bar height minus 100, and verticalOffset as
                    // the bar's left minus the 250-pixel popup width; verticalOffset ends up as
                    // the popup's HorizontalOffset.
                    double horizontalOffeset = _renderer.Height -100;
                    double movingInfoPopupWidth = 250;
                    double verticalOffset = _renderer.CanvasLeft - movingInfoPopupWidth;

                    Point pos = new Point();
                    pos = _renderer.TransformToVisual(_renderer.GanttChart).Transform(new Point(verticalOffset, horizontalOffeset));
                    horizontalOffeset = pos.Y;
                    // The chart-relative top is clamped at 0. When the popup would end more than
                    // 100 pixels left of the chart, it is moved right by the overshoot: with pos.X
                    // = -400, -400 + 250 = -150 < -100, so the offset grows by 300.
                    if (horizontalOffeset < 0)
                        horizontalOffeset = 0;
                    if (pos.X + movingInfoPopupWidth < -100)
                        verticalOffset += (-pos.X - 100);
                    popup.HorizontalOffset = verticalOffset;
                    popup.VerticalOffset = horizontalOffeset;

                    popup.DataContext = this;
                    popup.IsOpen = true;
                }
                // Start point plus deltas, with the bar's top added so y is measured in the items
                // control, then converted to root coordinates for FindElementsInHostCoordinates.
                Point position = new Point(_startX + xDelta, _topInParent + _startY + yDelta);

                position = _itemsControl.TransformToVisual(Application.Current.RootVisual).Transform(position);
                IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(position, _itemsControl);

                GanttTaskItemBar newDropTarget = null;

                foreach (UIElement element in elements)
                {
                    GanttTaskItemBar parentItemBar = null;

                    // Only a bar's rectangle or polygon part counts as a hit; the first hit on
                    // another, editable bar wins.
                    if ((element is Rectangle && (element as Rectangle).Name == "BarRectangle") ||
                        (element is Polygon && (element as Polygon).Name == "BarPolygon"))
                        parentItemBar = element.FindAncestor<GanttTaskItemBar>();

                    if (parentItemBar != null && parentItemBar != _renderer && !parentItemBar.IsTaskReadOnly)
                    {
                        newDropTarget = parentItemBar;
                        break;
                    }
                }

                if (newDropTarget != null)
                {
                    // The UserDragOver check runs only when the candidate differs from the current
                    // target, so a rejected candidate is checked again on every move while an
                    // accepted one is not.
                    if (CurrentDropTarget != newDropTarget)
                    {
                        IActivity parentActivity = _renderer.ActivityView.Activity;
                        IActivity newChild = newDropTarget.ActivityView.Activity;
                        if (!GC.Model.CanAddNewDependency(parentActivity, newChild, NewDependencyAddScenarioType.UserDragOver))
                            newDropTarget = null;
                    }
                }

                CurrentDropTarget = newDropTarget; 
            }
            else if (IsShifting)
            {
                if (_renderer.MovingInfoPopup != null)
                {
                    Popup popup = _renderer.MovingInfoPopup;
                    double verticalOffset = _renderer.CanvasLeft;
                    double horizontalOffeset = _renderer.Height + 10;
                    double movingInfoPopupWidth = 150;
                    Point pos = new Point();
                    pos = _renderer.TransformToVisual(_renderer.GanttChart).Transform(new Point(verticalOffset, horizontalOffeset));
                    if (pos.X < -movingInfoPopupWidth / 3)
                        verticalOffset += -pos.X;
                    popup.HorizontalOffset = verticalOffset;
                    popup.VerticalOffset = pos.Y;

                    popup.DataContext = this;
                    popup.IsOpen = true;
                }

                // Shifting moves only the cue border; the activity's times change in EndTracking.
                _renderer.CueBorderCanvasLeft = _originalLeft + xDelta;
                deltaX = xDelta;
                

                // The bar's start pixel and that pixel plus deltaX are divided by the base unit
                // width, and the start time is carried across that span on the work schedule. E.g.
                // start at 200 px, unit width 50, xDelta 100: from unit 4 to unit 6.
                DateTime tryStart = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                    _renderer.BaseTimeScaleType, 
                    _renderer.StartTime,
                    _renderer.GetStartTimeCanvasLeft() / GC.BaseTimeUnitWidth,
                    (_renderer.GetStartTimeCanvasLeft() + deltaX) / GC.BaseTimeUnitWidth, 
                    _renderer.WorkTimeSchedule);

                // day2 starts at MaxValue; both times go in by reference together with the
                // activity's effort, and both are rounded before being published.
                DateTime day2 = DateTime.MaxValue;
                _ganttControl.ConvertToValidTimes(tryStart, _renderer.ActivityView.Activity.Effort, ref tryStart, ref day2);

                

                ProposedStartTime = _ganttControl.RoundUp(tryStart);
                ProposedEndTime = _ganttControl.RoundUp(day2);
                OnPropertyChanged(new PropertyChangedEventArgs("ProposedStartTime"));
                OnPropertyChanged(new PropertyChangedEventArgs("ProposedEndTime"));
                OnPropertyChanged(new PropertyChangedEventArgs("HasChanged"));
            }
        }

        private GanttControl GC
        {
            get { return _ganttControl as GanttControl; }
        }

        /// <summary>
        /// Commits the active mode unless cancel is set, closes that mode's popup, and then clears
        /// the per-drag state; _renderer is read throughout, so a bar must be tracked.
        /// </summary>
        public void EndTracking(bool cancel)
        {
            if (IsConnecting)
            {
                if (!cancel && CurrentDropTarget != null)
                {
                    IActivity parentActivity = _renderer.ActivityView.Activity;
                    IActivity newChild = _currentDropTarget.ActivityView.Activity;

                    // Checked again under the UserDragDrop scenario, since the target was accepted
                    // under the drag-over rules.
                    if (GC.Model.CanAddNewDependency(parentActivity, newChild, NewDependencyAddScenarioType.UserDragDrop))
                    {
                        GC.Model.CreateNewDependency(parentActivity, newChild);
                    }
                }

                if (_renderer.ConnectingInfoPopup != null)
                {
                    _renderer.ConnectingInfoPopup.IsOpen = false;
                }
            }
            else if (IsShifting)
            {
                if (!cancel)
                {
                    // Rounded again and set as both the preferred and the actual start before the
                    // control raises its time-changed event.
                    DateTime day = _ganttControl.RoundUp(ProposedStartTime);
                    _renderer.ActivityView.Activity.PreferredStartTime = day;
                    _renderer.ActivityView.Activity.StartTime = day;
                    _ganttControl.RaiseActivityTimeChanged(_renderer.ActivityView.Activity,
                                                            ActivityTimeChangeType.StartTimeChanged,
                                                            day);
                }

                if (_renderer.MovingInfoPopup != null)
                    _renderer.MovingInfoPopup.IsOpen = false;
                _renderer.InitCueBorderBounds();
            }
            _ganttControl = null;
            _gcView = null;
            deltaX = 0;
            // IsConnecting is reset while _renderer is still set, because its setter writes the
            // connector cue; clearing CurrentDropTarget likewise hides the last target's border
            // before the references go.
            IsConnecting = false;
            IsShifting = false;

            _renderer.ConnectorCueVisibility = Visibility.Collapsed;
            _renderer.ConnectorCueBorderVisibility = Visibility.Collapsed;

            CurrentDropTarget = null;
            _renderer = null;
            _itemsControl = null;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, args);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// Captures the bar's start, end, width and left at construction, so one tracker serves one
    /// resize; subclasses supply ProposedEnd and ProposedDuration.
    /// </summary>
    public abstract class BaseResizeTracker : INotifyPropertyChanged
    {
        protected GanttTaskItemBar _renderer;

        public abstract TimeSpan ProposedDuration { get; }
        public string ProposedDurationString
        {
            get { return ToStringType.FromTimeSpan(ProposedDuration, _ganttChart.GetActualRoundToOption()); }
        }
        protected DateTime originalEnd;

        public abstract DateTime ProposedEnd { get; }

        protected DateTime origianlStart;
        /// <summary>
        /// Always shows the original start, since ResizeTo changes only the end.
        /// </summary>
        public string ProposedStartString
        {
            get { return DateTimeToTextConverter.ToText(origianlStart); }
        }

        public string ProposedEndString
        {
            get { return DateTimeToTextConverter.ToText(ProposedEnd); }
        }

        private double originalWidth;
        protected double originalLeft;
        protected TimeSpan originalDuration;

        protected GanttControl _ganttChart;

        public BaseResizeTracker(GanttTaskItemBar renderer)
        {
            _renderer = renderer;

            origianlStart = renderer.ActivityView.Activity.StartTime;
            originalEnd = renderer.ActivityView.Activity.EndTime;
            originalWidth = renderer.OriginalWidth;
            originalLeft = renderer.OriginalLeft;
            _ganttChart = renderer.FindAncestor<GanttControl>();

        }

        private bool _hasChanged;
        public bool HasChanged
        {
            get { return _hasChanged; }
            protected set { if (_hasChanged != value) { _hasChanged = value; OnPropertyChanged("HasChanged"); } }
        }

        public IActivity Activity
        {
            get { return _renderer.ActivityView.Activity; }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
    }

    public class TaskResizeTracker : BaseResizeTracker
    {
        public TaskResizeTracker(GanttTaskItemBar renderer)
            : base(renderer)
        {
            originalDuration = renderer.ActivityView.Activity.Duration;
            // Starting from the original end raises the notifications once and leaves HasChanged
            // false.
            SetProposedEndTime(originalEnd);
        }

        private DateTime _proposedEndTime;

        public override TimeSpan ProposedDuration
        {
            get 
            {
                
                // The dragged end becomes effort through the model and then a duration under the
                // model's assignment setting; valueAdjusted is not read afterwards.
                TimeSpan effort = _ganttChart.Model.ComputeEffort(Activity, _proposedEndTime);
                bool valueAdjusted = false;
                TimeSpan duration = BaseGanttModel.ConvertEffortToDuration(Activity, effort, _ganttChart.Model.AdjustDurationOnAssignment, ref valueAdjusted);
                return duration; 
            }
        }

        public override DateTime ProposedEnd
        {
            get 
            {
                // The shown end is recomputed from that effort on the work schedule rather than
                // taken from the dragged time, so it can differ from _proposedEndTime.
                TimeSpan effort = _ganttChart.Model.ComputeEffort(Activity, _proposedEndTime);
                DateTime time = BaseGanttModel.ComputeEndTime(Activity, effort, _renderer.WorkTimeSchedule, _ganttChart.Model.AdjustDurationOnAssignment,
                    _ganttChart.Model.AutoCalculateSummaryTaskTimes);
                return time;
            }
        }

        private void SetProposedEndTime(DateTime value)
        {
            if (_proposedEndTime != value)
            {
                _proposedEndTime = value;
                OnPropertyChanged("ProposedDuration");
                OnPropertyChanged("ProposedDurationString");
                OnPropertyChanged("ProposedEnd");
                OnPropertyChanged("ProposedEndString");
                HasChanged = _proposedEndTime != originalEnd;
            }
        }

        /// <summary>
        /// newWidth is in pixels from the original left. The new right edge is mapped to a time
        /// on the working schedule from the original start, as a bar move does, and rounded by
        /// the control.
        /// </summary>
        public void ResizeTo(double newWidth)
        {
            // E.g. left 100 px, width 150, unit width 50: the end is carried from unit 2 to unit
            // 5, starting at the original start.
            DateTime newEnd = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(_renderer.BaseTimeScaleType, origianlStart, originalLeft / _ganttChart.BaseTimeUnitWidth, (originalLeft + newWidth) / _ganttChart.BaseTimeUnitWidth, _renderer.WorkTimeSchedule);
            SetProposedEndTime(_ganttChart.RoundUp(newEnd));
        }
    }
}
