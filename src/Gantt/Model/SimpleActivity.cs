namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Instance of this class can be used as a disconnected (or alternatively data bound)
    /// activity in a GanttModel. You can use your own custom activity class that is either inherited
    /// from BaseActivity or DataBoundActivity, but this is a light-weight class that you can use for
    /// simpler activity purposes.
    /// </summary>
    public class SimpleActivity : BaseActivity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">Gantt model instance that owns this activity</param>
        public SimpleActivity(IGanttModel model) : base(model)
        {
 
        }

        /// <summary>
        /// Create a light weight SimpleActivity child activity to self
        /// </summary>
        /// <param name="optionalArg">Null is expected</param>
        /// <returns>Created child activity</returns>
        public override IActivity CreateNewChildActivity(object optionalArg)
        {
            // The argument is ignored; the child is always a new SimpleActivity added to this
            // activity's children.
            SimpleActivity child = new SimpleActivity(this.Model);
            this.ChildActivities.Add(child);
            return child;
        }
    }
}
