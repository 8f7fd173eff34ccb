/*
 * Tracks a live resize of one task bar and exposes the proposed start, duration and end as
 * bindable properties that raise change notifications. The constructor captures the bar's original
 * times and pixel geometry. ResizeTo (right edge dragged) or ResizeStartTo (left edge dragged)
 * then turns a pixel position into time on the enclosing FlexyGantt's base scale, rounds it, and
 * lets the chart adjust it to valid times. Each proposal is computed from the captured originals,
 * not from the previous proposal, so either method can be called repeatedly while the pointer
 * moves.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
	using MelleRa.Windows.Controls.Gantt;
	using MelleRa.Windows.Controls.Gantt.Utils;
	using MelleRa.Windows.Controls.Gantt.ValueConverters;
	using System;
	using System.ComponentModel;

	public class FlexyTaskResizeTracker : INotifyPropertyChanged
	{
		private TaskItemControl _renderer;

		private DateTime originalEnd;

		private DateTime origianlStart;

		/// <summary>
		/// Pixel geometry of the bar at construction; every resize calculation measures from these
		/// values, not from the bar's current position.
		/// </summary>
		private double originalWidth;

		private double originalLeft;

		/// <summary>
		/// Taken as end minus start at construction; the duration setter compares its proposal
		/// against this.
		/// </summary>
		private TimeSpan originalDuration;

		private FlexyGantt _ganttControl;

		private bool _hasChanged;

		private TimeSpan _proposedDuration;

		private DateTime _proposedStart;

		public bool HasChanged
		{
			get
			{
				return this._hasChanged;
			}
			private set
			{
				if (this._hasChanged != value)
				{
					this._hasChanged = value;
					this.OnPropertyChanged("HasChanged");
				}
			}
		}

		public TimeSpan ProposedDuration
		{
			get
			{
				return this._proposedDuration;
			}
			private set
			{
				if (this._proposedDuration != value)
				{
					this._proposedDuration = value;
					// A new duration also moves the end, so the end and the formatted strings are
					// announced too.
					this.OnPropertyChanged("ProposedDuration");
					this.OnPropertyChanged("ProposedDurationString");
					this.OnPropertyChanged("ProposedEnd");
					this.OnPropertyChanged("ProposedEndString");
					// HasChanged is overwritten by this comparison alone; ProposedStart does the
					// same with the start, so whichever setter last changed a value decides it.
					this.HasChanged = (this._proposedDuration != this.originalDuration);
				}
			}
		}

		public DateTime ProposedStart
		{
			get
			{
				return this._proposedStart;
			}
			set
			{
				if (this._proposedStart != value)
				{
					this._proposedStart = value;
					this.OnPropertyChanged("ProposedStart");
					this.OnPropertyChanged("ProposedStartString");
					this.HasChanged = (this._proposedStart != this.origianlStart);
				}
			}
		}

		public DateTime ProposedEnd
		{
			get
			{
				return this.ProposedStart + this.ProposedDuration;
			}
		}

		public string ProposedDurationString
		{
			get
			{
				// Formatting uses the chart's current rounding option, so _ganttControl must be
				// set before anything reads this.
				return ToStringType.FromTimeSpan(this.ProposedDuration, this._ganttControl.GetActualRoundToOption());
			}
		}

		public string ProposedStartString
		{
			get
			{
				return DateTimeToTextConverter.ToText(this.ProposedStart);
			}
		}

		public string ProposedEndString
		{
			get
			{
				return DateTimeToTextConverter.ToText(this.ProposedEnd);
			}
		}

		public FlexyTaskResizeTracker(TaskItemControl renderer)
		{
			this._renderer = renderer;
			this.origianlStart = renderer.StartTime;
			this.originalEnd = renderer.EndTime;
			this.originalDuration = renderer.EndTime - renderer.StartTime;
			this.originalWidth = renderer.OriginalWidth;
			this.originalLeft = renderer.OriginalLeft;
			// These setters raise PropertyChanged before _ganttControl is found; no handler can be
			// attached while the constructor runs, so the string getters are not read here.
			this.ProposedDuration = this.originalDuration;

			this.ProposedStart = this.origianlStart;
			this._ganttControl = renderer.FindAncestor<FlexyGantt>();
		}

		protected virtual void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public void ResizeTo(double newWidth)
		{
			// Keeps the start fixed and takes the duration from the pixel span originalLeft to
			// originalLeft+newWidth in base time units. With BaseTimeUnitWidth 20, originalLeft
			// 100 and newWidth 60, that span is units 5 to 8, converted to hours from the original
			// start.
			var d = TimeComputingUtils.ConvertUnitsInBaseScaleTypeToDurationInHours(_ganttControl.BaseTimeScaleType, this.origianlStart, originalLeft / _ganttControl.BaseTimeUnitWidth, (originalLeft + newWidth) / _ganttControl.BaseTimeUnitWidth, null);
			var timeInterval = _ganttControl.RoundUp(TimeSpan.FromHours(d));
			DateTime convertedOriginalTime = this.origianlStart;
			var convertedEnd = convertedOriginalTime + timeInterval;
			// The rounded interval is validated as a ResizeAtEnd change. Only the adjusted end is
			// used, and the duration is measured from the original start, so any start adjustment
			// is dropped.
			this._ganttControl.ConvertToValidTimes(this._renderer.DataContext, this.origianlStart, timeInterval,
				out convertedOriginalTime, out convertedEnd, TaskTimeChangingType.ResizeAtEnd);
			timeInterval = convertedEnd - this.origianlStart;
			this.ProposedDuration = timeInterval;
		}

		public TaskItemControl TaskItemControl
		{
			get
			{
				return _renderer;
			}
		}

		public void ResizeStartTo(double newLeft)
		{
			// The right edge stays at originalLeft+originalWidth. First the time at the new left
			// edge is found by walking from the original start over units originalLeft/w to
			// newLeft/w. The duration then runs from that time to the right edge.
			DateTime endTime = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
				_ganttControl.BaseTimeScaleType, this.origianlStart, originalLeft / _ganttControl.BaseTimeUnitWidth, newLeft / this._ganttControl.BaseTimeUnitWidth, null);

			var d = TimeComputingUtils.ConvertUnitsInBaseScaleTypeToDurationInHours(_ganttControl.BaseTimeScaleType, endTime, newLeft / _ganttControl.BaseTimeUnitWidth, (originalLeft + originalWidth) / _ganttControl.BaseTimeUnitWidth, null);
			var timeInterval = _ganttControl.RoundUp(TimeSpan.FromHours(d));
			// The rounded duration is laid back from the fixed original end to get a candidate
			// start, which the chart may shift as a ResizeAtStart change; the end stays at
			// originalEnd whatever convertedEnd returns.
			DateTime convertedOriginalTime = this.originalEnd - timeInterval;
			var convertedEnd = this.originalEnd;
			this._ganttControl.ConvertToValidTimes(this._renderer.DataContext, convertedOriginalTime, timeInterval,
				out convertedOriginalTime, out convertedEnd, TaskTimeChangingType.ResizeAtStart);
			timeInterval = this.originalEnd - convertedOriginalTime;
			// The start is set before the duration, so HasChanged ends up following the duration
			// comparison.
			this.ProposedStart = this.originalEnd - timeInterval;
			this.ProposedDuration = timeInterval;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
