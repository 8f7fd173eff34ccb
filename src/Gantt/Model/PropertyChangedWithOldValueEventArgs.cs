using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// This a utility class used to extend PropertyChanged events with the old value of the changing property.
    /// </summary>
    public class PropertyChangedWithOldValueEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// The old value of the property before it got changed.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// Creates an instance of PropertyChangedWithOldValueEventArgs.
        /// </summary>
        /// <param name="name">The name of the changing property.</param>
        /// <param name="oldValue">The old value of the changing property.</param>
        public PropertyChangedWithOldValueEventArgs(string name, object oldValue)
            : base(name)
        {
            this.OldValue = oldValue;
        }
    }
}
