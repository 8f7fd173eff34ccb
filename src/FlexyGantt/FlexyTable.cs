/*
 * The grid half of the flexible Gantt view: a DataGrid, via GanttTableBase, that shows the
 * flattened tree rows. Its items, row height, header height and read-only state are bound to the
 * DataContext. As each row loads, its font weight is bound to the node's parent flag. Optionally,
 * the uniform row height is replaced with a per-row copy of the owning FlexyGantt's
 * RowHeightBinding. When background syncing is on, the node's tree item takes its background and
 * selection fill from the row. Unloading a row removes those bindings again. Template application
 * and loading are both reported to the nearest FlexyGantt ancestor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTable : GanttTableBase
    {
        public FlexyTable()
        {
            // Column sorting is turned off so rows keep the order of FlatTreeItemsSource, which
            // mirrors the tree.
            this.CanUserSortColumns = false;


            Binding b = new Binding("FlatTreeItemsSource");
            SetBinding(DataGrid.ItemsSourceProperty, b);
            b = new Binding("CanUserReorderRows");
            SetBinding(CanUserReorderRowsProperty, b);
            b = new Binding("IsReadOnly");
            SetBinding(DataGrid.IsReadOnlyProperty, b);
            b = new Binding("ComputedGridHeaderHeight");
            SetBinding(DataGrid.ColumnHeaderHeightProperty, b);
            b = new Binding("RowHeight");
            SetBinding(DataGrid.RowHeightProperty, b);
            Style = new Style(typeof(DataGrid));
            // Default partly transparent row background, applied through a newly created DataGrid
            // style.
            Style.Setters.Add(new Setter() { Property = RowBackgroundProperty, Value = new SolidColorBrush(Color.FromArgb(102, 234, 239, 244)) });

        }

        public static readonly DependencyProperty RowHeightInternalProperty =
            DependencyProperty.Register("RowHeightInternal", typeof(double), typeof(FlexyTable),
            new PropertyMetadata(0.0));

        private double RowHeightInternal
        {
            get { return (double)GetValue(RowHeightInternalProperty); }
            set { SetValue(RowHeightInternalProperty, value); }
        }


        protected internal FlexyGantt FlexyGantt
        {
            get
            {
                // Null when the inherited GanttBase is not a FlexyGantt.
                return GanttBase as FlexyGantt;
            }
        }
 

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Finds the owner by ancestor search rather than through GanttBase. If no FlexyGantt
            // encloses the table, nobody is notified.
            FlexyGantt f = this.FindAncestor<FlexyGantt>();
            if (f != null)
            {
                f.NotifyFlexyTableTemplateApplied(this);
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            FlexyGantt f = this.FindAncestor<FlexyGantt>();
            if (f != null)
            {
                f.NotifyFlexyTableLoad(this);
            }
        }

        /// <summary>
        /// Copies only Path, Converter, ConverterParameter and FallbackValue into a fresh Binding.
        /// Settings such as Source and Mode are dropped, so each row resolves the copy against its
        /// own DataContext.
        /// </summary>
        internal static Binding CreateRowHeightBindingCopy(Binding source)
        {
            Binding b = new Binding();
            b.Path = source.Path;
            b.Converter = source.Converter;
            b.ConverterParameter = source.ConverterParameter;
            b.FallbackValue = source.FallbackValue;
            return b;
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            Binding b = new Binding("IsParentType");
            b.Converter = new BoolToBoldConverter();
            row.SetBinding(Control.FontWeightProperty, b);
            // With a RowHeightBinding present, the grid-wide RowHeight and its constructor binding
            // are cleared. Each row's Height then comes from a copy of that binding, evaluated
            // against the row's node data.
            if (this.FlexyGantt.RowHeightBinding != null)
            {
                this.ClearValue(DataGrid.RowHeightProperty);
                Binding d = CreateRowHeightBindingCopy(this.FlexyGantt.RowHeightBinding);
                row.SetBinding(FrameworkElement.HeightProperty, d);
            }
            if (GanttBase.SyncRowBackgrounds)
            {
                // If the row's visual tree has no DataGridFrozenGrid yet, binding is deferred to
                // the row's Loaded event. Otherwise it is done immediately.
                if (row.GetChild<DataGridFrozenGrid>() == null)
                {
                    row.Loaded += row_Loaded;
                }
                else
                {
                    SetupBackgroundBindings(row);
                }
            }
            base.OnLoadingRow(e);
        }

        /// <summary>
        /// Reverses OnLoadingRow. It clears the tree item's background and selection bindings and
        /// the row's Height and FontWeight. It also detaches the Loaded handler so handlers do not
        /// pile up when the row is loaded again for another item.
        /// </summary>
        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            FlexyNodeData d = row.DataContext as FlexyNodeData;
            d.TreeViewItem.ClearValue(FlexyTreeViewItem.BackgroundProperty);
            d.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillProperty);
            d.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillOpacityProperty);
            row.ClearValue(FrameworkElement.HeightProperty);
            row.ClearValue(Control.FontWeightProperty);
            row.Loaded -= row_Loaded;
            base.OnUnloadingRow(e);
        }

        /// <summary>
        /// Deferred path from OnLoadingRow, run once the row's frozen grid can be found.
        /// </summary>
        void row_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            SetupBackgroundBindings(row);
        }

        /// <summary>
        /// Collapsed rows are skipped. The tree item takes its Background from the frozen grid, and
        /// its SelectionFill and opacity from the first Rectangle inside that grid. This way the
        /// tree side mirrors the grid row's look, including selection.
        /// </summary>
        private void SetupBackgroundBindings(DataGridRow row)
        {
            if (row.Visibility == Visibility.Collapsed)
            {
                return;
            }
            FlexyNodeData d = row.DataContext as FlexyNodeData;
            DataGridFrozenGrid f = row.GetChild<DataGridFrozenGrid>();
            Rectangle r = f.GetChild<Rectangle>();
            Binding b = new Binding("Background");
            b.Source = f;
            d.TreeViewItem.SetBinding(FlexyTreeViewItem.BackgroundProperty, b);
            b = new Binding("Fill");
            b.Source = r;
            d.TreeViewItem.SetBinding(FlexyTreeViewItem.SelectionFillProperty, b);
            b = new Binding("Opacity");
            b.Source = r;
            d.TreeViewItem.SetBinding(FlexyTreeViewItem.SelectionFillOpacityProperty, b);
        }

        public override void OnBeforeDragStart(int start, int count)
        {
           
        }

        public override void MoveRows(int start, int count, int insertBelowIndex)
        {

        }

        public override void InsertRowsAsChild(int start, int count, int dest)
        {

        }



    }
}
