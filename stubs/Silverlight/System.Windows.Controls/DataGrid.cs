// Stand-in for the Silverlight SDK's DataGrid, written from this project's callers: columns, items,
// selection, rows realized into the template's rows presenter (all of them: no virtualization, no
// layout), the cell editing cycle with its events, and the scroll bars as template parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum DataGridSelectionMode
    {
        Extended = 0,
        Single = 1
    }

    public enum DataGridHeadersVisibility
    {
        None = 0,
        Column = 1,
        Row = 2,
        All = 3
    }

    public enum DataGridEditAction
    {
        Cancel = 0,
        Commit = 1
    }

    public enum DataGridLengthUnitType
    {
        Auto = 0,
        Pixel = 1,
        SizeToCells = 2,
        SizeToHeader = 3,
        Star = 4
    }

    public struct DataGridLength
    {
        public DataGridLength(double value) : this(value, DataGridLengthUnitType.Pixel)
        {
        }

        public DataGridLength(double value, DataGridLengthUnitType type) : this()
        {
            this.Value = value;
            this.UnitType = type;
        }

        public static DataGridLength Auto
        {
            get { return new DataGridLength(1, DataGridLengthUnitType.Auto); }
        }

        public double Value { get; private set; }

        public DataGridLengthUnitType UnitType { get; private set; }

        public bool IsAbsolute
        {
            get { return this.UnitType == DataGridLengthUnitType.Pixel; }
        }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow dataGridRow)
        {
            this.Row = dataGridRow;
        }

        public DataGridRow Row { get; private set; }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs
    {
        public DataGridCellEditEndingEventArgs(DataGridColumn column, DataGridRow row, FrameworkElement editingElement, DataGridEditAction editAction)
        {
            this.Column = column;
            this.Row = row;
            this.EditingElement = editingElement;
            this.EditAction = editAction;
        }

        public DataGridColumn Column { get; private set; }

        public DataGridRow Row { get; private set; }

        public FrameworkElement EditingElement { get; private set; }

        public DataGridEditAction EditAction { get; private set; }

        public bool Cancel { get; set; }
    }

    public class DataGridCellEditEndedEventArgs : EventArgs
    {
        public DataGridCellEditEndedEventArgs(DataGridColumn column, DataGridRow row, DataGridEditAction editAction)
        {
            this.Column = column;
            this.Row = row;
            this.EditAction = editAction;
        }

        public DataGridColumn Column { get; private set; }

        public DataGridRow Row { get; private set; }

        public DataGridEditAction EditAction { get; private set; }
    }

    public class DataGridBeginningEditEventArgs : EventArgs
    {
        public DataGridBeginningEditEventArgs(DataGridColumn column, DataGridRow row)
        {
            this.Column = column;
            this.Row = row;
        }

        public DataGridColumn Column { get; private set; }

        public DataGridRow Row { get; private set; }

        public bool Cancel { get; set; }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(DataGridColumn), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(DataGridLength), typeof(DataGridColumn), new PropertyMetadata(DataGridLength.Auto));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataGridColumn), null);

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public DataGridLength Width
        {
            get { return (DataGridLength)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>No layout: an absolute width, else 0.</summary>
        public double ActualWidth
        {
            get { return this.Width.IsAbsolute ? this.Width.Value : 0; }
        }

        internal DataGrid OwningGrid { get; set; }

        public FrameworkElement GetCellContent(object dataItem)
        {
            DataGridRow row = this.OwningGrid == null ? null : this.OwningGrid.RowFor(dataItem);
            return row == null ? null : this.GetCellContent(row);
        }

        public FrameworkElement GetCellContent(DataGridRow dataGridRow)
        {
            DataGridCell cell = dataGridRow.CellFor(this);
            return cell == null ? null : cell.Content as FrameworkElement;
        }

        protected abstract FrameworkElement GenerateElement(DataGridCell cell, object dataItem);

        protected abstract FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem);

        protected abstract object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs);

        internal FrameworkElement Generate(DataGridCell cell, object dataItem, bool editing)
        {
            return editing ? this.GenerateEditingElement(cell, dataItem) : this.GenerateElement(cell, dataItem);
        }

        internal object Prepare(FrameworkElement editingElement)
        {
            return this.PrepareCellForEdit(editingElement, new RoutedEventArgs());
        }
    }

    public abstract class DataGridBoundColumn : DataGridColumn
    {
        public Binding Binding { get; set; }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock block = new TextBlock();
            if (this.Binding != null)
            {
                block.SetBinding(TextBlock.TextProperty, this.Binding);
            }
            return block;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            TextBox box = new TextBox();
            if (this.Binding != null)
            {
                box.SetBinding(TextBox.TextProperty, this.Binding);
            }
            return box;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            return ((TextBox)editingElement).Text;
        }
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }

        public DataTemplate CellEditingTemplate { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return this.CellTemplate == null ? null : this.CellTemplate.LoadContent() as FrameworkElement;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            DataTemplate template = this.CellEditingTemplate ?? this.CellTemplate;
            return template == null ? null : template.LoadContent() as FrameworkElement;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            return null;
        }
    }

    public class DataGridCell : ContentControl
    {
        internal DataGridColumn Column { get; set; }
    }

    /// <summary>One item's row: its cells, one per column, hold the columns' generated elements.</summary>
    public class DataGridRow : Control
    {
        internal readonly List<DataGridCell> Cells = new List<DataGridCell>();
        internal int Index = -1;

        public DataGridRow()
        {
            this.DefaultStyleKey = typeof(DataGridRow);
        }

        public int GetIndex()
        {
            return this.Index;
        }

        internal DataGridCell CellFor(DataGridColumn column)
        {
            foreach (DataGridCell cell in this.Cells)
            {
                if (cell.Column == column)
                {
                    return cell;
                }
            }
            return null;
        }

        internal override IList<UIElement> VisualChildren
        {
            get
            {
                if (this.TemplateRoot != null)
                {
                    return base.VisualChildren;
                }
                return new List<UIElement>(this.Cells.ToArray());
            }
        }
    }

    public class DataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataGrid), new PropertyMetadata(OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DataGrid), new PropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(DataGridSelectionMode), typeof(DataGrid), null);
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(DataGrid), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ColumnHeaderHeightProperty = DependencyProperty.Register("ColumnHeaderHeight", typeof(double), typeof(DataGrid), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty RowHeaderWidthProperty = DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(DataGrid), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeadersVisibilityProperty = DependencyProperty.Register("HeadersVisibility", typeof(DataGridHeadersVisibility), typeof(DataGrid), new PropertyMetadata(DataGridHeadersVisibility.Column));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataGrid), null);
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty CanUserSortColumnsProperty = DependencyProperty.Register("CanUserSortColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty RowBackgroundProperty = DependencyProperty.Register("RowBackground", typeof(Brush), typeof(DataGrid), null);
        public static readonly DependencyProperty RowStyleProperty = DependencyProperty.Register("RowStyle", typeof(Style), typeof(DataGrid), null);
        public static readonly DependencyProperty ColumnHeaderStyleProperty = DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(DataGrid), null);
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(DataGrid), new PropertyMetadata(ScrollBarVisibility.Auto));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(DataGrid), new PropertyMetadata(ScrollBarVisibility.Auto));

        readonly ObservableCollection<DataGridColumn> columns = new ObservableCollection<DataGridColumn>();
        readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        readonly List<object> items = new List<object>();
        readonly List<DataGridRow> rows = new List<DataGridRow>();
        INotifyCollectionChanged watchedSource;
        DataGridRowsPresenter presenter;
        DataGridCell editingCell;
        bool syncingSelection;

        public DataGrid()
        {
            this.DefaultStyleKey = typeof(DataGrid);
            this.columns.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (DataGridColumn c in e.NewItems)
                    {
                        c.OwningGrid = this;
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (DataGridColumn c in e.OldItems)
                    {
                        c.OwningGrid = null;
                    }
                }
            };
            this.selectedItems.CollectionChanged += this.SelectedItems_CollectionChanged;
        }

        public event EventHandler<DataGridRowEventArgs> LoadingRow;
        public event EventHandler<DataGridRowEventArgs> UnloadingRow;
        public event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;
        public event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;
        public event EventHandler<DataGridCellEditEndedEventArgs> CellEditEnded;
        public event SelectionChangedEventHandler SelectionChanged;

        public ObservableCollection<DataGridColumn> Columns
        {
            get { return this.columns; }
        }

        public IList SelectedItems
        {
            get { return this.selectedItems; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)this.GetValue(SelectedIndexProperty); }
            set { this.SetValue(SelectedIndexProperty, value); }
        }

        public DataGridSelectionMode SelectionMode
        {
            get { return (DataGridSelectionMode)this.GetValue(SelectionModeProperty); }
            set { this.SetValue(SelectionModeProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)this.GetValue(RowHeightProperty); }
            set { this.SetValue(RowHeightProperty, value); }
        }

        public double ColumnHeaderHeight
        {
            get { return (double)this.GetValue(ColumnHeaderHeightProperty); }
            set { this.SetValue(ColumnHeaderHeightProperty, value); }
        }

        public double RowHeaderWidth
        {
            get { return (double)this.GetValue(RowHeaderWidthProperty); }
            set { this.SetValue(RowHeaderWidthProperty, value); }
        }

        public DataGridHeadersVisibility HeadersVisibility
        {
            get { return (DataGridHeadersVisibility)this.GetValue(HeadersVisibilityProperty); }
            set { this.SetValue(HeadersVisibilityProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)this.GetValue(AutoGenerateColumnsProperty); }
            set { this.SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool CanUserSortColumns
        {
            get { return (bool)this.GetValue(CanUserSortColumnsProperty); }
            set { this.SetValue(CanUserSortColumnsProperty, value); }
        }

        public Style RowStyle
        {
            get { return (Style)this.GetValue(RowStyleProperty); }
            set { this.SetValue(RowStyleProperty, value); }
        }

        public Style ColumnHeaderStyle
        {
            get { return (Style)this.GetValue(ColumnHeaderStyleProperty); }
            set { this.SetValue(ColumnHeaderStyleProperty, value); }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)this.GetValue(HorizontalScrollBarVisibilityProperty); }
            set { this.SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)this.GetValue(VerticalScrollBarVisibilityProperty); }
            set { this.SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public DataGridColumn CurrentColumn { get; set; }

        internal int ItemCount
        {
            get { return this.items.Count; }
        }

        internal ScrollBar HorizontalScrollBarPart
        {
            get { return this.GetTemplateChild("HorizontalScrollbar") as ScrollBar; }
        }

        internal ScrollBar VerticalScrollBarPart
        {
            get { return this.GetTemplateChild("VerticalScrollbar") as ScrollBar; }
        }

        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.presenter = this.GetTemplateChild("RowsPresenter") as DataGridRowsPresenter;
            this.RealizeRows();
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;
            if (grid.watchedSource != null)
            {
                grid.watchedSource.CollectionChanged -= grid.Source_CollectionChanged;
            }
            grid.watchedSource = e.NewValue as INotifyCollectionChanged;
            if (grid.watchedSource != null)
            {
                grid.watchedSource.CollectionChanged += grid.Source_CollectionChanged;
            }
            grid.selectedItems.Clear();
            grid.ReloadItems();
        }

        void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    this.selectedItems.Remove(item);
                }
            }
            this.ReloadItems();
        }

        void ReloadItems()
        {
            this.items.Clear();
            if (this.ItemsSource != null)
            {
                foreach (object item in this.ItemsSource)
                {
                    this.items.Add(item);
                }
            }
            this.RealizeRows();
        }

        /// <summary>Unloads the rows and loads one row per item into the rows presenter.</summary>
        void RealizeRows()
        {
            foreach (DataGridRow row in this.rows)
            {
                this.OnUnloadingRow(new DataGridRowEventArgs(row));
                if (this.presenter != null)
                {
                    this.presenter.Children.Remove(row);
                }
            }
            this.rows.Clear();
            if (this.presenter == null)
            {
                return;
            }
            for (int i = 0; i < this.items.Count; i++)
            {
                DataGridRow row = new DataGridRow { Index = i, DataContext = this.items[i] };
                if (this.RowStyle != null)
                {
                    row.Style = this.RowStyle;
                }
                foreach (DataGridColumn column in this.columns)
                {
                    DataGridCell cell = new DataGridCell { Column = column };
                    row.Cells.Add(cell);
                    cell.SetLogicalParent(row);
                    cell.Content = column.Generate(cell, this.items[i], false);
                }
                this.rows.Add(row);
                this.presenter.Children.Add(row);
                this.OnLoadingRow(new DataGridRowEventArgs(row));
            }
        }

        internal DataGridRow RowFor(object item)
        {
            foreach (DataGridRow row in this.rows)
            {
                if (Equals(row.DataContext, item))
                {
                    return row;
                }
            }
            return null;
        }

        protected virtual void OnLoadingRow(DataGridRowEventArgs e)
        {
            if (this.LoadingRow != null)
            {
                this.LoadingRow(this, e);
            }
        }

        protected virtual void OnUnloadingRow(DataGridRowEventArgs e)
        {
            if (this.UnloadingRow != null)
            {
                this.UnloadingRow(this, e);
            }
        }

        protected virtual void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (this.BeginningEdit != null)
            {
                this.BeginningEdit(this, e);
            }
        }

        protected virtual void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            if (this.CellEditEnding != null)
            {
                this.CellEditEnding(this, e);
            }
        }

        protected virtual void OnCellEditEnded(DataGridCellEditEndedEventArgs e)
        {
            if (this.CellEditEnded != null)
            {
                this.CellEditEnded(this, e);
            }
        }

        /// <summary>Puts the current cell (selected item, current column) into edit mode with the column's editing element.</summary>
        public bool BeginEdit()
        {
            DataGridRow row = this.RowFor(this.SelectedItem);
            DataGridColumn column = this.CurrentColumn;
            if (this.IsReadOnly || row == null || column == null || column.IsReadOnly || this.editingCell != null)
            {
                return false;
            }
            DataGridBeginningEditEventArgs args = new DataGridBeginningEditEventArgs(column, row);
            this.OnBeginningEdit(args);
            if (args.Cancel)
            {
                return false;
            }
            DataGridCell cell = row.CellFor(column);
            FrameworkElement editor = column.Generate(cell, row.DataContext, true);
            cell.Content = editor;
            column.Prepare(editor);
            this.editingCell = cell;
            return true;
        }

        public bool CommitEdit()
        {
            return this.EndEdit(DataGridEditAction.Commit);
        }

        public bool CancelEdit()
        {
            return this.EndEdit(DataGridEditAction.Cancel);
        }

        bool EndEdit(DataGridEditAction action)
        {
            DataGridCell cell = this.editingCell;
            if (cell == null)
            {
                return true;
            }
            DataGridRow row = (DataGridRow)cell.Parent;
            DataGridCellEditEndingEventArgs ending = new DataGridCellEditEndingEventArgs(cell.Column, row, cell.Content as FrameworkElement, action);
            this.OnCellEditEnding(ending);
            if (ending.Cancel)
            {
                return false;
            }
            this.editingCell = null;
            cell.Content = cell.Column.Generate(cell, row.DataContext, false);
            this.OnCellEditEnded(new DataGridCellEditEndedEventArgs(cell.Column, row, action));
            return true;
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;
            if (grid.syncingSelection)
            {
                return;
            }
            grid.syncingSelection = true;
            List<object> removed = new List<object>(grid.selectedItems);
            grid.selectedItems.Clear();
            if (e.NewValue != null)
            {
                grid.selectedItems.Add(e.NewValue);
            }
            grid.syncingSelection = false;
            bool stays = removed.Remove(e.NewValue);
            grid.SyncSelected(removed, e.NewValue == null || stays ? new object[0] : new object[] { e.NewValue });
        }

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)d;
            if (!grid.syncingSelection)
            {
                int index = (int)e.NewValue;
                grid.SelectedItem = index >= 0 && index < grid.items.Count ? grid.items[index] : null;
            }
        }

        void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.syncingSelection)
            {
                return;
            }
            this.syncingSelection = true;
            object first = this.selectedItems.Count > 0 ? this.selectedItems[0] : null;
            this.SelectedItem = first;
            this.syncingSelection = false;
            this.SyncSelected(e.OldItems ?? new object[0], e.NewItems ?? new object[0]);
        }

        void SyncSelected(IList removed, IList added)
        {
            this.syncingSelection = true;
            this.SelectedIndex = this.SelectedItem == null ? -1 : this.items.IndexOf(this.SelectedItem);
            this.syncingSelection = false;
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public sealed class DataGridRowsPresenter : Panel
    {
    }

    public sealed class DataGridFrozenGrid : Grid
    {
    }

    public class DataGridRowHeader : ContentControl
    {
    }
}
