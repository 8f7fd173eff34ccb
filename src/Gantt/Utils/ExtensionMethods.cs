using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Helpers for context menus and for searching the visual tree.
    /// </summary>
    public static class Extensions
    {

        /// <summary>
        /// Only enabled, visible MenuItems count. Separators and other items are ignored, so an
        /// empty menu is not openable.
        /// </summary>
        public static bool IsOpenable( this ContextMenu cm )
        {
            foreach ( var mi in cm.Items )
            {
                if ( mi is MenuItem && ( ( MenuItem )mi ).IsEnabled && ( (MenuItem)mi).Visibility == Visibility.Visible )
                {
                    return true;
                }
            }
            return false;
        }

        internal static void RefreshContextMenuOffsets( this ContextMenu cm, UIElement container, MouseButtonEventArgs e )
        {
            // Offsets are set only when the container is inside a ChildWindow. They use the
            // position relative to the application root.
            ChildWindow parent = container.FindAncestor<ChildWindow>();
            if ( parent != null )
            {
                cm.HorizontalOffset = e.GetPosition( null ).X;
                cm.VerticalOffset = e.GetPosition( null ).Y;
            }
        }

        /// <summary>
        /// A separator is collapsed when no visible MenuItem appears since the start of the menu or
        /// since the previous separator. The last one is also collapsed when nothing visible
        /// follows it, so leading, doubled and trailing separators are hidden.
        /// </summary>
        public static void RefreshSeparatorVisibility( this ContextMenu cm )
        {
            //refresh visibility of all separators first
            foreach ( var mi in cm.Items )
            {
                if ( mi is Separator )
                {
                    ( ( Separator )mi ).Visibility = Visibility.Visible;
                }
            }
            
            Separator currentSep = null;
            Separator lastSep = null;
            // flag is true while no visible MenuItem has been seen since the last separator or the
            // start.
            bool flag = true;

            foreach ( var mi in cm.Items )
            {
                if ( mi is MenuItem )
                {
                    MenuItem m = ( MenuItem )mi;
                    if ( m.Visibility == Visibility.Visible )
                    {
                        flag = false;
                    }
                }
                else if ( mi is Separator )
                {
                    currentSep = ( ( Separator )mi );
                    if ( flag )
                    {
                        currentSep.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        flag = true;
                    }
                    lastSep = currentSep;
                }
            }

            // if there are no items after the last Separator  collapse Separator visibility
            if ( flag == true && lastSep != null )
                lastSep.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Determine the DataGridRow that is foremost visible.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataGridRow GetFirstVisibleDataGridRow( DataGrid grid )
        {
            // within the visual tree of a DataGrid, one can find a Disabled DataGridRowsPresenter
            //  this is very irritating to find the correct DataGridRow that is actually 
            //  in view.  To find the correct one, we need to examine the order of the items
            //  so we can tell which one is the frontmost in view
            DataGridRowsPresenter rp = GetChild<DataGridRowsPresenter>( grid, true );

            // The earliest row is decided by its data item's position in ItemsSource, compared by
            // reference. This scans the whole source once per realized row.
            if ( grid.ItemsSource != null )
            {
                var xx = grid.ItemsSource;

                // rp has children, but there can be several, in my experience, 
                // since one is always disabled
                DataGridRow frontmost = null;

                // track the index of the foremost DataGridRow so we can
                // ignore the rest
                int lastIndex = int.MaxValue;

                // enumerate the children
                foreach ( DataGridRow row in rp.Children )
                {
                    // get the underlying data of the row element
                    var tm = row.DataContext;

                    // find where this bound value is in the order of the bound collection (items source)
                    int index = 0;
                    foreach ( var yy in xx )
                    {
                        // if the bound value can be found in the order of the bound collection
                        if ( ( yy == tm ) && row.Visibility == Visibility.Visible )
                        {
                            // we ignore if the index is further back in the order of the bound collection
                            //  than our last recorded index value
                            if ( index >= lastIndex )
                            {
                                break;
                            }
                            // record the last recorded index
                            lastIndex = index;

                            // record this one
                            frontmost = row;
                            break;
                        }
                        index++;
                    }
                }
                return frontmost;
            }

            return null;
        }

        /// <summary>
        /// Looks up the visual tree to find an ancestor of the 
        /// requested type. 
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="obj"></param>
        /// <returns>
        /// Instance of the requested ancestor or null.
        /// </returns>
        public static T FindAncestor<T>( this DependencyObject obj )
                                      where T : DependencyObject
        {
            // obj itself is tested first, so an element of type T returns itself.
            while ( obj != null )
            {
                T o = obj as T;
                if ( o != null )
                {
                    return o;
                }
                obj = VisualTreeHelper.GetParent( obj );
            }
            return default( T );
        }

        /// <summary>
        /// Looks up the visual tree to find an ancestor of the 
        /// requested type. 
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="obj"></param>
        /// <returns>
        /// Instance of the requested ancestor or null.
        /// </returns>
        public static T FindAncestor<T>( this UIElement obj )
                                      where T : UIElement
        {
            // The cast selects the DependencyObject overload instead of recursing into this one.
            return Extensions.FindAncestor<T>( ( DependencyObject )obj );
        }

        /// <summary>
        /// Locate the child in the visual tree that matches the requested type.  In cases
        /// where the onlyVisible parameter is true, only return it if it is visible.
        /// </summary>
        /// <param name="parent">Where to start looking</param>
        /// <param name="onlyVisible">Setting to true enforces looking for items that are visible.</param>
        /// <returns>First matching child in the visual tree or null if nothing matches.</returns>
        public static T GetChild<T>( this DependencyObject parent, bool onlyVisible = false ) where T : UIElement
        {
            // Returns the first match in depth-first order. Subtrees under matches are skipped, so
            // nested matches are not collected.
            List<T> list = new List<T>();
            GetChildren<T>( parent, ref list, false, onlyVisible );
            return ( list.Count > 0 ) ? list [ 0 ] : default( T );
        }



        /// <summary>
        /// Locate all children in the visual tree beginning at the specified
        /// parent.
        /// </summary>
        /// <typeparam name="T">Type of the child to look for.</typeparam>
        /// <param name="parent">Where to start looking.</param>
        /// <param name="children">Instance of a list to add results to.</param>
        /// <param name="recurseThroughMatches">Continue recursing when we've found a match</param>
        /// <param name="onlyVisible">True means to return only visible children.</param>
        public static void GetChildren<T>( this DependencyObject parent, ref List<T> children, bool recurseThroughMatches, bool onlyVisible )
            where T : UIElement
        {
            // guard against null or non-UI elements
            if ( parent == null || !( parent is UIElement ) )
            {
                return;
            }

            // get the number of children in the visual tree
            int numChildren = VisualTreeHelper.GetChildrenCount( parent );
            if ( numChildren > 0 )
            {
                for ( int i = 0; i < numChildren; i++ )
                {
                    DependencyObject child = VisualTreeHelper.GetChild( parent, i );
                    UIElement childUIE = child as UIElement;

                    // check for null, the UIElement has the correct type, and
                    // it is conditionally visible
                    if ( childUIE != null && ( !onlyVisible || childUIE.Visibility == Visibility.Visible ) )
                    {
                        // if this child matches the requested type
                        if ( child is T )
                        {
                            // add it to the bucket
                            children.Add( child as T );
                            // if we want to keep looking through successful matches        
                            if ( !recurseThroughMatches )
                            {
                                // Skips recursion into a matched element's subtree when
                                // recurseThroughMatches is false.
                                continue;
                            }
                        }
                        // keep on searching for other matches
                        GetChildren<T>( child, ref children, recurseThroughMatches, onlyVisible );
                    }
                }
            }
        }


        /// <summary>
        /// Find a child in the visual that tree that matches the specified type T and whose DataContext 
        /// matches the requested object.
        /// </summary>
        /// <typeparam name="T">Type to look for in the visual tree</typeparam>
        /// <param name="parent">Where to start looking</param>
        /// <param name="dataContextOfChild">The DataContext that the UIElement in question must have to be a match.</param>
        /// <returns>The first match or null.</returns>
        internal static T GetMatchingChildWithDataContext<T>( this DependencyObject parent, object dataContextOfChild )
            where T : FrameworkElement
        {
            // Depth-first search. The first element of type T whose DataContext is the same
            // reference wins; parent itself is not tested.
            int numChildren = VisualTreeHelper.GetChildrenCount( parent );
            if ( numChildren > 0 )
            {
                for ( int i = 0; i < numChildren; ++i )
                {
                    DependencyObject child = VisualTreeHelper.GetChild( parent, i );

                    if ( child is T )
                    {
                        T childT = child as T;
                        // if the object bound to the element is passed in, we want that
                        if ( childT.DataContext == dataContextOfChild )
                        {
                            return childT;
                        }
                    }

                    // recurse
                    T findT = GetMatchingChildWithDataContext<T>( child, dataContextOfChild );
                    if ( findT != null )
                    {
                        return findT;
                    }
                }
            }
            return default( T );
        }
    }

    /// <summary>
    /// Presents chart print pages as UIElements. Every GetEnumerator call returns the same
    /// enumerator instance, so the list can be walked only once.
    /// </summary>
    public class GanttVisualsList : IEnumerable<UIElement>
    {
        VisualsEnumerator enumerator;

        public GanttVisualsList(
            GanttPrintVisuals visuals,
            double printableWidth,
            double printableHeight )
        {
            enumerator = new VisualsEnumerator( visuals, printableWidth, printableHeight );
        }

        #region IEnumerable<UIElement> Members

        public IEnumerator<UIElement> GetEnumerator()
        {
            return enumerator;
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return enumerator;
        }

        #endregion

        public class VisualsEnumerator : IEnumerator<UIElement>
        {
            GanttPrintVisuals _visuals;
            int curIndex = -1;
            double _printableWidth;
            double _printableHeight;

            public VisualsEnumerator( GanttPrintVisuals visuals, double printableWidth, double printableHeight )
            {
                _visuals = visuals;
                _printableHeight = printableHeight;
                _printableWidth = printableWidth;
            }

            #region IEnumerator<UIElement> Members

            public UIElement Current
            {
                get
                {
                    // Before the first MoveNext there is no page, so Current is null.
                    if ( curIndex == -1 )
                    {
                        return null;
                    }

                    // Each read of Current renders a new visual and a new bitmap; nothing is
                    // cached, so callers should read it once per page.
                    double w = _visuals.PageSize.Width;
                    double h = _visuals.PageSize.Height;
                    UIElement te = _visuals.GetVisual( curIndex, _printableWidth, _printableHeight );
                    te.Measure( new Size( w, h ) );
                    // The visual is snapshotted into a bitmap, so the returned page does not
                    // depend on the live element afterwards.
                    WriteableBitmap wb = new WriteableBitmap( te, new TranslateTransform() );
                    Canvas container = new Canvas();
                    container.Children.Add( new Image() { Source = wb, MaxWidth = w, MaxHeight = h, Stretch = Stretch.None } );
                    container.Measure( new Size( w, h ) );
                    container.Width = w;
                    container.Height = h;
                    return container;
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                _visuals = null;
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                // curIndex is not bounded here. Enumeration ends only when the visuals report that
                // the last page has been printed.
                if ( !_visuals.IsLastPagePrinted )
                {
                    curIndex++;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                // Reset is allowed only before enumeration starts; otherwise it throws.
                if ( curIndex != -1 )
                {
                    throw new Exception( "Cannot Reset the VisualsEnumerator after enumeration has begun." );
                }
            }

            #endregion
        }
    }

    public static class BitmapExtensions
    {
        public static void Blit( this WriteableBitmap bm, WriteableBitmap source, 
            int xSourcePos, int ySourcePos, int xWidth, 
            int yHeight, int xDestPos, int yDestPos )
        {
            // Copies a xWidth by yHeight block from source, starting at the source position, to
            // the destination position. Pixels are stored row by row, with index y * PixelWidth +
            // x. Pixels outside either bitmap are skipped.
            for (int y = ySourcePos; y < ySourcePos + yHeight; y++)
                for (int x = xSourcePos; x < xSourcePos + xWidth; x++)
                {
                    int spos = y * source.PixelWidth + x;
                    int dpos = (yDestPos + y - ySourcePos) * bm.PixelWidth + (xDestPos + x - xSourcePos);
                    if (x < source.PixelWidth && y < source.PixelHeight && (xDestPos + x - xSourcePos) < bm.PixelWidth && (yDestPos + y - ySourcePos) < bm.PixelHeight && (xDestPos + x - xSourcePos) >= 0 && (yDestPos + y - ySourcePos) >= 0)
                        bm.Pixels[dpos] = source.Pixels[spos];
                }
        }

        public static void SetPixel( this WriteableBitmap bm, int x, int y,
            byte alpha, byte r, byte g, byte b )
        {
            int pos = y * bm.PixelWidth + x;
            // Packs the pixel as ARGB with alpha in the top byte. Silverlight WriteableBitmap
            // pixels are premultiplied, so r, g and b are stored exactly as given.
            int v = (alpha << 24) + (r << 16) + (g<<8) + (b);
            bm.Pixels[pos] = v;
        }

    }
}
