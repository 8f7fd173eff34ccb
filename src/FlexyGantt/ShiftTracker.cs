/*
 * Follows a mouse drag of a task bar from press to release; a shared instance is available through
 * Global. StartTracking records the bar, its row and the press point. MouseMovedTo takes the total
 * offset since the press and, once the pointer passes a small threshold, locks in either a
 * vertical move to another row or a horizontal shift. A vertical move only reports the row under
 * the pointer through events. A shift computes and publishes proposed start and end times and
 * drives the moving-info popup and the cue border. EndTracking applies or discards the result and
 * clears the tracked bar.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
	using MelleRa.Windows.Controls.Gantt;
	using MelleRa.Windows.Controls.Gantt.Utils;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;

	public class ShiftTracker : INotifyPropertyChanged
	{
		/// <summary>
		/// Created on first read of Global.
		/// </summary>
		private static ShiftTracker _global;

		private TaskItemControl _renderer;

		private TasksListControl _tasksListControl;

		private FlexyGanttChartRows _itemsControl;

		/// <summary>
		/// Y of the starting row inside the rows control; used to build hit-test points during a
		/// vertical move.
		/// </summary>
		private double _topInParent;

		/// <summary>
		/// Press point in the bar's own coordinates.
		/// </summary>
		private double _startX;

		private double _startY;

		private double deltaX;

		private double deltaY;

		private DateTime _originalStart;

		private DateTime _originalEnd;

		private double _originalLeft;

		private bool _isShifting;

		private bool _isVerticallyMoving;

		public static ShiftTracker Global
		{
			get
			{
				if (ShiftTracker._global == null)
				{
					ShiftTracker._global = new ShiftTracker();
				}
				return ShiftTracker._global;
			}
		}

		public ShiftTracker()
		{
			this.IncludeVerticalMovingSupport = false;
		}

		public TaskItemControl TrackingTaskItemControl
		{
			get
			{
				return this._renderer;
			}
		}

		public TasksListControl CurrentStartRow
		{
			get
			{
				return this._tasksListControl;
			}
		}

		public double StartX
		{
			get
			{
				return this._startX;
			}
		}

		public double StartY
		{
			get
			{
				return this._startY;
			}
		}

		public double DeltaX
		{
			get
			{
				return this.deltaX;
			}
		}

		public double DeltaY
		{
			get
			{
				return this.deltaY;
			}
		}

		public Point GetDropCueLocationIn(UIElement uielement)
		{
			// Drop cue point is the press offset plus the drag so far, in the bar's own
			// coordinates.
			double dropCueCanvasLeft = ShiftTracker.Global.StartX + ShiftTracker.Global.DeltaX;
			double dropCueCanvasTop = ShiftTracker.Global.StartY + ShiftTracker.Global.DeltaY;
			return ShiftTracker.Global.TrackingTaskItemControl.TransformToVisual(uielement).Transform(new Point(dropCueCanvasLeft, dropCueCanvasTop));
		}

		public bool IsTracking
		{
			get
			{
				// True only after MouseMovedTo has chosen a mode; a press alone does not count.
				if (this.IsVerticallyMoving)
				{
					return true;
				}
				else
				{
					return this.IsShifting;
				}
			}
		}

		public bool IsShifting
		{
			get
			{
				return this._isShifting;
			}
			set
			{
				if (this._isShifting != value)
				{
					this._isShifting = value;
				}
			}
		}

		public bool IncludeVerticalMovingSupport { get; set; }

		private bool IsVerticallyMoving
		{
			get
			{
				return this._isVerticallyMoving;
			}
			set
			{
				if (this._isVerticallyMoving != value)
				{
					this._isVerticallyMoving = value;
				}
			}
		}

		public event EventHandler<CancelEventArgs> BeginVerticalDrag;

		private bool CanBeginVerticalDrag()
		{
			// With no handler the drag may begin; any handler that sets Cancel on the shared args
			// stops it.
			if (this.BeginVerticalDrag != null)
			{
				var e = new CancelEventArgs(false);
				this.BeginVerticalDrag(this, e);
				return !e.Cancel;
			}
			return true;
		}

		public event EventHandler VerticalDragOver;

		private void OnVerticalDragOver()
		{
			if (this.VerticalDragOver != null)
			{
				this.VerticalDragOver(this, EventArgs.Empty);
			}
		}

		public event EventHandler<CancelEventArgs> VerticalDragDrop;

		private void OnVerticalDragDrop(bool cancel)
		{
			if (this.VerticalDragDrop != null)
			{
				this.VerticalDragDrop(this, new CancelEventArgs(cancel));
			}
		}

		public DateTime ProposedEndTime { get; set; }

		public DateTime ProposedStartTime { get; set; }

		public bool HasChanged
		{
			get
			{
				// Only the start is compared, so a proposal that differs only in its end does not
				// count as a change.
				return this._originalStart != this.ProposedStartTime;
			}
		}

		private TasksListControl _curDropRow;
		public TasksListControl CurrentDropRow
		{
			get
			{
				return this._curDropRow;
			}
			set
			{
				if (this._curDropRow != value)
				{
					this._curDropRow = value;
				}
			}
		}

		public void StartTracking(TaskItemControl renderer, double x, double y)
		{
			this.totalMouseMoves = 0;
			// Tracking that is still open is ended as cancelled first, so its proposals are not
			// applied.
			if (this._renderer != null)
			{
				this.EndTracking(true);
			}
			this._startX = x;
			this._startY = y;
			this._renderer = renderer;
			this._tasksListControl = renderer.FindAncestor<TasksListControl>();
			this._itemsControl = renderer.FindAncestor<FlexyGanttChartRows>();
			this._originalStart = this._renderer.StartTime;
			this._originalEnd = this._renderer.EndTime;
			this.IsVerticallyMoving = false;
			// The cue bounds are initialised before their left edge is read as the shift origin.
			this._renderer.InitCueBorderBounds();
			this._originalLeft = this._renderer.ParentListControl.CueBorderCanvasLeft;

			List<TasksListControl> children = new List<TasksListControl>();
			_itemsControl.GetChildren(ref children, false, true);
			// The row's top relative to the rows control.
			var p1 = _tasksListControl.TransformToVisual(_itemsControl).Transform(new Point(0, 0));
			_topInParent = p1.Y;
		}

		int totalMouseMoves = 0;
		public void MouseMovedTo(double xDelta, double yDelta)
		{
			totalMouseMoves++;
			// With vertical support on, the first five calls return early, so the mode is chosen
			// from the sixth move on.
			if (totalMouseMoves < 6 && this.IncludeVerticalMovingSupport)
			{
				return;
			}
			this.deltaX = xDelta;
			this.deltaY = yDelta;
			// The mode is locked in once and kept until EndTracking. Vertical wins: with vertical
			// support on and handlers allowing it, xDelta 10 and yDelta 5 start a vertical move,
			// since 5 exceeds 4. A shift also needs start times not to be read-only.
			if (!this.IsVerticallyMoving && !this.IsShifting)
			{
				if (Math.Abs(yDelta) > 4.0 && this.IncludeVerticalMovingSupport && this.CanBeginVerticalDrag())
				{
					this.IsVerticallyMoving = true;
				}
				else if (Math.Abs(xDelta) > 4.0 && !GanttChart.IsStartTimesReadOnly)
				{
					this.IsShifting = true;
				}
			}
			if (this.IsVerticallyMoving)
			{
				// The hit point combines the bar's left edge, the press offset and the drag
				// offset, measured from the starting row's top, and is then converted to root
				// coordinates.
				Point pointInParent = new Point(this.TrackingTaskItemControl.CanvasLeft + this._startX + xDelta, this._topInParent + this._startY + yDelta);
				pointInParent = this._itemsControl.TransformToVisual(Application.Current.RootVisual).Transform(pointInParent);
				var results = VisualTreeHelper.FindElementsInHostCoordinates(pointInParent, Application.Current.RootVisual);
				TasksListControl newParentControl = null;
				// The drop row is the row of the first hit element that is not the starting row;
				// it stays null over the starting row or outside any row.
				foreach (var c in results)
				{
					var r = c.FindAncestor<TasksListControl>();
					if (r != null && r != this._tasksListControl)
					{
						newParentControl = r;
						break;
					}
				}
				this.CurrentDropRow = newParentControl;
				this.OnVerticalDragOver();
				return;
			}
			else
			{
				if (this.IsShifting)
				{
					if (GanttChart.MovingInfoPopup != null)
					{
						var popup = GanttChart.MovingInfoPopup;
						var left = this._renderer.CanvasLeft;
						var top = this._renderer.ActualHeight + 10;
						// The popup's left is kept at or beyond the horizontal scroll offset so it
						// stays in view when the bar starts left of the viewport; only the Y of
						// the translated point is used.
						if (left < GanttChart.ScrollViewerElement.HorizontalOffset)
						{
							left = GanttChart.ScrollViewerElement.HorizontalOffset;
						}
						Point translatedPoint = this._renderer.TransformToVisual(GanttChart).Transform(new Point(left, top));
						popup.HorizontalOffset = left;
						popup.VerticalOffset = translatedPoint.Y;
						popup.DataContext = this;
						popup.IsOpen = true;
					}
					double origianlLeft = this._renderer.OriginalLeft;
					// The cue border follows the raw pixel delta from its left edge at press time,
					// without rounding.
					this._renderer.ParentListControl.CueBorderCanvasLeft = this._originalLeft + xDelta;
					var flexy = _renderer.ParentListControl.ParentContainer;
					// The new start is found by walking from the bar's StartTime, which does not
					// change during the drag, across the units between OriginalLeft and
					// OriginalLeft+deltaX.
					DateTime newStart = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
					flexy.GC.BaseTimeScaleType, _renderer.StartTime, origianlLeft / GC.BaseTimeUnitWidth, (origianlLeft + this.deltaX) / GC.BaseTimeUnitWidth, null);
					DateTime convertedEnd = DateTime.MaxValue;
					newStart = GC.RoundUp(newStart);
					convertedEnd = this._renderer.EndTime;
					// After rounding, the chart adjusts the start for a Move that keeps the
					// original duration, and returns the matching end.
					this.GC.ConvertToValidTimes(this._renderer.DataContext, newStart, this._renderer.EndTime - this._renderer.StartTime,
						out newStart, out convertedEnd, TaskTimeChangingType.Move);
					this.ProposedStartTime = newStart;
					this.ProposedEndTime = convertedEnd;

					// The proposals are auto-properties with no notification of their own, so
					// their changes and HasChanged are announced here for the popup's bindings.
					OnPropertyChanged(new PropertyChangedEventArgs("ProposedStartTime"));
					OnPropertyChanged(new PropertyChangedEventArgs("ProposedEndTime"));
					OnPropertyChanged(new PropertyChangedEventArgs("HasChanged"));
					return;
				}
				return;
			}
		}

		private FlexyGantt GC
		{
			get
			{
				return this._renderer.FlexyGantt;
			}
		}

		private GanttChart GanttChart
		{
			get
			{
				return this._renderer.GanttChart;
			}
		}

		public void EndTracking(bool cancel)
		{
			if (this.IsVerticallyMoving)
			{
				// A vertical move only raises VerticalDragDrop with the cancel flag; its handlers
				// decide the outcome.
				this.OnVerticalDragDrop(cancel);
			}
			else if (this.IsShifting)
			{
				if (!cancel)
				{
					// On commit the start is rounded again. The end is written only when
					// UpdateEndTimeOnMove is set, otherwise the bar keeps its old end.
					// NotifyTimeChange then reports the final times.
					this._renderer.StartTime = this.GC.RoundUp(this.ProposedStartTime);
					if (this.GC.UpdateEndTimeOnMove)
					{
						this._renderer.EndTime = this.GC.RoundUp(this.ProposedEndTime);
					}
					this.GC.NotifyTimeChange(this._renderer.DataContext, this._renderer.StartTime, this._renderer.EndTime, TaskTimeChangingType.Move);
				}
				if (GanttChart.MovingInfoPopup != null)
				{
					GanttChart.MovingInfoPopup.IsOpen = false;
				}
				// The cue border snaps back to the bar's actual position and width, whether the
				// move was committed or not.
				_renderer.ParentListControl.CueBorderCanvasLeft = _renderer.CanvasLeft;
				_renderer.ParentListControl.CueBorderWidth = _renderer.BarWidth;
			}
			this.deltaX = 0.0;
			_renderer.ParentListControl.ConnectorCueBorderVisibility = System.Windows.Visibility.Collapsed;
			this.IsShifting = false;
			this.IsVerticallyMoving = false;
			// Clearing the bar marks tracking as finished, so the next StartTracking does not end
			// it again.
			this._renderer = null;
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, args);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

	}
}
