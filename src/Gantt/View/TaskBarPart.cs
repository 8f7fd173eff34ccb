namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Specifies enum for the part of the widget to be placed.
    /// </summary>
    public enum TaskBarPart
    {
        /// <summary>
        /// Part of the row where a widget is placed: on the bar or on the whole row.
        /// </summary>
        Bar,
        Row
    }
}
