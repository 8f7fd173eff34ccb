/*
 * Extends DataGrid into the table half of a Gantt view. It fills in fixed sizes and reports its
 * measured width and height, simulates row mouse-over states from points the caller supplies,
 * opens a row context menu on right-click, and raises events that can veto row drag and drop. When
 * the ancestor GanttBase uses chart virtualization, scroll, resize and row-unload events feed a
 * debounced pass. That pass numbers the visible items 0, 1, 2 and so on, starting at the topmost
 * visible row, through IHasDisplayIndexInfo.DisplayIndex, and items whose rows leave the view are
 * reset to -1. The nested TopRowProvider finds and caches that topmost row, which the numbering
 * pass and GetCurrentVerticalScrollOffset both depend on. RowsPresenter and VerticalScrollBar
 * exist only after OnApplyTemplate and the first Loaded event, so most members need the grid to be
 * templated and loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Base grid control for the Gantt chart table.
    /// </summary>
    public class GanttTableBase : DataGrid, IMoveRowsTarget, IGanttTableBase
    {
        /// <summary>
        /// Row header width applied by SetRealWidthsAndHeightsOnGrid when RowHeaderWidth is still
        /// NaN (auto).
        /// </summary>
        private const double PrefRowHeaderWidth = 20;
        /// <summary>
        /// Indent step per hierarchy level, also added once more for non-parent rows by
        /// LevelToIndentWidth.
        /// </summary>
        private const double EXPANDER_WIDTH = 12;

        /// <summary>
        /// Rows panel found in the template by OnApplyTemplate; null until the template has been
        /// applied.
        /// </summary>
        private DataGridRowsPresenter _presenter;
        /// <summary>
        /// Cache for the GanttBase property; stays null until an ancestor of that type is found.
        /// </summary>
        private GanttBase _gc;

        /// <summary>
        /// Row currently shown in a hover visual state by the simulated mouse-over. It is written
        /// only through the MouseOverRow setter, so the previous row's state is restored before a
        /// new row is set.
        /// </summary>
        private DataGridRow _mouseOverRow;

        /// <summary>
        /// Reset to null in OnUnloadingRow when the row it refers to is unloaded.
        /// </summary>
        private DataGridRow _aVisibleLoadedRow;

        /// <summary>
        /// Row whose context menu was most recently opened by ShowContextMenu.
        /// </summary>
        private DataGridRow _curCMRow;

        /// <summary>
        /// Right-click gating. OnMouseMove sets processDown, and OnMouseRightButtonDown turns it
        /// into processUp and resets it. OnMouseRightButtonUp opens the menu only if processUp is
        /// set, then resets it. A right-click therefore opens the menu only when a mouse move over
        /// the grid came before the button press.
        /// </summary>
        private bool processDown;
        private bool processUp;

        /// <summary>
        /// One-shot debounce timer for RefreshDisplayIndexOfChildren. It is non-null while a
        /// refresh is pending, which also makes ClearDisplayIndexOfChildren skip its work.
        /// </summary>
        private System.Threading.Timer _refreshTimer;

        /// <summary>
        /// Finds and caches the topmost visible row. It is created in the constructor after this
        /// class has subscribed to its own Loaded event.
        /// </summary>
        private TopRowProvider _topRowProvider;

        /// <summary>
        /// Set by the first OnLoaded; UpdateRowDragDropTracker does nothing until it is true.
        /// </summary>
        internal bool _loaded;

        /// <summary>
        /// Exists only while CanUserReorderRows is true and the grid has loaded.
        /// </summary>
        private RowDragDropTracker _dndTracker;

        /// <summary>
        /// Gets the RowsPresenter of the grid chart.
        /// </summary>
        public DataGridRowsPresenter RowsPresenter
        {
            get
            {
                return _presenter;
            }
        }

        /// <summary>
        /// GanttControl instance.
        /// </summary>
        protected GanttBase GanttBase
        {
            // Walks up the visual tree on first use and caches the result. If no ancestor exists
            // yet, the lookup repeats on every access until one is found. Callers such as
            // OnMouseWheel and OnUnloadingRow therefore need the grid to sit inside a GanttBase.
            get
            {
                if (_gc == null)
                {
                    _gc = this.FindAncestor<GanttBase>();
                }

                return _gc;
            }
        }

        /// <summary>
        /// Returns the current object as the Control type.
        /// </summary>
        public System.Windows.Controls.Control AsControl
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Write-only hover tracker. Assigning the row already held does nothing. Assigning a
        /// different row first returns the old one to its resting state, then puts the new one into
        /// a hover state. Assigning null only clears the old row.
        /// </summary>
        private DataGridRow MouseOverRow
        {
            set
            {
                if (_mouseOverRow != value)
                {
                    if (_mouseOverRow != null)
                    {
                        ClearMouseOverState(_mouseOverRow);
                    }
                    _mouseOverRow = value;

                    if (_mouseOverRow != null)
                    {
                        SetMouseOverState(_mouseOverRow);

                    }
                }
            }
        }

        /// <summary>
        /// Lets the host drive hover feedback from outside the grid. The point, given in this
        /// grid's coordinates, is converted to root-visual coordinates because
        /// FindElementsInHostCoordinates takes host coordinates. The first DataGridRow among the
        /// hit elements becomes the hover row; with no row under the point the hover is cleared.
        /// </summary>
        void IGanttTableBase.SimulateMouseMoveAt(Point pt)
        {
            pt = TransformToVisual(Application.Current.RootVisual).Transform(pt);

            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(pt, this);

            bool found = false;
            DataGridRow row;

            foreach (UIElement el in elements)
            {
                if (el is DataGridRow)
                {
                    row = el as DataGridRow;
                    MouseOverRow = row;

                    found = true;

                    break;
                }
            }

            if (!found)
            {
                MouseOverRow = null;
            }
        }

        /// <summary>
        /// Clears the simulated hover, restoring the last hovered row's normal or selected state.
        /// </summary>
        void IGanttTableBase.SimulateMouseLeave()
        {
            MouseOverRow = null;
        }


        /// <summary>
        /// Picks the resting visual state from selection and focus. Unselected rows get Normal,
        /// selected rows get NormalSelected when focus is inside a table, and UnfocusedSelected
        /// otherwise. Transitions are not animated.
        /// </summary>
        private void ClearMouseOverState(DataGridRow row)
        {
            bool isSelected = IsRowSelected(row);
            bool isFocused = IsFocused();

            string stateName = "Normal";

            if (isSelected)
            {
                if (isFocused)
                {
                    stateName = "NormalSelected";
                }
                else
                {
                    stateName = "UnfocusedSelected";
                }
            }

            VisualStateManager.GoToState(row, stateName, false);
        }

        /// <summary>
        /// Hover counterpart of ClearMouseOverState, with the same selection and focus rules mapped
        /// to the MouseOver state names.
        /// </summary>
        private void SetMouseOverState(DataGridRow row)
        {
            bool isSelected = IsRowSelected(row);
            bool isFocused = IsFocused();

            string stateName = "MouseOver";
            if (isSelected)
            {
                if (isFocused)
                {
                    stateName = "MouseOverSelected";
                }
                else
                {
                    stateName = "MouseOverUnfocusedSelected";
                }
            }

            VisualStateManager.GoToState(row, stateName, false);
        }

        /// <summary>
        /// Linear scan of SelectedItems, comparing each item with the row's DataContext by
        /// reference, since both operands are typed as object.
        /// </summary>
        internal bool IsRowSelected(DataGridRow row)
        {
            foreach (object item in this.SelectedItems)
            {
                if (row.DataContext == item)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts as focused when the focused element is this grid or has any GanttTableBase
        /// ancestor, not necessarily this instance. A focused element that is not a
        /// FrameworkElement counts as unfocused.
        /// </summary>
        private bool IsFocused()
        {
            FrameworkElement focused = FocusManager.GetFocusedElement() as FrameworkElement;
            if (focused != null)
            {
                if (focused == this)
                {
                    return true;
                }

                if (focused.FindAncestor<GanttTableBase>() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initializes a new instance of the GanttTable class.
        /// </summary>
        public GanttTableBase()
        {
            // Columns must be declared explicitly. The Loaded handler is added before
            // TopRowProvider adds its own, and the provider's handler subscribes to the
            // VerticalScrollBar that OnLoaded assigns.
            this.AutoGenerateColumns = false;
            this.HeadersVisibility = DataGridHeadersVisibility.All;

            this.Loaded += GanttTable_Loaded;
            this.Unloaded += GanttTableBase_Unloaded;

            this.SizeChanged += GanttTableBase_SizeChanged;

            _topRowProvider = new TopRowProvider(this);

            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            // Starts true, so the first display-index refresh resets every item before numbering
            // the visible ones.
            RequiresClearingDisplayIndices = true;
        }

        /// <summary>
        /// Sets the context menu after the UI culture changes.
        /// </summary>
        public virtual void UpdateLocalizedStrings()
        {
            // It is necessary to recreate the context menu because
            // otherwise the ContextMenu contents will be
            // displayed in the UICulture of the previous
            // localizing states.

            this.RowContextMenu = CreateRowContextMenu();

        }

        /// <summary>
        /// The menu is rebuilt on every load because Unloaded destroys it. OnLoaded then runs, but
        /// does its setup only once.
        /// </summary>
        void GanttTable_Loaded(object sender, RoutedEventArgs e)
        {
            this.RowContextMenu = CreateRowContextMenu();

            OnLoaded();
        }

        /// <summary>
        /// Derived classes get a chance to release the menu before the reference is dropped; the
        /// next Loaded creates a fresh one.
        /// </summary>
        void GanttTableBase_Unloaded(object sender, RoutedEventArgs e)
        {
            DestroyRowContextMenu();

            this.RowContextMenu = null;
        }

        /// <summary>
        /// Lets the GanttBase react to the wheel first, then runs the grid's normal wheel handling.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            this.GanttBase.GanttTable_MouseWheel(this, e);

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Replaces auto (NaN) sizes with fixed numbers: row header 20, column header 30, row
        /// height 25. Each column width comes from GanttControl.GetDataGridColumnPrintWidth. Header
        /// and row sizes that are already numbers are kept. UpdateLayout applies the new sizes
        /// synchronously, before the method returns.
        /// </summary>
        void IGanttTableBase.SetRealWidthsAndHeightsOnGrid()
        {
            if (double.IsNaN(this.RowHeaderWidth))
            {
                this.RowHeaderWidth = PrefRowHeaderWidth;
            }

            foreach (DataGridColumn col in this.Columns)
            {
                col.Width = GanttControl.GetDataGridColumnPrintWidth(col);
            }

            if (double.IsNaN(this.ColumnHeaderHeight))
            {
                this.ColumnHeaderHeight = 30;
            }

            if (double.IsNaN(this.RowHeight))
            {
                this.RowHeight = 25;
            }

            this.UpdateLayout();
        }

        double IGanttTableBase.CalculateGridDesiredHeight()
        {
            // Adds the header height, one RowHeight per item and a fixed 30. Example: header 30,
            // 12 items and row height 25 give 30 + 300 + 30 = 360. RowHeight must be a number, as
            // it is after SetRealWidthsAndHeightsOnGrid, because NaN makes the whole result NaN.
            return this.ColumnHeaderHeight + NumberOfDataGridRows(this) * this.RowHeight + 30;
        }

        int IGanttTableBase.ColCount
        {
            get
            {
                return this.Columns.Count;
            }
        }

        /// <summary>
        /// Widths travel as object holding a boxed DataGridLength. SetColWidth unboxes the value,
        /// so passing anything other than a DataGridLength throws InvalidCastException.
        /// </summary>
        object IGanttTableBase.GetColWidth(int colIndex)
        {
            return this.Columns[colIndex].Width;
        }

        void IGanttTableBase.SetColWidth(int colIndex, object width)
        {
            this.Columns[colIndex].Width = (DataGridLength)width;
        }

        /// <summary>
        /// Uses IList.Count when the source offers it; otherwise it enumerates the whole sequence
        /// to count it.
        /// </summary>
        protected virtual int NumberOfDataGridRows(DataGrid grid)
        {
            IEnumerable itemsSource = grid.ItemsSource;
            if (itemsSource is IList)
            {
                return (itemsSource as IList).Count;
            }

            int count = 0;
            foreach (var item in itemsSource)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Sums RowHeaderWidth and each column's ActualWidth, so it reflects the last layout pass
        /// rather than the declared widths. Example: header 20 plus columns 100 and 80 gives 200.
        /// </summary>
        double IGanttTableBase.CalculateGridDesiredWidth()
        {
            double width = this.RowHeaderWidth;

            foreach (DataGridColumn dgc in this.Columns)
            {
                width += dgc.ActualWidth;
            }

            return width;
        }

        /// <summary>
        /// Exposes the TopRowProvider rows as object. Each read can trigger a recalculation when
        /// the cached row is no longer usable.
        /// </summary>
        object IGanttTableBase.ALoadedRow
        {
            get
            {
                return this.TopRow;
            }
        }

        object IGanttTableBase.AnotherLoadedRow
        {
            get
            {
                return this.AnotherRow;
            }
        }

        object IGanttTableBase.YetAnotherLoadedRow
        {
            get
            {
                return this.YetAnotherRow;
            }
        }

        /// <summary>
        /// Returns the first presenter child that is visible, bound, parented and not selected.
        /// Rows are checked in child order, not display order; the result is null when none
        /// qualifies.
        /// </summary>
        DataGridRow GetAVisibleLoadedRow()
        {
            foreach (DataGridRow row in this.RowsPresenter.Children)
            {
                if (IsDataGridRowUsable(row))
                {
                    return row;
                }
            }

            return null;
        }


        /// <summary>
        /// Same checks as TopRowProvider.IsRowStillUsable, except that selected rows are also
        /// rejected here.
        /// </summary>
        bool IsDataGridRowUsable(DataGridRow row)
        {
            if (row != null
                && row.Visibility == Visibility.Visible
                && row.DataContext != null
                && row.Parent != null
                && !IsRowSelected(row))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assigned in OnLoaded from the first vertical ScrollBar found in the template; null
        /// before that, or if none is found.
        /// </summary>
        public ScrollBar VerticalScrollBar { get; private set; }

        /// <summary>
        /// Lets an IRefreshable editor refresh its value before the base class handles the end of
        /// the edit.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            if (e.EditingElement is IRefreshable)
            {
                (e.EditingElement as IRefreshable).RefreshValue();
            }

            base.OnCellEditEnding(e);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="ApplyTemplate"/>. 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The rows presenter is looked up before the base call and TemplateApplied is raised
            // after it, so TemplateApplied handlers can already use RowsPresenter.
            _presenter = this.GetChild<DataGridRowsPresenter>(false);

            base.OnApplyTemplate();

            OnTempalteApplied();
        }

        /// <summary>
        /// Does its setup once per instance; later Loaded events return at once. The first vertical
        /// scroll bar in the template is hooked so scrolling can schedule display-index refreshes.
        /// UpdateRowDragDropTracker comes last because it does nothing until _loaded is set, so any
        /// CanUserReorderRows value set before loading takes effect here.
        /// </summary>
        protected virtual void OnLoaded()
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;

            List<ScrollBar> scrollBars = new List<ScrollBar>();

            this.GetChildren<ScrollBar>(ref scrollBars, false, false);

            ScrollBar verticalScrollBar = null;

            foreach (ScrollBar sb in scrollBars)
            {
                if (sb.Orientation == Orientation.Vertical)
                {
                    verticalScrollBar = sb;
                    break;
                }
            }

            if (verticalScrollBar != null)
            {
                this.VerticalScrollBar = verticalScrollBar;
                this.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
            }

            UpdateRowDragDropTracker();
        }

        /// <summary>
        /// Set to true after each display-index refresh. OnUnloadingRow sets it to false under
        /// chart virtualization, and the next refresh then skips the full reset of every item.
        /// </summary>
        bool RequiresClearingDisplayIndices { get; set; }

        /// <summary>
        /// After the base handling, the unloaded row's item is marked as not displayed (-1) when
        /// the chart is virtualized. The row's DataContext is then cleared, which
        /// TopRowProvider.IsRowStillUsable treats as unusable.
        /// </summary>
        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            base.OnUnloadingRow(e);

            if (this.GanttBase.UseChartVirtualization)
            {
                if (e.Row.DataContext is IHasDisplayIndexInfo)
                {
                    (e.Row.DataContext as IHasDisplayIndexInfo).DisplayIndex = -1;
                }

                RequiresClearingDisplayIndices = false;
            }

            e.Row.DataContext = null;

            if (_aVisibleLoadedRow == e.Row)
            {
                _aVisibleLoadedRow = null;
            }            
        }

        /// <summary>
        /// Hook for derived classes, called on every Loaded and by UpdateLocalizedStrings. The base
        /// returns an empty menu, which ShowContextMenu still checks with IsOpenable before
        /// opening.
        /// </summary>
        protected virtual ContextMenu CreateRowContextMenu()
        {
            return new ContextMenu();
        }

        /// <summary>
        /// Hook called on Unloaded just before RowContextMenu is set to null; the base does
        /// nothing.
        /// </summary>
        protected virtual void DestroyRowContextMenu()
        {

        }

        internal ContextMenu RowContextMenu
        {
            set;
            get;
        }

        /// <summary>
        /// Any real mouse movement cancels the simulated hover and arms the right-click sequence.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.MouseOverRow = null;

            this.processDown = true;

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Handled is set from CanHandleRightButtonDown before the base runs. The finally block
        /// disarms processDown even if the base handling throws, so each press needs a fresh mouse
        /// move.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (this.processDown)
                {
                    this.processUp = true;
                }

                e.Handled = CanHandleRightButtonDown();

                base.OnMouseRightButtonDown(e);
            }
            finally
            {
                this.processDown = false;
            }
        }

        /// <summary>
        /// Returning true marks right-button presses as handled; derived classes can return false
        /// to leave them unhandled.
        /// </summary>
        protected virtual bool CanHandleRightButtonDown()
        {
            return true;
        }

        /// <summary>
        /// Opens the menu only when the matching press was armed. processUp is reset in finally, so
        /// a later release without a new armed press does nothing.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                if (this.processUp)
                {
                    ShowContextMenu(e);
                }

                base.OnMouseRightButtonUp(e);
            }
            finally
            {
                this.processUp = false;
            }
        }

        /// <summary>
        /// Show the row context menu.
        /// </summary>
        /// <param name="e"></param>
        internal void ShowContextMenu(MouseButtonEventArgs e)
        {
            // Finds the row from the clicked element first. If no row ancestor is found, it
            // hit-tests at the mouse position in host coordinates and takes the row that owns the
            // first row header found. OriginalSource must be a DependencyObject.
            DataGridRow row = (e.OriginalSource as DependencyObject).FindAncestor<DataGridRow>();

            if (row == null)
            {
                IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), this);

                DataGridRowHeader dgrh = null;

                foreach (UIElement el in elements)
                {
                    if (el is DataGridRowHeader)
                    {
                        dgrh = el as DataGridRowHeader;
                        break;
                    }
                }

                if (dgrh != null)
                {
                    row = dgrh.FindAncestor<DataGridRow>();
                }
                
            }
            if (row != null)
            {
                // In Extended mode, right-clicking an item that is already selected keeps the
                // multi-selection; otherwise the selection is replaced by the clicked item. Other
                // modes simply select it.
                if (this.SelectionMode == DataGridSelectionMode.Extended)
                {
                    if (!this.SelectedItems.Contains(row.DataContext))
                    {
                        this.SelectedItems.Clear();
                        this.SelectedItems.Add(row.DataContext);
                    }
                }
                else
                {
                    this.SelectedItem = row.DataContext;
                }
                OnBeforeRowHeaderCMOpen();

                // GanttBase.OnBeforeContextMenu receives the menu, its type, the row and the mouse
                // event, and can set Cancel to stop the menu from opening.
                BeforeContextMenuEventArgs args = new BeforeContextMenuEventArgs(RowContextMenu, ContextMenuType.TableRowContextMenu, row, e);
                
                this.GanttBase.OnBeforeContextMenu(args);

                if (!args.Cancel)
                {
                    // Separators are refreshed and the menu is positioned from the mouse event
                    // before it opens. _curCMRow records the row only when the menu actually
                    // opens.
                    if (RowContextMenu.IsOpenable())
                    {
                        RowContextMenu.RefreshSeparatorVisibility();

                        _curCMRow = row;

                        RowContextMenu.RefreshContextMenuOffsets(this, e);

                        RowContextMenu.IsOpen = true;
                    }
                }
            }
        }

        protected virtual void OnBeforeContextMenuEvent()
        {

        }

        protected virtual void OnBeforeRowHeaderCMOpen()
        {

        }

        /// <summary>
        /// Raised at the end of OnApplyTemplate, once RowsPresenter has been looked up.
        /// </summary>
        public event EventHandler TemplateApplied;

        protected virtual void OnTempalteApplied()
        {
            if (TemplateApplied != null)
            {
                TemplateApplied(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both interface flags are constant true for this grid.
        /// </summary>
        bool IGanttTableBase.ValidateGridVerticalScrollBarMax
        {
            get { return true; }
        }

        bool IGanttTableBase.SyncChartByScrollPosition
        {
            get { return true; }
        }

        /// <summary>
        /// Updates the vertical scroll bar.
        /// </summary>
        public void UpdateVerticalScrollBar()
        {
            // Switching to Hidden and back to Auto makes the grid re-evaluate whether the scroll
            // bar is needed; setting Auto alone would not change a value that is already Auto.
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Adds 12 per level above zero, plus one more 12 when isparent is false. Example: level 2
        /// with isparent false gives 24 + 12 = 36, and level 0 with isparent true gives 0. Zero or
        /// negative levels add nothing.
        /// </summary>
        public static double LevelToIndentWidth(int level, bool isparent)
        {
            double val = 0;

            if (level > 0)
            {
                val = val + level * EXPANDER_WIDTH;
            }
            if (!isparent)
            {
                val = val + EXPANDER_WIDTH;
            }

            return val;
        }

        /// <summary>
        /// Direct pass-through to RowHeight, so NaN (auto) can be read and written here as well.
        /// </summary>
        public double GridRowHeight { get { return this.RowHeight; } set { this.RowHeight = value; } }

        /// <summary>
        /// The argument must be a DataGridRow; anything else makes the cast yield null, and
        /// GetIndex then throws.
        /// </summary>
        public int GetRowIndex(FrameworkElement randomRow)
        {
            DataGridRow row = randomRow as DataGridRow;

            return row.GetIndex();
        }

        /// <summary>
        /// While printing, the numbering runs at once. Otherwise calls are debounced: the first
        /// call starts a one-shot 500 ms timer, and each further call before it fires restarts the
        /// wait. A burst of scroll or resize events therefore leads to one refresh 500 ms after the
        /// last of them.
        /// </summary>
        public void RefreshDisplayIndexOfChildren()
        {
            if (GanttBase.IsPrinting)
            {
                RefreshDisplayIndexOfChildrenPrivate();
            }
            else
            {
                if (_refreshTimer != null)
                {
                    _refreshTimer.Change(500, Timeout.Infinite);
                }
                else
                {
                    // The timer fires on a thread-pool thread, so the work is marshalled to the UI
                    // dispatcher. There the field is cleared before the refresh runs, so
                    // ClearDisplayIndexOfChildren, which skips while a refresh is pending, works
                    // inside that refresh. The timer is disposed last. The null check skips the
                    // work if the field was already cleared.
                    _refreshTimer = new System.Threading.Timer(s =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            if (_refreshTimer != null)
                            {
                                var timer = _refreshTimer;

                                _refreshTimer = null;

                                RefreshDisplayIndexOfChildrenPrivate();

                                timer.Dispose();
                            }
                        });
                    },
                    null, 500, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Does nothing without ItemsSource or while a debounced refresh is pending. With all
        /// false, only items of rows currently in the presenter get -1; with all true, every item
        /// in ItemsSource does.
        /// </summary>
        internal void ClearDisplayIndexOfChildren(bool all)
        {
            if (this.ItemsSource == null || _refreshTimer != null)
            {
                return;
            }

            if (!all)
            {
                List<DataGridRow> rows = new List<DataGridRow>();

                this.RowsPresenter.GetChildren<DataGridRow>(ref rows, false, true);

                foreach (DataGridRow row in rows)
                {
                    if (row.DataContext is IHasDisplayIndexInfo)
                    {
                        (row.DataContext as IHasDisplayIndexInfo).DisplayIndex = -1;
                    }
                }
            }
            else
            {
                foreach (object o in this.ItemsSource)
                {
                    if (o is IHasDisplayIndexInfo)
                    {
                        (o as IHasDisplayIndexInfo).DisplayIndex = -1;
                    }
                }
            }
        }

        public DataGridRow TopRow
        {
            get
            {
                return _topRowProvider.TopRow;
            }
        }

        public DataGridRow AnotherRow
        {
            get
            {
                return _topRowProvider.AnotherRow;
            }
        }

        public DataGridRow YetAnotherRow
        {
            get
            {
                return _topRowProvider.YetAnotherRow;
            }
        }

        /// <summary>
        /// Caches the row visible at the top edge of the rows presenter, the next two rows in index
        /// order, and the ordered list of rows from the top row down. The top row and list are
        /// dropped on any row load or unload, and on any change of the vertical scroll bar's value
        /// or size. They are rebuilt lazily on the next read.
        /// </summary>
        class TopRowProvider
        {
            private DataGridRow _topRow, _anotherRow, _yetAnotherRow;

            /// <summary>
            /// Rows from the current top row onward, sorted by row index; null after ClearInfo
            /// until the next rebuild.
            /// </summary>
            private IEnumerable _orderedRows;

            private GanttTableBase GanttTableBase { get; set; }

            public TopRowProvider(GanttTableBase grid)
            {
                this.GanttTableBase = grid;

                // A row load or unload can change which row sits at the top, so both invalidate
                // the cache.
                this.GanttTableBase.LoadingRow += DataGrid_ClearInfoHandler;
                this.GanttTableBase.UnloadingRow += DataGrid_ClearInfoHandler;

                this.GanttTableBase.Loaded += GanttTableBase_Loaded;
            }

            /// <summary>
            /// Subscribes to the scroll bar that OnLoaded stores on the grid.
            /// </summary>
            void GanttTableBase_Loaded(object sender, RoutedEventArgs e)
            {
                this.GanttTableBase.VerticalScrollBar.ValueChanged += DataGrid_ClearInfoHandler;
                this.GanttTableBase.VerticalScrollBar.SizeChanged += DataGrid_ClearInfoHandler;
            }

            private void DataGrid_ClearInfoHandler(object sender, EventArgs e)
            {
                ClearInfo();
            }

            /// <summary>
            /// Drops only the top row and the ordered list. AnotherRow and YetAnotherRow keep their
            /// values until a getter finds them unusable, or a rebuild that finds loaded rows
            /// replaces them.
            /// </summary>
            internal void ClearInfo()
            {
                _topRow = null;

                _orderedRows = null;
            }



            /// <summary>
            /// If the cached row has been hidden, unbound or removed from its parent, the whole
            /// cache is invalidated; a null top row then triggers UpdateInfo. The result can still
            /// be null when no row qualifies.
            /// </summary>
            public DataGridRow TopRow
            {
                get
                {
                    if (_topRow != null && !IsRowStillUsable(_topRow))
                    {
                        ClearInfo();
                    }

                    if (_topRow == null)
                    {
                        UpdateInfo();
                    }

                    return _topRow;
                }
            }

            /// <summary>
            /// Same pattern as TopRow, but keyed on the cached second row. Because ClearInfo leaves
            /// _anotherRow set, a rebuild happens here only when that row is null or no longer
            /// usable.
            /// </summary>
            public DataGridRow AnotherRow
            {
                get
                {
                    if (_anotherRow != null && !IsRowStillUsable(_anotherRow))
                    {
                        ClearInfo();
                    }

                    if (_anotherRow == null)
                    {
                        UpdateInfo();
                    }
                    return _anotherRow;
                }
            }

            public DataGridRow YetAnotherRow
            {
                get
                {
                     if (_yetAnotherRow != null && !IsRowStillUsable(_yetAnotherRow))
                    {
                        ClearInfo();
                    }

                    if (_yetAnotherRow == null)
                    {
                        UpdateInfo();
                    }
                    return _yetAnotherRow;
                }
            }

            /// <summary>
            /// Unlike IsDataGridRowUsable, selection does not matter here.
            /// </summary>
            private bool IsRowStillUsable(DataGridRow row)
            {
                if (row.Visibility == Visibility.Visible && row.DataContext != null && row.Parent != null)
                {
                    return true;
                }
                
                return false;
            }

            /// <summary>
            /// Rebuilds when the top row is unknown. The sequence begins at the top row, so a row's
            /// position in it is the display index that RefreshDisplayIndexOfChildrenPrivate
            /// assigns. It is empty when no row qualifies.
            /// </summary>
            public IEnumerable OrderedVisibleRows
            {
                get
                {
                    if (_topRow == null)
                        UpdateInfo();

                    return _orderedRows;
                }
            }

            /// <summary>
            /// Collects the DataGridRow children of the presenter and sorts them by row index. It
            /// then drops rows from the front until one starts at or above the presenter's top
            /// edge, reaches below it, and is not overlapped by the next row. Example: rows at Y
            /// -30, -5 and 20, each 25 high. The first ends at -5 and is dropped. The second starts
            /// at -5 and ends at 20, where its neighbour starts, so it becomes the top row and the
            /// row at 20 becomes AnotherRow.
            /// </summary>
            private void UpdateInfo()
            {
                List<DataGridRow> visibleLoadedRows = new List<DataGridRow>();

                DataGridRowsPresenter container = this.GanttTableBase.RowsPresenter;

                container.GetChildren<DataGridRow>(ref visibleLoadedRows, false, true);

                IOrderedEnumerable<DataGridRow> orderedRows = visibleLoadedRows.OrderBy(r => r.GetIndex());

                IList<DataGridRow> orderedRowsList = orderedRows.ToList();

                int totalVisibleLoadedRows = orderedRowsList.Count;

                if (totalVisibleLoadedRows > 0)
                {
                    while (orderedRowsList.Count > 0)
                    {
                        DataGridRow row1 = orderedRowsList[0];

                        Point point1 = row1.TransformToVisual(container).Transform(new Point(0, 0));

                        if (point1.Y <= 0
                            && point1.Y + row1.ActualHeight > 0
                            && !IsFirstRowHidden(orderedRowsList))
                        {
                            _topRow = row1;
                            break;
                        }
                        else
                        {
                            orderedRowsList.Remove(row1);
                        }
                    }

                    // Indices 1 and 2 are the rows right after the top row in the trimmed list.
                    // With fewer rows the top row itself is used, and if no row qualified both
                    // become null.
                    if (orderedRowsList.Count > 1)
                    {
                        _anotherRow = orderedRowsList[1];
                    }
                    else
                    {
                        _anotherRow = _topRow;
                    }

                    if (orderedRowsList.Count > 2)
                    {
                        _yetAnotherRow = orderedRowsList[2];
                    }
                    else
                    {
                        _yetAnotherRow = _topRow;
                    }
                }

                // Stored even when empty, so a later read of OrderedVisibleRows yields no rows
                // rather than null.
                _orderedRows = orderedRowsList;
            }

            /// <summary>
            /// Treats the first row as hidden when its vertical span overlaps the second row's; a
            /// single row is never hidden. Only the Y ranges matter, and the shared 10-pixel width
            /// just gives both rectangles the same horizontal extent.
            /// </summary>
            private bool IsFirstRowHidden(IList<DataGridRow> rowsList)
            {
                if (rowsList.Count > 0)
                {
                    DataGridRow first = rowsList[0];

                    if (rowsList.Count > 1)
                    {
                        DataGridRow second = rowsList[1];

                        Point pointFirst = first.TransformToVisual(GanttTableBase.RowsPresenter).Transform(new Point(0, 0));
                        Point pointSecondn = second.TransformToVisual(GanttTableBase.RowsPresenter).Transform(new Point(0, 0));

                        Rect rect1 = new Rect(0, pointFirst.Y, 10, first.ActualHeight);
                        Rect rect2 = new Rect(0, pointSecondn.Y, 10, second.ActualHeight);

                        // When the spans do not overlap, Intersect leaves rect2 empty; when they
                        // only touch, it has zero height. Neither case counts as hidden.
                        rect2.Intersect(rect1);

                        if (rect2.Height > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Estimates the pixel scroll position as the top row's index times RowHeight, minus the
        /// top row's Y offset within the presenter, which is zero or negative. Example: top row
        /// index 10, row height 25 and row top 8 pixels above the presenter give 250 - (-8) = 258.
        /// It assumes every row is RowHeight tall, and returns 0 when no top row is found.
        /// </summary>
        public double GetCurrentVerticalScrollOffset()
        {
            DataGridRow topRow = this.TopRow;

            if (topRow == null)
            {
                return 0;
            }

            Point firstUpLeft = this.RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0));

            Point rowPoint2 = topRow.TransformToVisual(this).Transform(new Point(0, 0));

            double offset = (rowPoint2.Y - firstUpLeft.Y);

            return topRow.GetIndex() * this.RowHeight - offset;
        }

        /// <summary>
        /// Renumbers on the UI thread. When RequiresClearingDisplayIndices is set, every item is
        /// first reset to -1. The top row's offset is then stored in
        /// GanttBase.VirtualizationHeightOffset, and the rows from the top row down get
        /// DisplayIndex 0, 1, 2 and so on in index order. Nothing happens without ItemsSource or
        /// before GanttBase has loaded. The using block disposes the DelayUpdates scope even on the
        /// early return.
        /// </summary>
        internal void RefreshDisplayIndexOfChildrenPrivate()
        {
            if (this.ItemsSource == null)
            {
                return;
            }


            using (var delay = new DelayUpdates())
            {
                if (this.GanttBase.IsLoaded)
                {
                    if (RequiresClearingDisplayIndices)
                    {
                        ClearDisplayIndexOfChildren(true);
                    }

                    DataGridRow topRow = _topRowProvider.TopRow;

                    if (topRow == null)
                    {
                        return;
                    }

                    Point firstUpLeft = this.RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0));

                    Point rowPoint2 = topRow.TransformToVisual(this).Transform(new Point(0, 0));

                    // Negative when the top row is partly scrolled out; a row 8 pixels above the
                    // presenter yields -8.
                    double offset = this.GanttBase.VirtualizationHeightOffset = (rowPoint2.Y - firstUpLeft.Y);

                    int startAt = -1;

                    foreach (DataGridRow row in _topRowProvider.OrderedVisibleRows)
                    {
                        startAt++;

                        IHasDisplayIndexInfo info = row.DataContext as IHasDisplayIndexInfo;

                        // Numbering stops at the first row whose item does not implement
                        // IHasDisplayIndexInfo, so later rows keep their previous index.
                        if (info == null)
                        {
                            break;
                        }

                        info.DisplayIndex = startAt;
                    }
                    // Set again so the next refresh does a full reset, unless a row unload clears
                    // it first.
                    RequiresClearingDisplayIndices = true;
                }
            }
        }

        /// <summary>
        /// Only height changes schedule a renumbering under chart virtualization; width changes do
        /// not.
        /// </summary>
        private void GanttTableBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                Size newSize = e.NewSize;

                if (newSize.Height != e.PreviousSize.Height)
                {
                    RefreshDisplayIndexOfChildren();
                }
            }
        }

        /// <summary>
        /// Under chart virtualization, items of rows currently in the presenter are reset to -1 at
        /// once, then a debounced renumbering is scheduled. While an earlier refresh is still
        /// pending, the immediate reset is skipped.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                using (new DelayUpdates())
                {
                    ClearDisplayIndexOfChildren(false);
                    RefreshDisplayIndexOfChildren();
                }
            }
        }

        public bool EnableDropAsChild { get; set; }

        /// <summary>
        /// Defaults to true; a change creates or disposes the RowDragDropTracker once the grid has
        /// loaded.
        /// </summary>
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        public static readonly DependencyProperty CanUserReorderRowsProperty =
        DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(GanttTableBase), new PropertyMetadata(true, CanUserReorderRowsChanged));

        private static void CanUserReorderRowsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttTableBase ctl = (GanttTableBase)sender;
            ctl.UpdateRowDragDropTracker();
        }

        /// <summary>
        /// Creates the tracker at most once while reordering is allowed, and disposes it when
        /// reordering is turned off. Before the first Loaded it does nothing, and OnLoaded calls it
        /// again.
        /// </summary>
        protected void UpdateRowDragDropTracker()
        {
            if (!_loaded)
            {
                return;
            }

            if (this.CanUserReorderRows)
            {
                if (_dndTracker == null)
                {
                    _dndTracker = new RowDragDropTracker(this);
                }
            }
            else
            {
                if (_dndTracker != null)
                {
                    _dndTracker.Dispose();
                    _dndTracker = null;
                }
            }
        }

        /// <summary>
        /// Backing delegates for the three drag-and-drop events, combined and removed by the custom
        /// accessors below.
        /// </summary>
        SelectedRowsDropEventHandler _srDropEventHandler;
        SelectedRowsDragEventHandler _srDragEventHandler;
        SelectedRowsDroppedEventHandler _srDropedEventHandler;

        /// <summary>
        /// Empty hooks for derived classes to perform the row moves; the base table changes no
        /// data.
        /// </summary>
        public virtual void InsertRowsAsChild(int start, int count, int dest)
        {
        }

        public virtual void MoveRows(int start, int count, int insertBelowIndex)
        {
        }

        public virtual void OnBeforeDragStart(int start, int count)
        {
        }

        public virtual void PostDrag(List<object> previousSelectedItems)
        {
        }

        /// <summary>
        /// Asks SelectedRowsDrag subscribers whether the rows may be dropped at dropRowIndex. The
        /// drop is refused if Cancel is set once all subscribers have run; with no subscribers it
        /// is allowed.
        /// </summary>
        public bool CanDrop(int dropRowIndex, bool dropAsChildren)
        {
            SelectedRowsDragEventArgs e = new SelectedRowsDragEventArgs(dropRowIndex, dropAsChildren);

            if (_srDragEventHandler != null)
            {
                _srDragEventHandler(this, e);
            }

            return !e.Cancel;
        }

        /// <summary>
        /// Same veto pattern for the drop itself, passing the first selected index, the row count,
        /// the destination and whether the rows become children.
        /// </summary>
        public bool OnDrop(int topSelIndex, int count, int dest, bool dropAsChildren)
        {
            SelectedRowsDropEventArgs e = new SelectedRowsDropEventArgs(topSelIndex, count, dest, dropAsChildren);

            if (_srDropEventHandler != null)
            {
                _srDropEventHandler(this, e);
            }

            return !e.Cancel;
        }

        /// <summary>
        /// Notifies SelectedRowsDropped subscribers of the items that were moved; nothing can be
        /// cancelled at this point.
        /// </summary>
        internal void OnDropped(List<object> droppedItems)
        {
            if (_srDropedEventHandler != null)
            {
                _srDropedEventHandler(this, new SelectedRowsDroppedEventArgs(droppedItems));
            }
        }

        public event SelectedRowsDropEventHandler SelectedRowsDrop
        {
            add
            {
                _srDropEventHandler = (SelectedRowsDropEventHandler)Delegate.Combine(_srDropEventHandler, value);
            }

            remove
            {
                _srDropEventHandler = (SelectedRowsDropEventHandler)Delegate.Remove(_srDropEventHandler, value);
            }
        }

        public event SelectedRowsDragEventHandler SelectedRowsDrag
        {
            add
            {
                _srDragEventHandler = (SelectedRowsDragEventHandler)Delegate.Combine(_srDragEventHandler, value);
            }

            remove
            {
                _srDragEventHandler = (SelectedRowsDragEventHandler)Delegate.Remove(_srDragEventHandler, value);
            }
        }


        public event SelectedRowsDroppedEventHandler SelectedRowsDropped
        {
            add
            {
                _srDropedEventHandler = (SelectedRowsDroppedEventHandler)Delegate.Combine(_srDropedEventHandler, value);
            }

            remove
            {
                _srDropedEventHandler = (SelectedRowsDroppedEventHandler)Delegate.Remove(_srDropedEventHandler, value);
            }
        }


        /// <summary>
        /// Explicit interface members forward to the DataGrid properties of the same name.
        /// </summary>
        double IGanttTableBase.RowHeaderWidth
        {
            get
            {
                return this.RowHeaderWidth;
            }
            set
            {
                this.RowHeaderWidth = value;
            }
        }

        double IGanttTableBase.ColumnHeaderHeight
        {
            get
            {
                return this.ColumnHeaderHeight;
            }
            set
            {
                this.ColumnHeaderHeight = value;
            }
        }

        IEnumerable IGanttTableBase.ItemsSource
        {
            get
            {
                return ItemsSource;
            }
        }
    }
}
