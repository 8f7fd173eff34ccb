/*
 * Declares the table side of a Gantt control. IGanttTableBase covers what is needed to keep the
 * chart aligned with the grid: scroll bar, header and row sizes, column widths, row lookup and
 * simulated mouse input. IGanttTable adds read-only switches, header texts, selection and row
 * reordering. IMoveRowsTarget describes a target for drag-and-drop moves of row ranges.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt
{
    public interface IGanttTable : IGanttTableBase
    {
        bool EnableDropAsChild { get; set; }
        bool IsDepLinesReadOnly { get; set; }
        bool IsEffortReadOnly { get; set; }
        bool IsProgressPercentReadOnly { get; set; }
        bool IsStartTimesReadOnly { get; set; }
        bool CanUserReorderRows { get; set; }
        string StartTimeColumnHeaderText { get; set; }
        string EndTimeColumnHeaderText { get; set; }

        /// <summary>
        /// The row range is given as a start index and a count, followed by the destination row
        /// index.
        /// </summary>
        void InsertRowsAsChild(int start, int count, int dest);

        DataGridSelectionMode SelectionMode { get; set; }
        event SelectionChangedEventHandler SelectionChanged;
        event System.EventHandler LayoutUpdated;
        void MoveRows(int start, int count, int insertBelowIndex);
        object SelectedItem { get; set; }
        IList SelectedItems { get; }
    }

    /// <summary>
    /// Every member that moves rows takes the range as a start index and a count, the same shape
    /// IGanttTable uses.
    /// </summary>
    internal interface IMoveRowsTarget
    {
        void MoveRows(int start, int count, int dest);
        void InsertRowsAsChild(int start, int count, int dest);
        void OnBeforeDragStart(int start, int count);
        bool CanDrop(int dropRowIndex, bool dropAsChildren);
        /// <summary>
        /// Unlike MoveRows, this returns a bool and is told whether the rows go in as children.
        /// </summary>
        bool OnDrop(int topSelIndex,int count, int dest, bool dropAsChildren);
    }








    public interface IGanttTableBase
    {
        System.Windows.Controls.Primitives.ScrollBar VerticalScrollBar
        {
            get;
        }
        event System.EventHandler TemplateApplied;
        void UpdateVerticalScrollBar();
        System.Windows.Controls.Control AsControl { get; }

        object ALoadedRow { get; }
        object AnotherLoadedRow { get; }
        object YetAnotherLoadedRow { get; }


        // a method to ensure ColumnWidths are
        // valid
        void SetRealWidthsAndHeightsOnGrid();

        double CalculateGridDesiredWidth();
        double CalculateGridDesiredHeight();


        double RowHeaderWidth { get; set; }
        double ColumnHeaderHeight { get; set; }
        double GridRowHeight { get; set; }

        int ColCount { get; }
        /// <summary>
        /// Widths travel as object rather than double, so caller and implementer must agree on the
        /// concrete type stored.
        /// </summary>
        object GetColWidth(int colIndex);
        void SetColWidth(int colIndex, object width);

        bool ValidateGridVerticalScrollBarMax { get; }
        bool SyncChartByScrollPosition { get; }

        /// <summary>
        /// Maps a row element back to its index in the grid.
        /// </summary>
        int GetRowIndex(FrameworkElement randomRow);
        void SimulateMouseMoveAt(Point pt);
        void SimulateMouseLeave();

        void UpdateLocalizedStrings();
        
        System.Collections.IEnumerable ItemsSource { get; }

        double GetCurrentVerticalScrollOffset();
    }
}
