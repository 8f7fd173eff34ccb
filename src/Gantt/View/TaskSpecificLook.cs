using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Defines the look of the task item bar (the thing that is drawn for an activity).
    /// Typically, you would set an instance of this to the TaskSpecificLook property of 
    /// an activity.
    /// </summary>
    public class TaskSpecificLook
    {
        /// <summary>
        /// Represents the fill color of a task's item bar (the thing that's drawn for an activity along the 
        /// activity's start time and end time). The TaskItemBarFill property of the GanttControl by default 
        /// is null - when null, the TaskItemBarFill property of the Activity's TaskSpecificLook is used as defined 
        /// in the default theme.
        /// </summary>
        public Brush TaskItemBarFill { get; set; }

        /// <summary>
        /// Represents the fill color of the progress portion of a task's item bar (the thing that's drawn for an 
        /// activity along the activity's start time and end time). The TaskItemProgressFill property of the 
        /// GanttControl by default is null - when null, the TaskItemProgressFill property of the Activity's 
        /// TaskSpecificLook is used as defined in the default theme.
        /// </summary>
        public Brush TaskItemProgressFill { get; set; }

        /// <summary>
        /// Represents the stroke of a task's item bar (the thing that's drawn for an activity along the 
        /// activity's start time and end time). The TaskItemBarFill property of the GanttControl by default 
        /// is null - when null, the TaskItemBarStroke property of the Activity's TaskSpecificLook is used as 
        /// defined in the default theme.
        /// </summary>
        public Brush TaskItemBarStroke { get; set; }

        /// <summary>
        /// Represents the stroke of a summary task's item bar (the thing that's drawn for an activity along the 
        /// activity's start time and end time). The SummaryItemBarStroke property of the GanttControl by default 
        /// is null - when null, the SummaryItemBarStroke property of the Activity's TaskSpecificLook is used as 
        /// defined in the default theme.
        /// </summary>
        public Brush SummaryItemBarStroke { get; set; }

        /// <summary>
        /// Represents the Points of a Milestone task's item bar (the thing that's drawn for an activity along the 
        /// activity's start time and end time). The MilestonePoints property of the GanttControl by default 
        /// is null - when null, the MilestonePoints property of the Activity's TaskSpecificLook is used as 
        /// defined in the default theme.
        /// <see cref="MelleRa.Windows.Controls.Gantt.Model.DataBoundGanttModel.AllActivitiesAreMilestones"/>
        /// </summary>
        public PointCollection MilestonePoints { get; set; }
    }

    /// <summary>
    /// Deprecated
    /// Please use the TaskSpecificLook instead.
    /// </summary>
    [System.ObsoleteAttribute("Use the TaskSpecificLook class instead.")]
    public class TaskSpecificColors : TaskSpecificLook
    {
    }

    /// <summary>
    /// Represents the event args of a task's item bar(the thing that's drawn for an activity along the
    /// activity's start time and end time).
    /// <see cref="MelleRa.Windows.Controls.Gantt.View.GanttControl.TaskBarClicked"/>
    /// </summary>
    public class TaskBarClickedEventArgs : System.EventArgs
    { 
        /// <summary>
        /// Gets or sets the item part of a task's item bar that is clicked
        /// </summary>
        public TaskBarPart TaskBarPart { get; set; }

        /// <summary>
        /// Constructor of the class
        /// <param name="taskBarPart">the clicked item part of a task's item bar</param>
        /// </summary>
        public TaskBarClickedEventArgs(TaskBarPart taskBarPart) 
        { 
            // The args carry only which part of the bar was clicked.
            this.TaskBarPart = taskBarPart; 
        }
    }
}
