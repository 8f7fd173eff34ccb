namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Specifies the unit of time measurement that the timescale or group use.
    /// </summary>
    public enum TimeScaleType
    {
        /// <summary>
        /// Sets the timescale or group to measure by minutes.
        /// </summary>
        Minutes,

        /// <summary>
        /// Sets the timescale or group to measure by hours.
        /// </summary>
        Hours,

        /// <summary>
        /// Sets the timescale or group to measure by days.
        /// </summary>
        Days,


        /// <summary>
        /// Sets the timescale or group to measure by weeks.
        /// </summary>
        Weeks,

        /// <summary>
        /// Sets the timescale or group to measure by months.
        /// </summary>
        Months,

        /// <summary>
        /// Sets the timescale or group to measure by years.
        /// </summary>
        Years,

        /// <summary>
        /// Sets the timescale or group to measure according to the provided "CustomRangeInformationCallback" in the ProvideCustomTimeIntervalsEventHandler.
        /// </summary>
        Custom
    }
}
