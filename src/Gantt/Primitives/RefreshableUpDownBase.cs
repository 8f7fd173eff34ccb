using System.Windows.Controls;

using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// Represents a control that enables you to provide time span input by
    /// using keyboard or up/down buttons.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public abstract class RefreshableUpDownBase<T> : UpDownBase<T>, IRefreshable
    {
        #region public void RefreshValue()
        /// <summary>
        /// Refreshes the edited value.
        /// </summary>
        public void RefreshValue()
        {
            
            // Pushes the text in the inner TextBox through ApplyValue, so an edit that has not
            // been committed yet becomes the value.
            TextBox innerTextBox = this.GetChild<TextBox>(true);
            this.ApplyValue(innerTextBox.Text);
        }
        #endregion
    }
}
