// Stand-in for Silverlight 5: content and items controls, the container generator and items panels,
// written from this project's callers. Containers are generated when an applied template holds an
// ItemsPresenter; a virtualizing panel generates its own, during a layout pass that never runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentPropertyChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(OnContentTemplatePropertyChanged));

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl cc = (ContentControl)d;
            ChildHolder.Replace(cc, e.OldValue as UIElement, e.NewValue as UIElement, false);
            cc.OnContentChanged(e.OldValue, e.NewValue);
        }

        static void OnContentTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl)d).OnContentTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue);
        }

        internal override FrameworkElement BuiltInTemplateRoot()
        {
            ContentPresenter presenter = new ContentPresenter();
            presenter.TemplatedParent = this;
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            return presenter;
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        protected virtual void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate)
        {
        }

        internal override IList<UIElement> VisualChildren
        {
            get
            {
                UIElement content = this.Content as UIElement;
                if (this.TemplateRoot == null && content != null)
                {
                    return new UIElement[] { content };
                }
                return base.VisualChildren;
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content
        {
            get { return (UIElement)this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChildHolder.Replace((UserControl)d, e.OldValue as UIElement, e.NewValue as UIElement, true);
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return this.Content == null ? new UIElement[0] : new UIElement[] { this.Content }; }
        }
    }

    /// <summary>Shows its Content: an element as it is, other values through ContentTemplate (or as text).</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(OnContentChanged));

        UIElement child;

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentPresenter)d).Rebuild();
        }

        void Rebuild()
        {
            if (this.child != null)
            {
                this.RemoveVisual(this.child);
                this.child = null;
            }
            object content = this.Content;
            UIElement element = content as UIElement;
            if (element == null)
            {
                if (!this.HasLocalValue(DataContextProperty) || this.GetBinding(DataContextProperty) == null)
                {
                    this.SetLocal(DataContextProperty, content);
                }
                if (this.ContentTemplate != null)
                {
                    element = this.ContentTemplate.LoadContent() as UIElement;
                }
                else if (content != null)
                {
                    element = new TextBlock { Text = content.ToString() };
                }
            }
            this.child = element;
            this.AddVisual(element);
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return this.child == null ? new UIElement[0] : new UIElement[] { this.child }; }
        }
    }

    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        internal bool FromSource;
        internal bool Mirroring;

        internal override void OnAdding(object item)
        {
            this.CheckWritable();
        }

        internal override void OnRemoving(object item)
        {
            this.CheckWritable();
        }

        void CheckWritable()
        {
            if (this.FromSource && !this.Mirroring)
            {
                throw new InvalidOperationException("Operation not supported on read-only collection.");
            }
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        readonly ItemCollection items = new ItemCollection();
        readonly ItemContainerGenerator generator;
        INotifyCollectionChanged watchedSource;
        internal ItemsPresenter Presenter;

        public ItemsControl()
        {
            this.generator = new ItemContainerGenerator(this);
            this.items.CollectionChanged += this.Items_CollectionChanged;
        }

        public ItemCollection Items
        {
            get { return this.items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)this.GetValue(ItemsPanelProperty); }
            set { this.SetValue(ItemsPanelProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)this.GetValue(DisplayMemberPathProperty); }
            set { this.SetValue(DisplayMemberPathProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style)this.GetValue(ItemContainerStyleProperty); }
            set { this.SetValue(ItemContainerStyleProperty, value); }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return this.generator; }
        }

        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            Panel panel = element as Panel;
            return panel == null || !panel.IsItemsHost ? null : panel.ItemsOwner;
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl ic = (ItemsControl)d;
            if (ic.watchedSource != null)
            {
                ic.watchedSource.CollectionChanged -= ic.Source_CollectionChanged;
                ic.watchedSource = null;
            }
            ic.items.FromSource = e.NewValue != null;
            ic.ResetFromSource();
            ic.watchedSource = e.NewValue as INotifyCollectionChanged;
            if (ic.watchedSource != null)
            {
                ic.watchedSource.CollectionChanged += ic.Source_CollectionChanged;
            }
        }

        void ResetFromSource()
        {
            this.items.Mirroring = true;
            try
            {
                // A new source reaches OnItemsChanged as one Reset (TasksListControl.OnItemsChanged).
                List<object> all = new List<object>();
                if (this.ItemsSource != null)
                {
                    foreach (object item in this.ItemsSource)
                    {
                        all.Add(item);
                    }
                }
                this.items.ResetTo(all);
            }
            finally
            {
                this.items.Mirroring = false;
            }
        }

        void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.items.Mirroring = true;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            this.items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                        }
                        return;
                    case NotifyCollectionChangedAction.Remove:
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            this.items.RemoveAt(e.OldStartingIndex);
                        }
                        return;
                    case NotifyCollectionChangedAction.Replace:
                        this.items[e.NewStartingIndex] = e.NewItems[0];
                        return;
                }
            }
            finally
            {
                this.items.Mirroring = false;
            }
            this.ResetFromSource();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.generator.OnItemsChanged(e);
            this.OnItemsChanged(e);
        }

        internal override FrameworkElement BuiltInTemplateRoot()
        {
            return new ItemsPresenter { TemplatedParent = this };
        }

        internal override void OnTemplateBuilt()
        {
            foreach (FrameworkElement fe in this.TemplateElements())
            {
                ItemsPresenter presenter = fe as ItemsPresenter;
                if (presenter != null)
                {
                    presenter.Attach(this);
                    return;
                }
            }
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item)
            {
                return;
            }
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null && this.ItemContainerStyle != null && fe.ReadLocalValue(StyleProperty) == DependencyProperty.UnsetValue)
            {
                fe.Style = this.ItemContainerStyle;
            }
            ContentControl cc = element as ContentControl;
            ContentPresenter cp = element as ContentPresenter;
            if (cc != null)
            {
                cc.DataContext = item;
                cc.ContentTemplate = this.ItemTemplate;
                this.SetContent(cc, ContentControl.ContentProperty, item);
            }
            else if (cp != null)
            {
                cp.ContentTemplate = this.ItemTemplate;
                this.SetContent(cp, ContentPresenter.ContentProperty, item);
            }
        }

        void SetContent(FrameworkElement container, DependencyProperty contentProperty, object item)
        {
            if (string.IsNullOrEmpty(this.DisplayMemberPath) || item is UIElement)
            {
                container.SetValue(contentProperty, item);
            }
            else
            {
                container.SetBinding(contentProperty, new Binding(this.DisplayMemberPath) { Source = item });
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        internal DependencyObject CreateContainer(object item)
        {
            return this.IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : this.GetContainerForItemOverride();
        }

        /// <summary>A generated container's DataContext is its item before the override runs (FlexyTree, FlexyGanttChartRows).</summary>
        internal void PrepareContainer(DependencyObject container, object item)
        {
            FrameworkElement fe = container as FrameworkElement;
            if (fe != null && container != item)
            {
                fe.DataContext = item;
            }
            this.PrepareContainerForItemOverride(container, item);
        }

        internal void ClearContainer(DependencyObject container, object item)
        {
            this.ClearContainerForItemOverride(container, item);
        }
    }

    public sealed class ItemsPresenter : FrameworkElement
    {
        Panel panel;

        /// <summary>Creates the owner's items panel and, unless it virtualizes, fills it with containers.</summary>
        internal void Attach(ItemsControl owner)
        {
            owner.Presenter = this;
            Panel created = owner.ItemsPanel == null ? null : owner.ItemsPanel.Build(null) as Panel;
            this.panel = created ?? new StackPanel();
            this.panel.ItemsOwner = owner;
            this.panel.IsItemsHost = true;
            this.AddVisual(this.panel);
            owner.ItemContainerGenerator.Fill(this.panel);
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return this.panel == null ? new UIElement[0] : new UIElement[] { this.panel }; }
        }
    }

    /// <summary>Creates, remembers and clears the containers of an ItemsControl's items, by item index.</summary>
    public sealed class ItemContainerGenerator : IItemContainerGenerator
    {
        readonly ItemsControl owner;
        readonly SortedList<int, DependencyObject> realized = new SortedList<int, DependencyObject>();
        Panel filledPanel;
        int cursor;
        GeneratorDirection direction;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public event ItemsChangedEventHandler ItemsChanged;

        public ItemContainerGenerator GetItemContainerGeneratorForPanel(Panel panel)
        {
            return this;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            DependencyObject container;
            return this.realized.TryGetValue(index, out container) ? container : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int index = this.owner.Items.IndexOf(item);
            return index < 0 ? null : this.ContainerFromIndex(index);
        }

        public int IndexFromContainer(DependencyObject container)
        {
            int at = this.realized.IndexOfValue(container);
            return at < 0 ? -1 : this.realized.Keys[at];
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int index = this.IndexFromContainer(container);
            return index < 0 ? DependencyProperty.UnsetValue : this.owner.Items[index];
        }

        public GeneratorPosition GeneratorPositionFromIndex(int itemIndex)
        {
            IList<int> keys = this.realized.Keys;
            int before = 0;
            while (before < keys.Count && keys[before] < itemIndex)
            {
                before++;
            }
            if (before < keys.Count && keys[before] == itemIndex)
            {
                return new GeneratorPosition(before, 0);
            }
            return new GeneratorPosition(before - 1, itemIndex - (before > 0 ? keys[before - 1] : -1));
        }

        public int IndexFromGeneratorPosition(GeneratorPosition position)
        {
            return (position.Index < 0 ? -1 : this.realized.Keys[position.Index]) + position.Offset;
        }

        public IDisposable StartAt(GeneratorPosition position, GeneratorDirection direction, bool allowStartAtRealizedItem)
        {
            this.cursor = this.IndexFromGeneratorPosition(position);
            this.direction = direction;
            if (!allowStartAtRealizedItem && position.Offset == 0)
            {
                this.cursor += direction == GeneratorDirection.Forward ? 1 : -1;
            }
            return new Session();
        }

        public DependencyObject GenerateNext(out bool isNewlyRealized)
        {
            isNewlyRealized = false;
            if (this.cursor < 0 || this.cursor >= this.owner.Items.Count)
            {
                return null;
            }
            int index = this.cursor;
            this.cursor += this.direction == GeneratorDirection.Forward ? 1 : -1;
            DependencyObject container;
            if (!this.realized.TryGetValue(index, out container))
            {
                container = this.owner.CreateContainer(this.owner.Items[index]);
                this.realized[index] = container;
                isNewlyRealized = true;
            }
            return container;
        }

        public void PrepareItemContainer(DependencyObject container)
        {
            object item = this.ItemFromContainer(container);
            if (item != DependencyProperty.UnsetValue)
            {
                this.owner.PrepareContainer(container, item);
            }
        }

        public void Remove(GeneratorPosition position, int count)
        {
            for (int i = 0; i < count && position.Index < this.realized.Count; i++)
            {
                int index = this.realized.Keys[position.Index];
                DependencyObject container = this.realized.Values[position.Index];
                this.realized.RemoveAt(position.Index);
                this.owner.ClearContainer(container, this.owner.Items[index]);
            }
        }

        /// <summary>Realizes every item into a plain (not virtualizing) items panel.</summary>
        internal void Fill(Panel panel)
        {
            this.filledPanel = panel is VirtualizingPanel ? null : panel;
            if (this.filledPanel == null)
            {
                return;
            }
            for (int i = 0; i < this.owner.Items.Count; i++)
            {
                this.Realize(i, i);
            }
        }

        void Realize(int index, int childIndex)
        {
            bool isNew;
            this.cursor = index;
            this.direction = GeneratorDirection.Forward;
            UIElement container = (UIElement)this.GenerateNext(out isNew);
            this.filledPanel.Children.Insert(childIndex, container);
            this.PrepareItemContainer(container);
        }

        internal void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            ItemsChangedEventArgs args;
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1)
            {
                this.Shift(e.NewStartingIndex, 1);
                args = new ItemsChangedEventArgs(e.Action, this.GeneratorPositionFromIndex(e.NewStartingIndex), new GeneratorPosition(-1, 0), 1, 0);
                if (this.filledPanel != null)
                {
                    this.Realize(e.NewStartingIndex, e.NewStartingIndex);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1)
            {
                GeneratorPosition position = this.GeneratorPositionFromIndex(e.OldStartingIndex);
                DependencyObject container;
                int uiCount = 0;
                if (this.realized.TryGetValue(e.OldStartingIndex, out container))
                {
                    uiCount = 1;
                    this.realized.Remove(e.OldStartingIndex);
                    this.owner.ClearContainer(container, e.OldItems[0]);
                    if (this.filledPanel != null)
                    {
                        this.filledPanel.Children.Remove((UIElement)container);
                    }
                }
                this.Shift(e.OldStartingIndex + 1, -1);
                args = new ItemsChangedEventArgs(e.Action, position, new GeneratorPosition(-1, 0), 1, uiCount);
            }
            else
            {
                foreach (KeyValuePair<int, DependencyObject> pair in new List<KeyValuePair<int, DependencyObject>>(this.realized))
                {
                    if (this.filledPanel != null)
                    {
                        this.filledPanel.Children.Remove((UIElement)pair.Value);
                    }
                }
                this.realized.Clear();
                args = new ItemsChangedEventArgs(NotifyCollectionChangedAction.Reset, new GeneratorPosition(-1, 0), new GeneratorPosition(-1, 0), 0, 0);
                if (this.filledPanel != null)
                {
                    this.filledPanel.Children.Clear();
                    this.Fill(this.filledPanel);
                }
            }
            ItemsChangedEventHandler handler = this.ItemsChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        void Shift(int from, int by)
        {
            List<KeyValuePair<int, DependencyObject>> moved = new List<KeyValuePair<int, DependencyObject>>();
            foreach (KeyValuePair<int, DependencyObject> pair in this.realized)
            {
                if (pair.Key >= from)
                {
                    moved.Add(pair);
                }
            }
            foreach (KeyValuePair<int, DependencyObject> pair in moved)
            {
                this.realized.Remove(pair.Key);
            }
            foreach (KeyValuePair<int, DependencyObject> pair in moved)
            {
                this.realized[pair.Key + by] = pair.Value;
            }
        }

        sealed class Session : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public abstract class VirtualizingPanel : Panel
    {
        IItemContainerGenerator generator;

        /// <summary>The generator of the ItemsControl whose items this panel hosts.</summary>
        public IItemContainerGenerator ItemContainerGenerator
        {
            get
            {
                if (this.generator == null && this.ItemsOwner != null)
                {
                    this.generator = this.ItemsOwner.ItemContainerGenerator;
                    this.ItemsOwner.ItemContainerGenerator.ItemsChanged += (s, e) =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            this.Children.Clear();
                            this.OnClearChildren();
                        }
                        this.OnItemsChanged(s, e);
                    };
                }
                return this.generator;
            }
        }

        protected virtual void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
        }

        protected virtual void OnClearChildren()
        {
        }

        protected void AddInternalChild(UIElement child)
        {
            this.Children.Add(child);
        }

        protected void InsertInternalChild(int index, UIElement child)
        {
            this.Children.Insert(index, child);
        }

        protected void RemoveInternalChildRange(int index, int range)
        {
            for (int i = 0; i < range; i++)
            {
                this.Children.RemoveAt(index);
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public enum GeneratorDirection
    {
        Forward = 0,
        Backward = 1
    }

    public struct GeneratorPosition
    {
        public GeneratorPosition(int index, int offset) : this()
        {
            this.Index = index;
            this.Offset = offset;
        }

        public int Index { get; set; }

        public int Offset { get; set; }
    }

    public delegate void ItemsChangedEventHandler(object sender, ItemsChangedEventArgs e);

    public sealed class ItemsChangedEventArgs : EventArgs
    {
        internal ItemsChangedEventArgs(NotifyCollectionChangedAction action, GeneratorPosition position, GeneratorPosition oldPosition, int itemCount, int itemUICount)
        {
            this.Action = action;
            this.Position = position;
            this.OldPosition = oldPosition;
            this.ItemCount = itemCount;
            this.ItemUICount = itemUICount;
        }

        public NotifyCollectionChangedAction Action { get; private set; }

        public GeneratorPosition Position { get; private set; }

        public GeneratorPosition OldPosition { get; private set; }

        public int ItemCount { get; private set; }

        public int ItemUICount { get; private set; }
    }

    public interface IItemContainerGenerator
    {
        ItemContainerGenerator GetItemContainerGeneratorForPanel(Panel panel);

        GeneratorPosition GeneratorPositionFromIndex(int itemIndex);

        IDisposable StartAt(GeneratorPosition position, GeneratorDirection direction, bool allowStartAtRealizedItem);

        DependencyObject GenerateNext(out bool isNewlyRealized);

        void PrepareItemContainer(DependencyObject container);

        void Remove(GeneratorPosition position, int count);
    }
}
