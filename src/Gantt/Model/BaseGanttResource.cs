using System;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// BaseGanttResource provides a skeletal, INotifyPropertyChanged conforming implementation of IGanttResource interface.
    /// This class is usually used as the base class to derive a custom Gantt resource class with more properties.
    /// </summary>
    public abstract class BaseGanttResource : IGanttResource
    {
        /// <summary>
        /// The name of this resource.
        /// </summary>
        public abstract string ResourceName { get; set; }

        /// <summary>
        /// An ID assigned to this resource. This is usually the Primary ID of the resource in your proejct, Enterprise Project Structure (EPS).
        /// </summary>
        public abstract string ResourceID { get; set; }

        /// <summary>
        /// The Working Time/Shift Schedule template for this resource.
        /// If null (Nothing in VB), the default Working Times template 
        /// contained in GanttControl.DefaultWorkTimeSchedule will be used.
        /// </summary>
        public abstract WorkTimeSchedule Schedule { get; set; }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event with the specified property name.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(String propertyName)
        {
            // The handler is copied to no local first, so this check and the call read the field
            // twice; a subscriber removed in between can leave it null.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns a string representation of the ResourceName property.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // May return null when ResourceName is unset, so a caller that displays this string
            // sees nothing.
            return ResourceName;
        }

        /// <summary>
        /// Clean-up method to release external resources. OPTIONAL.
        /// </summary>
        public void Dispose()
        {
        }



    }
}
