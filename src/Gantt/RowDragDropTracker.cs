/*
 * Runs drag-and-drop reordering of the selected rows in a GanttTableBase through a popup that
 * floats over the row header of the topmost selected row. Selection and arrow-key changes move the
 * popup onto that row. Pressing the handle captures the mouse. Each mouse move or auto-scroll
 * timer tick recomputes the target row and shows a drop cue or a rejection glyph. Releasing the
 * button asks the table for permission, then moves the rows or inserts them as children. Escape
 * cancels the drag between its KeyDown and KeyUp. The popup is placed again on the next
 * LayoutUpdated pass after any change, and again on each vertical scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt.View;
using System.Collections;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Made once per table. The Loaded and Unloaded handlers are detached only in Dispose, so the
    /// tracker must be disposed to let go of its source.
    /// </summary>
    internal class RowDragDropTracker : IDisposable
    {
        #region Fields...
        private GanttTableBase source;       
        /// <summary>
        /// Stays null until the first selection with a usable row header rectangle. Several
        /// handlers dereference it, as well as grid, dropCue and handle, without a check.
        /// </summary>
        private Popup popup;         
        private Border dropCue;
        /// <summary>
        /// True from a left press on the handle until release or Escape. While it is true,
        /// selection changes are ignored and mouse moves drive the drop cue.
        /// </summary>
        private bool isMouseDownUnderHandle;
        /// <summary>
        /// Stops the hover highlight from coming back while the handle is being dragged.
        /// </summary>
        private bool isHandleDragged;
        /// <summary>
        /// One timer serves both scroll directions. Each place that stops it also detaches both
        /// ScrollDown and ScrollUp, so a restart attaches a single direction.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private Path handle;
        private Path avoidDropCue;
        private Canvas handleCanvas;
        /// <summary>
        /// Set once the popup has been created, so CreatePopup runs only on the first usable
        /// rectangle.
        /// </summary>
        private bool firstSelectionChanged = false;
        /// <summary>
        /// Subtracted as the horizontal scrollbar height in every bottom-edge calculation below.
        /// </summary>
        private double horizontalScrollBarHeight = 18;
        /// <summary>
        /// Index of the topmost selected row, used as the source index for OnDrop, MoveRows and
        /// InsertRowsAsChild. It is -1 until a selection has been seen, and the drop is skipped
        /// while it is negative.
        /// </summary>
        private int topSelectedIndex = -1;
        private Point mouseDownPosition;
        /// <summary>
        /// Anchor item compared with the newly added items in source_SelectionChanged to tell a
        /// Ctrl-extended selection from a fresh one. Cleared after a drag or a cancel.
        /// </summary>
        private object intialSelectedItem;
        /// <summary>
        /// Set by RaiseDropCheck when the current target is rejected. The button-up handler then
        /// skips OnDrop, and the flag is reset at the end of that handler.
        /// </summary>
        private bool isDropCancelled;
        /// <summary>
        /// True while a drop or cancel is being processed. UpdatePopup then ignores row header
        /// rectangles, so the popup is not repositioned halfway through a move.
        /// </summary>
        private bool isInDrop;
        private Grid grid;
        private double rowHeaderWidth;
        private double initialDragPosition;
        private int selectedIndex = int.MaxValue;
        private bool isHandleAwayFromView;
        /// <summary>
        /// Guards OnBeforeDragStart so it is raised only on the first move of each drag.
        /// </summary>
        private bool isDragStarted;
        /// <summary>
        /// True between Escape KeyDown and KeyUp. CheckDrop cancels the drag only inside that
        /// window.
        /// </summary>
        private bool isEscKeyPressed;
        private bool isEventsHooked;
        /// <summary>
        /// Item whose row the popup follows. source_Updated looks its row up again after each
        /// layout pass.
        /// </summary>
        private object selectedItem;
        /// <summary>
        /// Set by a cancel. The next scroll then repositions through a layout pass instead of
        /// shifting the offset by the scroll delta.
        /// </summary>
        private bool shouldResetVerticalOffset;
        /// <summary>
        /// Turns the LayoutUpdated handler on for one successful reposition. It stays set until
        /// selectedItem is non-null.
        /// </summary>
        private bool shouldListenToUpdatedEvent;
        #endregion
        /// <summary>
        /// The scroll bar and handle mouse events are not hooked here. They are attached once the
        /// popup exists, in UpdatePopup and CreatePopup.
        /// </summary>
        public RowDragDropTracker(GanttTableBase source)
        {
            this.source = source;
            isEventsHooked = false;
            this.source.Loaded += new RoutedEventHandler(source_Loaded);
            this.source.Unloaded += new RoutedEventHandler(source_Unloaded);
            // If the table has already loaded, its Loaded event will not fire again, so hook
            // immediately.
            if (this.source._loaded)
            {
                this.source.SelectionChanged += new SelectionChangedEventHandler(source_SelectionChanged);
                this.source.KeyDown += new KeyEventHandler(source_KeyDown);
                this.source.KeyUp += new KeyEventHandler(source_KeyUp);
                isEventsHooked = true;
                this.source.LayoutUpdated += new EventHandler(source_Updated);
            }
        }

        /// <summary>
        /// Closes the popup and detaches everything, so an unloaded table keeps no live drag state.
        /// </summary>
        void source_Unloaded(object sender, RoutedEventArgs e)
        {
            isEventsHooked = false;
            UnhookEvents();
        }

        /// <summary>
        /// Mirror of HookEvents. The timer's Tick handlers are detached only when the timer is
        /// running, because every place that stops it detaches them as well.
        /// </summary>
        private void UnhookEvents()
        {
            source.VerticalScrollBar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            source.LayoutUpdated -= new EventHandler(source_Updated);
            source.SelectionChanged -= new SelectionChangedEventHandler(source_SelectionChanged);
            source.KeyDown -= new KeyEventHandler(source_KeyDown);
            source.KeyUp -= new KeyEventHandler(source_KeyUp);
            if (handleCanvas != null)
            {
                handleCanvas.MouseEnter -= new MouseEventHandler(canvas_MouseEnter);
                handleCanvas.MouseLeave -= new MouseEventHandler(canvas_MouseLeave);
                handleCanvas.MouseLeftButtonDown -= new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
                handleCanvas.MouseMove -= new MouseEventHandler(handleCanvas_MouseMove);
            }
            if(popup!=null)
            popup.IsOpen = false;
            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }
           
        }

        /// <summary>
        /// Reopens the popup that the unload closed, and rehooks only when an unload had unhooked.
        /// </summary>
        private void source_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isEventsHooked)
            {
                if (popup != null)
                    popup.IsOpen = true;
                HookEvents();
            }
        }

        /// <summary>
        /// The handle canvas handlers are added only when the popup has been built. Otherwise
        /// CreatePopup attaches them.
        /// </summary>
        private void HookEvents()
        {
            source.SelectionChanged += new SelectionChangedEventHandler(source_SelectionChanged);
            source.KeyDown += new KeyEventHandler(source_KeyDown);
            source.KeyUp += new KeyEventHandler(source_KeyUp);
            source.LayoutUpdated += new EventHandler(source_Updated);
           
            source.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            if (handleCanvas != null)
            {
                handleCanvas.MouseEnter += new MouseEventHandler(canvas_MouseEnter);
                handleCanvas.MouseLeave += new MouseEventHandler(canvas_MouseLeave);
                handleCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
                handleCanvas.MouseMove += new MouseEventHandler(handleCanvas_MouseMove);
            }

        }

        #region Properties
        /// <summary>
        /// Bounding rectangle of the grid from its automation peer. It is Rect.Empty when there is
        /// no peer or the call throws. Callers add its X and Y to pointer positions taken relative
        /// to source, to get host coordinates for hit testing.
        /// </summary>
        private Rect DataGridRect
        {
            get
            {
                var automationPeer = source.GetDataGridPeer();
                if (automationPeer != null)
                {
                    try
                    {
                        return automationPeer.GetBoundingRectangle();
                    }
                    catch { }
                }
                return Rect.Empty;
            }
        }


        private int DataGridRowCount
        {
            get
            {
                var tbl=source.GetTableProvider();
                return tbl.RowCount;
            }
        }


        /// <summary>
        /// Bottom limit below which a move starts scrolling down. Example: grid height 400 and row
        /// height 24 give 400 - 24 - 18 = 358.
        /// </summary>
        private double PenultimateRowPositionExcludingScrollBar
        {
            get
            {
                Rect rect =DataGridRect;
                return rect.Bottom - (rect.Top + source.RowHeight + horizontalScrollBarHeight);
            }
        }

        /// <summary>
        /// Lowest usable row position, relative to the grid top. With height 400 it is 400 - 18 =
        /// 382.
        /// </summary>
        private double UltimateRowPositionExcludingScrollBar
        {
            get
            {
                Rect rect = DataGridRect;
                return rect.Bottom - (rect.Top + horizontalScrollBarHeight);
            }
        }

        
        /// <summary>
        /// Width the drop cue column takes during a drag, clamped to 0 when the header and scroll
        /// bar are wider than the table.
        /// </summary>
        private double RowWidthExcludingHeaderAndScrollBar
        {
            get
            {
                double width = source.ActualWidth - rowHeaderWidth - source.VerticalScrollBar.ActualWidth;
                if (width < 0)
                    return 0;
                return width;
            }
        }

        #endregion

        #region Methods...
        /// <summary>
        /// Example: column header 30 and row height 24 give 42. Above that line the drag scrolls
        /// up.
        /// </summary>
        private bool IsMousePositionAboveFirstVisibleRowHalfHeight(Point currentMousePosition)
        {
            double midHeight = source.ColumnHeaderHeight + source.RowHeight / 2;
            return currentMousePosition.Y < midHeight;
        }


        /// <summary>
        /// Sets inChildRows when releasing at this point would leave the selection where it is, so
        /// the drop is shown as rejected and no move is done. It only ever sets the flag to true.
        /// </summary>
        private void GetIsMousePositionInChildRows(int rowsDragged, Point currentMousePosition, bool isInFirstQuarter, bool isMidOfRow, bool isinLastQuarter, bool isInLastPosition, ref bool inChildRows)
        {
            // Only downward drags are checked. Dragging above the press point leaves the flag
            // unchanged.
            if (mouseDownPosition.Y > currentMousePosition.Y)
                return;
            currentMousePosition = new Point(currentMousePosition.X + DataGridRect.X, currentMousePosition.Y + DataGridRect.Y);
            // Past the last usable row, the hit test is pulled up one row so it still lands on a
            // row.
            if (currentMousePosition.Y > UltimateRowPositionExcludingScrollBar + DataGridRect.Y)
            {
                currentMousePosition.Y = UltimateRowPositionExcludingScrollBar - source.RowHeight + DataGridRect.Y;
            }
            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(currentMousePosition, source);
            DataGridRow row = elements.OfType<DataGridRow>().FirstOrDefault();
            if (row != null)
            {
                // The pointer is over one of the dragged rows.
                if (source.SelectedItems.Contains(row.DataContext))
                {
                    inChildRows = true;
                    return;
                }
                // A cue row equal to the top index plus the selection count sits directly after
                // the block. Example: rows 3 and 4 selected, cue at 5, so 5 - 3 = 2 equals the
                // count of 2.
                if (rowsDragged == source.SelectedItems.Count)
                {

                    if (source.EnableDropAsChild)
                    {
                        if (isInFirstQuarter)
                        {
                            inChildRows = true;
                            return;
                        }

                    }
                    // Without child drops, that spot is a no-op unless it is the bottom quarter of
                    // the last possible position.
                    if (!source.EnableDropAsChild)
                    {
                        if (!(isinLastQuarter && isInLastPosition))
                        {
                            inChildRows = true;
                        }
                    }
                }

            }
        }

        private bool RaiseCanDrop(int newCueRowIndex,  bool dropAsChild)
        {
            return source.CanDrop( newCueRowIndex, dropAsChild);
        }


        /// <summary>
        /// Ticks every 150 ms until a mouse move, a drop or a cancel stops the timer.
        /// handleCanvas_MouseMove stops and detaches first, so handlers do not pile up.
        /// </summary>
        private void AutoScrollDown()
        {
            timer.Interval=new TimeSpan(0, 0, 0, 0, 150);
            timer.Tick +=new EventHandler(ScrollDown);
            timer.Start();
        }

        private void AutoScrollUp()
        {
            timer.Interval=new TimeSpan(0, 0, 0, 0, 150);
            timer.Tick += new EventHandler(ScrollUp);
            timer.Start();
        }
      
        /// <summary>
        /// Builds Border, then Grid, then column 0 with the handle canvas of header width and
        /// column 1 with the drop cue. The border takes the left-button-up that ends a drag.
        /// </summary>
        private Popup CreatePopup(Rect rect)
        {
            Popup popup = new Popup();
            Border border = new Border() { Height = source.RowHeight, Background = new SolidColorBrush(Colors.Transparent) };
            border.IsHitTestVisible=true;

            border.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            grid = new Grid();
            
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(rowHeaderWidth) });
            // Column 1 starts at zero width, so only the handle shows. canvas_MouseLeftButtonDown
            // widens it during a drag.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0) });
            popup.Height = source.RowHeight;

            // A 2-pixel line at the top of the popup marking the insertion point. UpdateDropCue
            // grows it to a full row for a child drop. It takes no mouse input.
            dropCue = new Border() { Height = 2, BorderThickness=new Thickness(2), Background = new SolidColorBrush(Colors.Transparent), BorderBrush=new SolidColorBrush(Colors.Black), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, Visibility=Visibility.Collapsed,IsHitTestVisible=false };
            dropCue.SetValue(Grid.ColumnProperty, 1);

            // Named path "path" becomes the drag handle. "path1" becomes avoidDropCue, shown when
            // a drop is rejected.
            handleCanvas = XamlReader.Load(@"<Canvas xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" Background=""Transparent"" IsHitTestVisible=""true"">
                                            <Path x:Name=""path"" Stretch=""Fill"" Margin=""2""  Stroke=""Transparent"" HorizontalAlignment=""Center"" VerticalAlignment=""Center""
                                                                                          Data=""M 0,8 L 6,8      M 8,6 L 8,0      M 10,8 L 16,8     M 8,10 L 8,16 
                                                                                              M 3,5 0,8 L 3,12 M 5,3 8,0 L 11,3 M 13,5 16,8 13,11 M 5,13 8,16 11,13""></Path>
                                            <Path x:Name=""path1"" Margin=""2""  Data=""M21.5,11 C21.5,16.79899 16.79899,21.5 11,21.5 C5.2010102,21.5 0.5,16.79899 0.5,11 C0.5,5.2010102 5.2010102,0.5 11,0.5 C16.79899,0.5 21.5,5.2010102 21.5,11 z M18.333,4.1669998 L3.8330011,18.458""  HorizontalAlignment=""Center"" Stretch=""Fill"" Stroke=""Black""  VerticalAlignment=""Center""/>

                                            </Canvas>") as Canvas;
            handleCanvas.MouseEnter += new MouseEventHandler(canvas_MouseEnter);
            handleCanvas.MouseLeave += new MouseEventHandler(canvas_MouseLeave);
            handleCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
            handleCanvas.MouseMove += new MouseEventHandler(handleCanvas_MouseMove);
            handleCanvas.MouseRightButtonDown += new MouseButtonEventHandler(handleCanvas_MouseRightButtonDown);
            handleCanvas.Height = source.RowHeight;
            handleCanvas.Width = rowHeaderWidth;
            handle = handleCanvas.FindName("path") as Path;
            handle.Height = 16;
            handle.Width = 16;
            avoidDropCue = handleCanvas.FindName("path1") as Path;
            avoidDropCue.Height = 16;
            avoidDropCue.Width = 16;
            avoidDropCue.Visibility = Visibility.Collapsed;
            // Centres the 16×16 glyphs. Example: row height 24 and header width 20 give a top and
            // bottom margin of 4 and a left and right margin of 2. A negative remainder leaves the
            // margin at 0.
            double top = 0, left = 0,right=0,bottom=0;
            if (source.RowHeight - avoidDropCue.Height > 0)
            {
                top = bottom = (source.RowHeight - avoidDropCue.Height) / 2;
            }
            if (rect.Width - avoidDropCue.Width > 0)
            {
                left = right = (rect.Width - avoidDropCue.Width) / 2;
            }
            Thickness thickness = new Thickness(left,top,right, bottom);
            handle.Margin = avoidDropCue.Margin = thickness;
         
            handleCanvas.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(handleCanvas);
            grid.Children.Add(dropCue);
            popup.Child = border;
            border.Child = grid;
            return popup;
        }

        /// <summary>
        /// Right-click on the handle opens the table's context menu and marks the event handled.
        /// </summary>
        void handleCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            GanttTableBase g = source as GanttTableBase;
            if (g != null)
            {
                g.ShowContextMenu(e);
                e.Handled = true;
            }
        }

        void canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            handle.Stroke = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Hover highlight, suppressed while dragging.
        /// </summary>
        void canvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!isHandleDragged)
            {
                handle.Stroke = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Captures the mouse, so later moves and the release reach the canvas and bubble to the
        /// border even off the handle. The press point is kept for GetIsMousePositionInChildRows.
        /// </summary>
        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (source.IsReadOnly)
                return;
            handleCanvas.CaptureMouse();
            initialDragPosition = popup.VerticalOffset;
            dropCue.VerticalAlignment = VerticalAlignment.Top;
            isMouseDownUnderHandle = true;
            dropCue.Visibility = Visibility.Visible;
            avoidDropCue.Visibility = Visibility.Collapsed;
            handle.Stroke = new SolidColorBrush(Colors.Transparent);
            isHandleDragged = true;
            mouseDownPosition = e.GetPosition(source);
            // Stretches the cue across the row, excluding the header and the vertical scroll bar.
            grid.ColumnDefinitions[1].Width = new GridLength(RowWidthExcludingHeaderAndScrollBar);

        }
        /// <summary>
        /// Ends a drag. It resets the visuals first, so they are cleared even when the table is
        /// read-only or the drag was cancelled.
        /// </summary>
        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isInDrop = true;
            grid.ColumnDefinitions[1].Width = new GridLength(0);
            dropCue.Visibility = Visibility.Collapsed;
            avoidDropCue.Visibility = Visibility.Collapsed;
            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }
            if (source.IsReadOnly)
                return;
            // An Escape cancel has already reset all state.
            if (CheckDrop())
                return;

            isMouseDownUnderHandle = false;

            Point currentMousePosition = e.GetPosition(source);
            bool isInChildRows = false;
            // isDragStarted is set only by a mouse move, so a plain click on the handle never
            // drops.
            if (isHandleDragged && isDragStarted)
            {
                if (topSelectedIndex >= 0)
                {

                    int newCueRowIndex = 0;
                    bool isInFirstQuarter = false;
                    bool isMidOfRow = false;
                    bool isInLastPosition = false;
                    bool isInLastQuarter = false;
                    bool isupdated = false;
                    // Recomputes the target for the release point, as a move would.
                    UpdateDropCue(currentMousePosition, ref newCueRowIndex, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isupdated, ref isInLastPosition);
                    GetIsMousePositionInChildRows(newCueRowIndex - topSelectedIndex, currentMousePosition, isInFirstQuarter, isMidOfRow, isInLastQuarter, isInLastPosition, ref isInChildRows);
                    // The selected items are copied before the move, so PostDrag, OnDropped and
                    // ScrollIntoView get the items from before the change.
                    List<object> sel = new List<object>();
                    foreach (var item in source.SelectedItems)
                    {
                        sel.Add(item);
                    }
                    // Dropping past the end targets the last row. The bottom quarter of the last
                    // row becomes -1 for the OnDrop and CanDrop checks.
                    if (isInLastPosition)
                        newCueRowIndex = DataGridRowCount - 1;
                    if (isInLastPosition)
                    {
                        if (isInLastQuarter)
                            newCueRowIndex = -1;
                    }
                    bool sameParent = false;
                    if (isMidOfRow && source.EnableDropAsChild)
                    {

                        sameParent = CheckIsSameParent(newCueRowIndex);
                    }
                    // Dropping as a child onto its own parent, or onto the top dragged row itself,
                    // is not done.
                    if (isMidOfRow)
                    {
                        if (topSelectedIndex == newCueRowIndex)
                        {
                            if (source.EnableDropAsChild)
                                sameParent = true;
                        }

                    }
                    if (sameParent == false)
                    {
                        if (!isDropCancelled)
                        {
                            // The table can veto through OnDrop. Child mode is passed only when
                            // child drops are enabled and the pointer is in the middle of a row.
                            if (source.OnDrop(topSelectedIndex, source.SelectedItems.Count, newCueRowIndex,source.EnableDropAsChild == false ? false : isMidOfRow) && topSelectedIndex >= 0)
                            
                            {
                                if (!isInChildRows)
                                {
                                    // MoveRows gets the row before the cue. Example: a cue at 5
                                    // moves the block after row 4, and the last position with 10
                                    // rows gives 10 - 1 = 9.
                                    if (isInLastPosition)
                                        newCueRowIndex = DataGridRowCount ;
                                    if (!source.EnableDropAsChild || isMidOfRow == false)
                                        source.MoveRows(topSelectedIndex, source.SelectedItems.Count, newCueRowIndex - 1);
                                    else
                                        source.InsertRowsAsChild(topSelectedIndex, source.SelectedItems.Count, newCueRowIndex);
                                    source.PostDrag(sel);
                                    source.OnDropped(sel);
                                    // A drop at or after the last row scrolls to the bottom before
                                    // the first moved item is brought into view.
                                    if(newCueRowIndex>=DataGridRowCount - 1)
                                    source.ScrollToPercent(ScrollDirection.Down, 100);
                                    source.ScrollIntoView(sel[0], null);
                                }

                            }
                        }
                    }
                    // The popup follows the moved row after the next layout pass.
                    UpdatePopupPosition();

                }
            }

            if (isDragStarted)
                intialSelectedItem = null;
            // A no-op drop leaves the handle unhighlighted. Otherwise the highlight returns if the
            // pointer is over a row header.
            if (!isInChildRows)
            {
                UpdateHandleCue(currentMousePosition);
            }
            isHandleDragged = false;
            isDropCancelled = false;
            mouseDownPosition = new Point(0, 0);
            handleCanvas.ReleaseMouseCapture();
            isInDrop = false;
            isDragStarted = false;
        }

        /// <summary>
        /// Converts the point to host coordinates and highlights the handle only when a row header
        /// is under it.
        /// </summary>
        private void UpdateHandleCue(Point position)
        {
            position = new Point(position.X + DataGridRect.X, position.Y + DataGridRect.Y);
            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(position, source);
            DataGridRowHeader row = elements.OfType<DataGridRowHeader>().FirstOrDefault();

            if ((row != null))
            {
                handle.Stroke = new SolidColorBrush(Colors.Black);
            }
        }



        /// <summary>
        /// True when the destination row is the parent of the topmost dragged item. This assumes
        /// ItemsSource is an IHierarchicalList whose items implement IParentData.
        /// </summary>
        private bool CheckIsSameParent(int destIndex)
        {
            bool sameParent = false;
            IHierarchicalList list = source.ItemsSource as IHierarchicalList;
            var dest = list[destIndex];
            var src = list[topSelectedIndex];
            IParentData parentInfo = src as IParentData;
            object parent=null;
            if (parentInfo.HasParent)
            {
                parent = parentInfo.Parent;
            }
            if (parent != null)
            {
                if (dest == parent)
                {
                    sameParent = true;
                }
            }
            return sameParent;
        }
        /// <summary>
        /// Defers placement to source_Updated, because row positions are only final after layout.
        /// </summary>
        private void UpdatePopupPosition()
        {
            shouldListenToUpdatedEvent = true;
        }
        /// <summary>
        /// Finds the row for selectedItem and moves the popup to its top. With no such row, the
        /// handle is hidden until a later pass finds one. The flag clears only when selectedItem is
        /// set, so passes keep listening until then.
        /// </summary>
        private void source_Updated(object sender, EventArgs e)
        {
            if (!shouldListenToUpdatedEvent)
                return;
            if (selectedItem != null)
            {
                shouldListenToUpdatedEvent = false;
               var row = this.source.RowsPresenter.GetMatchingChildWithDataContext<DataGridRow>(selectedItem);
                if (row != null)
                {
                    isHandleAwayFromView = false;
                    Point point = row.TransformToVisual(Application.Current.RootVisual).Transform(new Point(0, 0));
                    avoidDropCue.Visibility = Visibility.Collapsed;
                    handleCanvas.Visibility = Visibility.Visible;
                    handle.Visibility = Visibility.Visible;
                    SetUpPopUpVerticalOffset(point.Y);
                    source.ScrollIntoView(row.DataContext, null);
                    if (shouldResetVerticalOffset)
                    {

                        shouldResetVerticalOffset = false;
                    }
                }
                else
                {
                    isHandleAwayFromView = true;
                    avoidDropCue.Visibility = Visibility.Collapsed;
                    handleCanvas.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Escape cancels on release. Shift+Up and plain Up or Down re-anchor the popup on the new
        /// top selected row. Shift+Down does not.
        /// </summary>
        void source_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CheckDrop();
                isEscKeyPressed = false;
            }
            else if (e.Key == Key.Up && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                object item = intialSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                topSelectedIndex = selectedIndex = source.IndexOf(item);
                if (item != null)
                {
                    UpdatePopup(item);
                }
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    object item = intialSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                    topSelectedIndex = selectedIndex = source.IndexOf(item);
                    if (item != null)
                    {
                        UpdatePopup(item);
                    }
                }
            }
        }

        /// <summary>
        /// Only arms the cancel. CheckDrop acts on it during mouse handling or on KeyUp.
        /// </summary>
        void source_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isEscKeyPressed = true;
            }
        }
        /// <summary>
        /// The timer is stopped on every move. Auto-scroll therefore runs only while the pointer
        /// rests in a scroll zone and is restarted by moves that stay there.
        /// </summary>
        void handleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }

           

            if (source.IsReadOnly)
                return;
            if (CheckDrop())
                return;

            if (isMouseDownUnderHandle)
            {
                if (!isDragStarted)
                {
                    isDragStarted = true;
                    source.OnBeforeDragStart(topSelectedIndex, source.SelectedItems.Count);
                }
                Point currentMousePosition = e.GetPosition(source);
                // Scrolling stops at the top, checked on the 0–100 scale that
                // GetVerticalScrollPosition is compared against here.
                if (IsMousePositionAboveFirstVisibleRowHalfHeight(currentMousePosition))
                {
                    double vertOffset = source.GetVerticalScrollPosition();
                    if (vertOffset > 0)
                    {
                        AutoScrollUp();
                        return;
                    }
                }
                // Below the penultimate row, the view scrolls down until the position reaches 100.
                // Example: with the 358 limit above, the pointer at 360 starts the timer.
                if (currentMousePosition.Y > PenultimateRowPositionExcludingScrollBar)
                {
                    double vertOffset = source.GetVerticalScrollPosition();
                    if (vertOffset < 100)
                    {
                        AutoScrollDown();
                        return;
                    }
                }

               

                dropCue.VerticalAlignment = VerticalAlignment.Top;
                int newCueRowIndex = 0;
                bool isInFirstQuarter = false;
                bool isMidOfRow = false;
                bool isInLastPosition = false;
                bool isInLastQuarter = false;
                bool isupdated = false;
                UpdateDropCue(currentMousePosition, ref newCueRowIndex, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isupdated, ref isInLastPosition);
                RaiseDropCheck(currentMousePosition, newCueRowIndex, isInFirstQuarter, isMidOfRow, isInLastQuarter, isupdated, isInLastPosition);

            }
        }

        /// <summary>
        /// Decides whether the current target is accepted, and shows the cue or the rejection
        /// glyph. isDropCancelled is left set for the button-up handler.
        /// </summary>
        void RaiseDropCheck(Point mousePosition, int destIndex, bool isInFirstQuarter, bool isMidOfRow, bool isInLastQuarter, bool isUpdated, bool isInLastRow)
        {
            if (source.IsReadOnly)
                return;
            if (CheckDrop())
                return;
            // The last row's bottom quarter maps to -1 for CanDrop, then back to the last index
            // for display.
            if (isInLastRow && destIndex == DataGridRowCount)
                destIndex = DataGridRowCount - 1;
            bool isDropInLastRow = false;
            if (isInLastRow)
            {
                if (isInLastQuarter)
                {
                    isDropInLastRow = true;
                    destIndex = -1;
                }
            }
            bool sameParent = false;
            if (isMidOfRow && source.EnableDropAsChild)
            {
                sameParent = CheckIsSameParent(destIndex);
            }
            if (isMidOfRow)
            {
                if (topSelectedIndex == destIndex)
                {
                    if(source.EnableDropAsChild)
                    sameParent = true;
                }
            }
            // A target counts only when UpdateDropCue found a row, it is not the parent case, and
            // CanDrop agrees.
            if (sameParent == false && isUpdated && RaiseCanDrop(destIndex, source.EnableDropAsChild == false ? false : isMidOfRow))
            {
                if (isDropInLastRow)
                    destIndex = DataGridRowCount - 1;
                isDropCancelled = false;
                dropCue.Visibility = Visibility.Visible;
                avoidDropCue.Visibility = Visibility.Collapsed;
                bool isInChildRows = false;
                // An accepted target that is still a no-op, from GetIsMousePositionInChildRows,
                // shows the rejection glyph without cancelling.
                int rowsDragged = destIndex - topSelectedIndex;
                GetIsMousePositionInChildRows(rowsDragged, mousePosition, isInFirstQuarter, isMidOfRow, isInLastQuarter, isInLastRow, ref isInChildRows);
                if (isInChildRows)
                {
                    dropCue.Visibility = Visibility.Collapsed;
                    avoidDropCue.Visibility = Visibility.Visible;
                }
            }
            else
            {
                isDropCancelled = true;
                dropCue.Visibility = Visibility.Collapsed;
                avoidDropCue.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Returns true and resets all drag state when Escape is held. Every mouse path returns at
        /// once on true.
        /// </summary>
        private bool CheckDrop()
        {
            if (isEscKeyPressed && grid != null)
            {
                if (timer.IsEnabled)
                {
                    timer.Stop();
                    timer.Tick -= new EventHandler(ScrollDown);
                    timer.Tick -= new EventHandler(ScrollUp);
                }
                isDropCancelled = true;
                isInDrop = true;
                grid.ColumnDefinitions[1].Width = new GridLength(0);
                dropCue.Visibility = Visibility.Collapsed;
                isMouseDownUnderHandle = false;
                avoidDropCue.Visibility = Visibility.Collapsed;
                // The handle stays hidden until the layout pass triggered by UpdatePopupPosition
                // finds the row again.
                handleCanvas.Visibility = Visibility.Collapsed;
                UpdatePopupPosition();
                intialSelectedItem = null;
                isHandleDragged = false;
                isDropCancelled = false;
                mouseDownPosition = new Point(0, 0);
                handleCanvas.ReleaseMouseCapture();
                isInDrop = false;
                isDragStarted = false;
                shouldResetVerticalOffset = true;
                return true;

            }
            return false;
        }

        /// <summary>
        /// Infinite or NaN offsets are ignored. The handle shows only inside the band of visible
        /// rows. Example: top 100, header 30, bottom 500, row 24 give 130 to 458.
        /// </summary>
        private void SetUpPopUpVerticalOffset(double value)
        {
            if(!double.IsInfinity(value) && !double.IsNaN(value))
            popup.VerticalOffset = value;
            if (value >= source.ColumnHeaderHeight + DataGridRect.Top && value <= DataGridRect.Bottom - horizontalScrollBarHeight - source.RowHeight)
            {
                popup.IsOpen = true;
                handle.Visibility = Visibility.Visible;

            }
            else
            {
                dropCue.Visibility = Visibility.Collapsed;
                handle.Visibility = Visibility.Collapsed;
            }
        }
        private void SetupPopupHorizontalOffset(double value)
        {

            if (!double.IsInfinity(value) && !double.IsNaN(value) && popup!=null)
                popup.HorizontalOffset = value;
            
        }
        
        
        

        /// <summary>
        /// Hit-tests the rows at the pointer and moves the popup to the target row. It reports the
        /// target index, which quarter of the row the pointer is in, and whether the last possible
        /// position was reached. isUpdated is true only when a row was found.
        /// </summary>
        private void UpdateDropCue(Point position, ref int destIndex, ref  bool isInFirstQuarter, ref bool isMidOfRow, ref bool isInLastQuarter, ref bool isUpdated, ref bool isInLastPossiblePosition)
        {
          
            if (source.IsReadOnly)
                return;
            if (CheckDrop())
                return;
            Rect rect = DataGridRect;
            // Pointer positions are relative to source, so the grid origin is added for
            // host-coordinate hit testing.
            Point position1 = new Point(position.X + rect.X, position.Y + rect.Y);
            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(position1, source.RowsPresenter);
            bool isColumnHeaderUpdated = false;
             bool isInLastRow = false;
            // Within the header and the first row, the hit test uses a point 2 pixels below the
            // header. Near the bottom, it uses a point 2 pixels above the last usable row.
            if (position.Y <= source.ColumnHeaderHeight + source.RowHeight)
            {
                isColumnHeaderUpdated = true;
                Point newPosition = new Point(rowHeaderWidth + rect.Left, source.ColumnHeaderHeight + 2 + rect.Top);
                elements = VisualTreeHelper.FindElementsInHostCoordinates(newPosition, source.RowsPresenter);
            }
            else if (position.Y >= UltimateRowPositionExcludingScrollBar)
            {
                isInLastRow = true;
                Point newPosition = new Point(rowHeaderWidth + rect.Left, UltimateRowPositionExcludingScrollBar - 2 + rect.Top);
                elements = VisualTreeHelper.FindElementsInHostCoordinates(newPosition, source.RowsPresenter);
            }

            DataGridRow row = elements.OfType<DataGridRow>().FirstOrDefault();
             
            if (row != null)
            {
                // Top of the target row in root coordinates, the same space as the popup offset.
                Point point = row.TransformToVisual(Application.Current.RootVisual).Transform(new Point(0, 0));

                dropCue.Height = 2;
                double test = point.Y;
                // A partly hidden first row pins the cue under the header. A row at the bottom
                // edge moves it up one row.
                if (isColumnHeaderUpdated && test <= source.ColumnHeaderHeight + rect.Top)
                {
                    test = source.ColumnHeaderHeight + DataGridRect.Top;
                }
                else if (isInLastRow && (test >= UltimateRowPositionExcludingScrollBar + rect.Top))
                {
                    test -= source.RowHeight;
                }

                SetUpPopUpVerticalOffset(test);

                    destIndex = source.IndexOf(row.DataContext);

                // Pointer offset inside the row.
                double relPosY = position.Y + rect.Top - point.Y;

                // The value is a quarter row. Example: row height 24 gives 6, so 0 to 6 is the
                // first quarter, above 6 and below 18 is the middle, and 18 or more is the last
                // quarter.
                double midpoint = source.RowHeight / 4;
                isInFirstQuarter = relPosY <= midpoint  ? true : false;
                isInLastQuarter = false;
                isInLastQuarter = relPosY >= midpoint * 3 ? true : false;
                isMidOfRow = relPosY >midpoint && relPosY < midpoint * 3 ? true : false;
                // Only child mode uses the quarters for display. The middle highlights the whole
                // row as the parent. The last quarter targets the next row and puts the cue on
                // this row's bottom edge.
                if (source.EnableDropAsChild)
                {
                    if (isMidOfRow)
                    {
                        dropCue.Height = source.RowHeight;
                    }
                    if (isInLastQuarter)
                    {
                        destIndex += 1;
                        dropCue.Height = 2;
                        if (!isInLastRow)
                        {
                            SetUpPopUpVerticalOffset(point.Y + source.RowHeight);
                        }
                    }
                }


                // The end of the list differs by mode: the count after the last-quarter increment
                // in child mode, or the last index otherwise. The lower half of that row sets
                // isInLastPossiblePosition and may pin the cue to the bottom.
                if ((destIndex == DataGridRowCount && source.EnableDropAsChild) || (destIndex == DataGridRowCount - 1 && !source.EnableDropAsChild))
                {
                    if (position.Y + rect.Top > point.Y + source.RowHeight / 2)
                    {
                        isInLastPossiblePosition= true;
                        if (test != UltimateRowPositionExcludingScrollBar)
                        {
                            if (point.Y + source.RowHeight - rect.Top >= UltimateRowPositionExcludingScrollBar)
                            {
                                SetUpPopUpVerticalOffset(DataGridRect.Top + UltimateRowPositionExcludingScrollBar);
                            }

                        }
                        else if (point.Y + source.RowHeight < UltimateRowPositionExcludingScrollBar + rect.Top)
                        {
                            if (destIndex == DataGridRowCount - 1 && !source.EnableDropAsChild)
                            {
                                SetUpPopUpVerticalOffset(point.Y + source.RowHeight);
                            }
                        }

                    }
                }
                isUpdated = true;
            }
            

               

        }
        /// <summary>
        /// Re-anchors the popup on the topmost selected row. It is skipped when reordering is off,
        /// the table is read-only or has no size, or a handle drag is in progress.
        /// </summary>
        private void source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;
            if (source.IsReadOnly)
                return;
            if (source.ActualWidth == 0 || source.ActualHeight == 0)
                return;
            if (isMouseDownUnderHandle)
                return;
            // A local that shadows the field. Both are assigned in each branch, and the local is
            // what UpdatePopup receives.
            object selectedItem = null;
            if (e.AddedItems.Count > 0 && e.AddedItems != null)
            {
                // When the anchor is among the added items, or one added item joins a selection
                // that holds the anchor, the popup stays put. Only a Ctrl-add to a multi-selection
                // recomputes the top row.
                if ((e.AddedItems.Count > 1 && e.AddedItems.Contains(intialSelectedItem)) || (e.AddedItems.Count == 1 && source.SelectedItems.Contains(intialSelectedItem)))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.AddedItems.Count == 1 && source.SelectedItems.Count > 1)
                        {
                            // Starting above any valid index makes the first item the minimum.
                            int min = DataGridRowCount + 1;
                            int index;
                            foreach (var item in source.SelectedItems)
                            {
                                index = source.IndexOf(item);
                                if (min > index)
                                {
                                    min = index;
                                    selectedItem = intialSelectedItem = this.selectedItem = item;
                                    topSelectedIndex = this.selectedIndex = index;
                                }
                            }
                        }
                        else
                            return;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Any other added selection takes the topmost selected item as the new anchor.
                    selectedItem = intialSelectedItem = this.selectedItem = GetTopSelectedItem(source.SelectedItems);
                    topSelectedIndex = this.selectedIndex = source.IndexOf(selectedItem);
                }


            }
            else if (e.AddedItems.Count == 0 && e.AddedItems != null && source.SelectedItems!=null && source.SelectedItems.Count == 1 && intialSelectedItem == null)
            {
                // A removal that leaves a single selected row with no anchor re-anchors on that
                // row.
                selectedItem = intialSelectedItem = this.selectedItem = source.SelectedItem;
                topSelectedIndex =this.selectedIndex= source.SelectedIndex;
            }
            else
                return;
            UpdatePopup(selectedItem);
        }

        /// <summary>
        /// Gets the row header rectangle through automation peers. It creates the popup on the
        /// first usable rectangle, then places it over that header.
        /// </summary>
        private void UpdatePopup(Object item)
        {
            Rect rect = Rect.Empty;
            if (item != null)
            {
                DataGridItemAutomationPeer peer = new DataGridItemAutomationPeer(item, source);
                var rowheader = ((AutomationPeer)peer).GetChildren().OfType<DataGridRowHeaderAutomationPeer>().FirstOrDefault();
                if (rowheader != null && !isInDrop)
                    rect = rowheader.GetBoundingRectangle();
            }
            // Rect.Empty has infinite coordinates, so this skips items without a realized header,
            // and the whole call during a drop.
            if (!firstSelectionChanged && !double.IsInfinity(rect.Y) && !double.IsInfinity(rect.X))
            {
                rowHeaderWidth = rect.Width;
                firstSelectionChanged = true;
                popup = CreatePopup(rect);
                // Removing before adding keeps exactly one subscription across repeated calls.
                source.VerticalScrollBar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
                source.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);

            }
            if (!isInDrop && firstSelectionChanged && !double.IsInfinity(rect.Y) && !double.IsInfinity(rect.X))
            {
                SetupPopupHorizontalOffset(rect.X);
                SetUpPopUpVerticalOffset(rect.Y);
                UpdatePopupPosition();
            }
        }

        /// <summary>
        /// Shifts the popup by the scroll delta so it tracks its row. Example: offset 200 with the
        /// value going from 10 to 30 gives 180. After a cancel, it waits for layout instead.
        /// </summary>
        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (handle == null)
                return;
            handle.Visibility = Visibility.Visible;
            if (shouldResetVerticalOffset)
            {
                UpdatePopupPosition();
                return;
            }
            SetUpPopUpVerticalOffset(popup.VerticalOffset - (e.NewValue - e.OldValue));
        }

        /// <summary>
        /// Returns the selected item with the lowest index, or null for an empty list. On ties, the
        /// first one wins.
        /// </summary>
        private object GetTopSelectedItem(System.Collections.IList items)
        {
            int min = int.MaxValue;
            object item = null;
            int index;
            foreach (var val in items)
            {
                index = source.IndexOf(val);
                if (index < min)
                {
                    min = index;
                    item = val;
                }
            }
            return item;


        }

        /// <summary>
        /// Each tick treats the pointer as if at the grid's bottom edge, so the cue follows the
        /// last visible row, then scrolls one step or pins at 100.
        /// </summary>
        private void ScrollDown(object sender, EventArgs e)
        {
            // Ensures only one direction runs on this timer.
            timer.Tick -= new EventHandler(ScrollUp);
           
                int newCueRowIndex = 0;
                bool isInFirstQuarter = false;
                bool isMidOfRow = false;
                bool isInLastPosition = false;
                bool isInLastQuarter = false;
                bool isUpdated = false;
                Rect rect = DataGridRect;
                Point position = new Point(0, rect.Height);
                UpdateDropCue(position, ref  newCueRowIndex, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);
                RaiseDropCheck(position, newCueRowIndex, isInFirstQuarter, isMidOfRow, isInLastQuarter, isUpdated, isInLastPosition);
                var verticalOffsetPercent = source.GetVerticalScrollPosition();
                if (verticalOffsetPercent < 100)
                {
                    source.ScrollDown();
                }
                else
                {
                    source.ScrollToPercent(ScrollDirection.Down, 100);
                }
           
        }

        /// <summary>
        /// Each tick treats the pointer as if at the top, which UpdateDropCue maps to the first
        /// row, then scrolls up until the position is 0.
        /// </summary>
        private void ScrollUp(object sender, EventArgs e)
        {
            timer.Tick -= new EventHandler(ScrollDown);
            
                int newCueRowIndex = 0;
                bool isInFirstQuarter = false;
                bool isMidOfRow = false;
                Rect rect = DataGridRect;
                bool isInLastPosition = false;
                Point position = new Point(0, 0);
                bool isInLastQuarter = false;
                bool isUpdated = false;
                UpdateDropCue(position, ref  newCueRowIndex, ref  isInFirstQuarter, ref  isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);
                RaiseDropCheck(position, newCueRowIndex, isInFirstQuarter, isMidOfRow, isInLastQuarter, isUpdated, isInLastPosition);


                var verticalOffsetPercent = source.GetVerticalScrollPosition();
                if (verticalOffsetPercent > 0)
                {
                    source.ScrollUp();
                }
            
        }

       
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches all handlers and drops references. source and timer are null afterwards, so the
        /// tracker cannot be used again.
        /// </summary>
        public void Dispose()
        {
            this.UnhookEvents();
            this.source.Loaded -= new RoutedEventHandler(source_Loaded);
            this.source.Unloaded -= new RoutedEventHandler(source_Unloaded);
            this.timer = null;
            this.handleCanvas = null;
            this.dropCue = null;
            this.source = null;
            this.intialSelectedItem = null;
            this.avoidDropCue = null;
            this.isHandleDragged = false;
            this.mouseDownPosition = new Point(0, 0);
        }

        #endregion
    }
}
