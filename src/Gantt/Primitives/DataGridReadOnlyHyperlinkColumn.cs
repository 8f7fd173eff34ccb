/*
 * A read-only DataGrid column that shows each row as a HyperlinkButton. Its content and target
 * address come from two bindings set by the user.
 */
extern alias AGC;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public class DataGridReadOnlyHyperlinkColumn : DataGridBoundColumn
    {
        public DataGridReadOnlyHyperlinkColumn()
        {
            // The column is read-only so that the grid never asks for the editing methods below,
            // which throw.
            IsReadOnly = true;
        }

        public Binding ContentMemberBinding { get; set; }
        public Binding UriMemberBinding { get; set; }
        
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var l = new HyperlinkButton();
            l.Margin = new Thickness(0, 2, 0, 2);
            l.VerticalAlignment = VerticalAlignment.Center;
            // Both bindings are applied as given; the cell's data item is their source through the
            // data context.
            l.SetBinding(HyperlinkButton.ContentProperty, ContentMemberBinding);
            l.SetBinding(HyperlinkButton.NavigateUriProperty, UriMemberBinding);
            return l;
        }

        /// <summary>
        /// Editing is not supported; calling this throws NotImplementedException.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            throw new NotImplementedException("The DataGridReadOnlyHyperlinkColumn cannot be edited.");
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            throw new NotImplementedException("The DataGridReadOnlyHyperlinkColumn cannot be edited.");
        }
    }
}
