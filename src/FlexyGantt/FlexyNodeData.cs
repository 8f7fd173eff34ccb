using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// This class represents a row (item + child nodes) in the FlexyTable. It is used instead
    /// of the TreeViewItem (which is derived from this class) for better performance. TreeViewItem
    /// for example creates the item control for all child nodes even if they are not displayed, but 
    /// this class creates the item controls only for the root items in the items source of FlexyTree.
    /// </summary>
    public class FlexyNodeData : INotifyPropertyChanged, IFlexyNodeData, IParentData, IHasDisplayIndexInfo, IDisposable
    {
        private object _data;

        public FlexyNodeData(FlexyTreeViewItem item)
        {
            // Data is captured once from the item's DataContext. Later DataContext changes are not
            // reflected.
            _data = item.DataContext;
            MaxOverlappingBlocksRowCount = 1;
            TreeViewItem = item;
            // Child container changes can alter IsParentType and IsExpandable, so both are
            // re-announced.
            TreeViewItem.ItemContainerGenerator.ItemsChanged += new ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);
            if (_data is INotifyPropertyChanged)
            {
                //Although you want to be able to notify the parent when the data of this FlexyNodeData changes,
                //it is a very bad idea to store event handlers here. Unless you do not implement IDispose interface 
                //and you make sure that the parent is informed when a FlexyNodeData is removed from hierarchy.
                ((INotifyPropertyChanged)_data).PropertyChanged += new PropertyChangedEventHandler(FlexyNodeData_PropertyChanged);
            }
        }

        public void Dispose()
        {
            // -1 marks the wrapper as no longer shown.
            DisplayIndex = -1;
            if (_data is INotifyPropertyChanged)
            {
                //Although you want to be able to notify the parent when the data of this FlexyNodeData changes,
                //it is a very bad idea to store event handlers here. Unless you do not implement IDispose interface 
                //and you make sure that the parent is informed when a FlexyNodeData is removed from hierarchy.
                ((INotifyPropertyChanged)_data).PropertyChanged -= new PropertyChangedEventHandler(FlexyNodeData_PropertyChanged);
            }
        }

        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            OnPropertyChanged("IsParentType");
            OnPropertyChanged("IsExpandable");
        }

        void FlexyNodeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Data");
        }

        /// <summary>
        /// Property indicating whether this FlexyNodeData item is created because
        /// of a Children property or not. If not, the ItemTemplate will be used instead
        /// of HierarchicalDataTemplate
        /// </summary>
        public bool IsParentType
        {
            get
            {
                // True only when an ItemsSource exists and either yields at least one element or
                // the gantt forces the parent template. A null ItemsSource is never a parent type.
                return (TreeViewItem.ItemsSource != null &&
                    (TreeViewItem.ItemsSource.GetEnumerator().MoveNext() || TreeViewItem.FlexyTree.FlexyGantt.ForceParentTemplateEvenIfChildless));
            }
        }

        /// <summary>
        /// Indicates whether this parent type has any child items. 
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return TreeViewItem.Items != null && TreeViewItem.Items.Count > 0;
            }
        }

        public FlexyTreeViewItem TreeViewItem { get; private set; }

        public event EventHandler IsVisibleInTreeChanged;

        private int _displayIndex = -1;
        public int DisplayIndex
        {
            get { return _displayIndex; }
            set 
            {
                if (_displayIndex != value)
                {
                    _displayIndex = value;
                    OnPropertyChanged("DisplayIndex");
                }
            }
        }

        public int Level
        {
            get
            {
                return TreeViewItem.Level;
            }
        }


        bool IParentData.HasParent
        {
            get
            {
                // Root items have level 0. Flat-list wrappers use -1, so they also report no
                // parent.
                return Level > 0;
            }
        }

        object IParentData.Parent
        {
            get
            {
                return null;
            }
        }

        public object Data
        {
            get { return _data; }
            set
            {
                
            }
        }

        private int _maxOverlappingBlocksRowCount;
        public int MaxOverlappingBlocksRowCount
        {
            get { return _maxOverlappingBlocksRowCount; }
            set 
            {
                if (_maxOverlappingBlocksRowCount != value)
                {
                    _maxOverlappingBlocksRowCount = value;
                    OnPropertyChanged("MaxOverlappingBlocksRowCount");
                } 
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        protected void OnIsVisibleInTreeChanged()
        {
            if (IsVisibleInTreeChanged != null)
                IsVisibleInTreeChanged(this, EventArgs.Empty);
        }
    }

    class LevelToIndentWidthConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var f = value as FlexyNodeData;
            return GanttTableBase.LevelToIndentWidth(f.Level, f.IsParentType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
