/*
 * Lays out one tree-node cell horizontally: an invisible indent spacer, then an expander cue, then
 * whatever content a subclass adds. IsParentType and Level are bound to the same-named DataContext
 * properties. When either changes, the spacer width is recomputed by FlexyTable.LevelToIndentWidth
 * from the node data. The cue's expansion state is two-way bound to the node's
 * TreeViewItem.IsExpanded, and the cue is visible only while the node's IsExpandable is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public abstract class ExpandableTextContainer : StackPanel
    {
        /// <summary>
        /// These two properties mostly exist to receive bound values and trigger
        /// WidthSourceChanged. Their defaults (false here, -1 for Level) apply until a DataContext
        /// supplies real values.
        /// </summary>
        public static readonly DependencyProperty IsParentTypeProperty =
            DependencyProperty.Register("IsParentType", typeof(bool), typeof(ExpandableTextContainer),
            new PropertyMetadata(false, new PropertyChangedCallback(WidthSourceChanged)));

        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level", typeof(int), typeof(ExpandableTextContainer),
            new PropertyMetadata(-1, new PropertyChangedCallback(WidthSourceChanged)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ExpandableTextContainer),
                new PropertyMetadata(String.Empty));

        /// <summary>
        /// Transparent spacer added as the first child. Only its Width is ever changed, and that
        /// width produces the indent.
        /// </summary>
        private Border marginBorder;
        private ExpanderCue _expanderCue;

        public ExpandableTextContainer()
        {
            Margin = new Thickness(0, 2, 0, 2);
            Orientation = Orientation.Horizontal;
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // None of these bindings set a Source, so they resolve against the DataContext and
            // follow the row's node data.
            Binding b = new Binding("IsParentType"); ;
            SetBinding(IsParentTypeProperty, b);
            b = new Binding("Level");
            SetBinding(LevelProperty, b);
            Border bo = new Border() { BorderThickness = new Thickness(0), Background = new SolidColorBrush(Colors.Transparent) }; 
            marginBorder = bo;
            Children.Add(bo);
            _expanderCue = new ExpanderCue();
            _expanderCue.Margin = new Thickness(0, 0, 0, 0);
            // TwoWay, so the cue can both show the tree item's expansion state and change it.
            b = new Binding("TreeViewItem.IsExpanded");
            b.Mode = BindingMode.TwoWay;
            _expanderCue.SetBinding(ExpanderCue.IsExpandedProperty, b);
            b = new Binding("IsExpandable");
            // IsExpandable is turned into Visibility, so the cue is hidden for nodes that cannot
            // expand.
            b.Converter = new BoolToVisibilityConverter();
            _expanderCue.SetBinding(ExpanderCue.VisibilityProperty, b);
            Children.Add(_expanderCue);
        }

        private static void WidthSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ((ExpandableTextContainer)source).ApplyWidth();
        }

        /// <summary>
        /// Reads Level and IsParentType from the DataContext cast to FlexyNodeData, not from this
        /// control's own properties. Returns early while no DataContext is set. Either property
        /// callback can trigger it.
        /// </summary>
        private void ApplyWidth()
        {
            if (this.DataContext == null)
            {
                return;
            }
            FlexyNodeData d = this.DataContext as FlexyNodeData;
            marginBorder.Width = FlexyTable.LevelToIndentWidth(d.Level, d.IsParentType);
        }

        protected ExpanderCue ExpanderCue
        {
            get { return _expanderCue; }
        }


        public bool IsParentType
        {
            get { return (bool)GetValue(IsParentTypeProperty); }
            private set { SetValue(IsParentTypeProperty, value); }
        }

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            private set { SetValue(LevelProperty, value); }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
