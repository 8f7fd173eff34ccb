/*
 * Holds a line's date, brush and tooltip text. Each setter raises PropertyChanged with the
 * property's name only when the new value differs from the stored one, so bound views refresh only
 * on real changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    public class SpecialLineInfo : INotifyPropertyChanged
    {
        private string _toolTipText;
        private Brush _lineBrush;
        private DateTime _lineDateTime;

        public string ToolTipText
        {
            get { return _toolTipText; }
            set { if (_toolTipText != value) { _toolTipText = value; OnPropertyChanged("ToolTipText"); ; } }
        }

        public Brush LineBrush { 
            get { return _lineBrush; } 
            set { 
                // Brush does not define value equality, so assigning a different instance with the
                // same appearance still raises the event.
                if (_lineBrush != value) 
                { _lineBrush = value; OnPropertyChanged("LineBrush"); } 
            } 
        }

        public DateTime LineDateTime
        {
            get { return _lineDateTime; }
            set { if (_lineDateTime != value) { _lineDateTime = value; OnPropertyChanged("LineDateTime"); } }
        }


        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate keeps the null check and the call on the same handler list,
            // even if a subscriber detaches in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
