// Stand-in for Silverlight 5: VisualTreeHelper over the stand-in's element tree, written from this
// project's callers. Hit testing needs a renderer, so it finds nothing.
using System;
using System.Collections.Generic;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            if (element == null)
            {
                return null;
            }
            if (element.VisualParentElement != null)
            {
                return element.VisualParentElement;
            }
            FrameworkElement fe = element as FrameworkElement;
            return fe == null ? null : fe.Parent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren[childIndex];
        }

        /// <summary>No element has a position on a screen here, so no point hits any.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return new List<UIElement>();
        }
    }
}
