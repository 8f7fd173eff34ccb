namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Gives the height of the chart's top content grid.
    /// </summary>
    internal static class GanttChartViewGridContentHeightProvider
    {
        /// <summary>
        /// The viewport height of the chart's horizontal scroll viewer, that is the height of its
        /// scroll content presenter. It is 0 while that presenter has not been found yet.
        /// </summary>
        internal static double ConvertSVHeightToGanttChartGridContentHeight(GanttChart chart)
        {
            if (chart == null || chart.ScrollContentPresenter == null)
            {
                return 0;
            }
            return chart.ScrollContentPresenter.ActualHeight;
        }
    }
}
