namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Specifies whether drag, resize and cell edit operations will "snap" newly-acquired values to predefined step values
    /// </summary>
    public enum RoundToOptions
    {
        /// <summary>
        /// Snapping steps ordered from finest to coarsest; code compares these values with &lt; and
        /// &gt;=, so the order matters.
        /// </summary>
        None,
        Auto,
        Minute,
        FifteenMinutes,
        ThirtyMinutes,
        Hour,
        HalfDay,
        Day
    }
}
