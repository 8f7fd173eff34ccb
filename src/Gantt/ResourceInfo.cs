using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// This class is used by the GanttModelBuilder class to specify resources
    /// as strings. The downside is that GanttModelBuilder only understands
    /// the SimpleGanttResource class, which is what is used to host the resource.
    /// In scenarios where you want to use a cutom resource class, you will need
    /// to create the activities, assign resources to activities, and add them all to the
    /// model on your own.
    /// </summary>
    public class ResourceInfo : INotifyPropertyChanged
    {
        string _name, _scheduleString;
        WorkTimeSchedule _schedule;

        public string ResourceName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        /// <summary>
        /// Auto property; changes raise no PropertyChanged, unlike the other members of this class.
        /// </summary>
        public int ResourceID
        {
            get;
            set;
        }

        public string CustomScheduleString
        {
            get { return _scheduleString; }
            set
            {
                if (_scheduleString != value)
                {
                    _scheduleString = value;
                    OnPropertyChanged("CustomScheduleString");
                }
            }
        }

        // This is used to specify work time which overrides activity-wide work time.
        // This should be initialized with a WorkTimeSchedule instance, or alternatively
        // a CustomScheduleString with valid data
        public WorkTimeSchedule CustomSchedule
        {
            get { return _schedule; }
            set 
            {
                // The object casts force a reference comparison. A distinct but equal schedule
                // instance still counts as a change and is stored.
                if ((object)_schedule != (object)value)
                {
                    _schedule = value;
                    OnPropertyChanged("CustomSchedule");
                }
            }
        }

        protected void OnPropertyChanged(string property)
        {
            // With no subscribers, nothing is raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }



        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
