using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// This is a Gantt control model class that can be used when your application does
    /// need disconnected (or alternatively data bound) gantt models, that can be used independently
    /// of the actual app data. You can use your own custom model class that is either inherited
    /// from BaseGanttModel or DataBoundGanttModel, but this is a light-weight model builder class that you can use
    /// to create quick gantt models independent of your app data.
    /// </summary>
    public class SimpleGanttModel : BaseGanttModel
    {
        /// <summary>
        /// Constructor that defaults work time schedule to WorkTimeSchedule.Schedule8X5
        /// </summary>
        public SimpleGanttModel() : this(Windows.Controls.Gantt.WorkTimeSchedule.Schedule8X5)
        {
        }
        /// <summary>
        /// Constructor that takes work time schedule
        /// </summary>
        /// <param name="schedule">Work time schedule</param>
        public SimpleGanttModel(WorkTimeSchedule schedule) : base(schedule)
        {
        }

        /// <summary>
        /// Creates and adds a new disconnected activity to the model. 
        /// This method is usally used to load a model by successively
        /// calling CreateNewActivity(null) and setting activity properties.
        /// </summary>
        /// <param name="optionalArg">If null, new SimpleActivity is created and added,
        /// otherwise use param as the activity to be added to the current model</param>
        /// <returns>Created activity</returns>
        public override IActivity CreateNewActivity(object optionalArg)
        {
            // Defaults to adding a passed-in activity to Activities.
            return CreateNewActivity(optionalArg, true);
        }

        public override IActivity CreateNewActivity(object optionalArg, bool addToBoundList)
        {
            IActivity activity = null;
            // Determine the activity to be added
            if (optionalArg != null)
            {
                // Only SimpleActivity is accepted; any other type throws NotSupportedException,
                // and null creates a new activity.
                if (optionalArg is SimpleActivity)
                {
                    activity = (SimpleActivity)optionalArg;
                    // Add to the collection only if requested
                    if (addToBoundList)
                        this.Activities.Add(activity);
                }
                else
                    throw new NotSupportedException(String.Format("Expected type SimpleActivity but encountered type {0} in SimpleGanttModel.CreateNewActivity",
                        optionalArg.GetType()));
            }
            else
            {
                SimpleActivity newActivity = new SimpleActivity(this);
                // A newly created activity is always added, whatever addToBoundList says.
                this.Activities.Add(newActivity);
                activity = newActivity;
            }
            // Raised on every successful path, including when the passed activity was not added.
            OnNewActivityAdded(new NewActivityAddedEventArgs(activity, null, -1));
            return activity;
        }
    }
}
