/*
 * Holds an arbitrary object together with a selection flag, and tells bound views when that flag
 * changes.
 */
using System.ComponentModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class CheckedListItemSource : INotifyPropertyChanged
    {
        public object BoundObject { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The event is raised only on a real change, so assigning true twice fires it
                // once.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }

}
