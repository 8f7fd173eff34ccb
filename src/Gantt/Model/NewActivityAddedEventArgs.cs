using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Contains data for the NewActivityAdded event.
    /// </summary>
    public class NewActivityAddedEventArgs : EventArgs
    {
        /// <summary>
        /// The newly added IActvity instance.
        /// </summary>
        public IActivity NewActivity { get; private set; }

        /// <summary>
        /// The parent Activity for the NewActivity instance.
        /// If the NewActivity is added to the root level, then
        /// this proeprty is null.
        /// </summary>
        public IActivity Parent { get; private set; }

        /// <summary>
        /// The index in the parent's ChildActivities collection
        /// that the NewActivity was inserted at.
        /// </summary>
        public int ChildIndex { get; private set; }

        /// <summary>
        /// Creates a new NewActivityAddedEventArgs instance.
        /// </summary>
        /// <param name="newActivity">The newly added IActivity instance.</param>
        /// <param name="parent">The IActivity instance for the parent of the newly added Activity.</param>
        /// <param name="childIndex">The child index of the newly added Activity.</param>
        public NewActivityAddedEventArgs(IActivity newActivity, IActivity parent, int childIndex)
        {
            // Parent is null for root-level activities, so handlers must check it before use.
            this.NewActivity = newActivity;
            this.Parent = parent;
            // Stored unchecked; it is not validated against the parent's child count.
            this.ChildIndex = childIndex;
        }

 
    }
}
