/*
 * Lays out a virtualized list of item containers that all share one size, stacked in one
 * direction, and scrolls it by pixels rather than by whole items. The size of one container is
 * sampled from item 0 and cached in ItemContainerWidth/Height. The scroll extent is then the item
 * count times that size plus ExtraScrollViewerExtent, so no item outside the viewport has to be
 * measured. Each measure pass turns the current offset into a ViewportInfo (the first visible
 * index and how far it is scrolled past). It then realizes containers from that index until the
 * viewport is full, records the last visible index and removes containers outside that range.
 * Arrange stacks the remaining children starting at minus the first item's cut-off. The
 * IScrollInfo setters clamp offsets against the stored extent and viewport and trigger a new
 * measure, so the offset, viewportInfo and the realized children change together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public class SmoothScrollVirtualizingStackPanel : VirtualizingPanel, IScrollInfo
    {

        /// <summary>
        /// Pixels moved by one LineLeft or LineRight call.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollIncrementProperty = DependencyProperty.Register("HorizontalScrollIncrement",
            typeof(double), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(16.0));
        /// <summary>
        /// Pixels moved by one LineUp or LineDown call.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollIncrementProperty = DependencyProperty.Register("VerticalScrollIncrement",
            typeof(double), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(16.0));
        /// <summary>
        /// Chooses the stacking axis. Vertical makes height the main direction for the extent,
        /// visible-index and offset calculations, and Horizontal makes width the main direction.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(Orientation.Vertical));
        /// <summary>
        /// NaN means the size has not been sampled yet. CacheContainerSize fills both sizes from
        /// item 0, and every item is taken to have this size when the extent and the visible
        /// indices are computed.
        /// </summary>
        public static readonly DependencyProperty ItemContainerWidthProperty = DependencyProperty.Register("ItemContainerWidth",
            typeof(double), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ItemContainerHeightProperty =
            DependencyProperty.Register("ItemContainerHeight", typeof(double), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(double.NaN));
        /// <summary>
        /// Pixels added to the main-direction extent after the last item, which lets the offset go
        /// past it: 10 items of height 20 plus 30 here give an extent of 230.
        /// </summary>
        public static readonly DependencyProperty ExtraScrollViewerExtentProperty = DependencyProperty.Register("ExtraScrollViewerExtent",
            typeof(double), typeof(SmoothScrollVirtualizingStackPanel), new PropertyMetadata(0.0));

        public double HorizontalScrollIncrement
        {
            get { return (double)GetValue(HorizontalScrollIncrementProperty); }
            set { SetValue(HorizontalScrollIncrementProperty, value); }
        }
        public double VerticalScrollIncrement
        {
            get { return (double)GetValue(VerticalScrollIncrementProperty); }
            set { SetValue(VerticalScrollIncrementProperty, value); }
        }
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        public double ItemContainerWidth
        {
            get { return (double)GetValue(ItemContainerWidthProperty); }
            set { SetValue(ItemContainerWidthProperty, value); }
        }
        public double ItemContainerHeight
        {
            get { return (double)GetValue(ItemContainerHeightProperty); }
            set { SetValue(ItemContainerHeightProperty, value); }
        }
        public double ExtraScrollViewerExtent
        {
            get { return (double)GetValue(ExtraScrollViewerExtentProperty); }
            set { SetValue(ExtraScrollViewerExtentProperty, value); }
        }

        /// <summary>
        /// Marks a first or last visible index that is not known, used when there are no items or
        /// when the measure loop realized none.
        /// </summary>
        const int InvalidVisibleIndex = -1;

        /// <summary>
        /// Passed to Measure to read a child's natural size without any constraint.
        /// </summary>
        readonly Size InfiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

        /// <summary>
        /// These back the IScrollInfo getters, and each method that changes them calls
        /// ScrollOwner.InvalidateScrollInfo, when an owner is set, so the hosting ScrollViewer
        /// reads them again.
        /// </summary>
        Size scrollExtent;
        Size scrollViewport;
        Point scrollOffset;
        /// <summary>
        /// Stays null until a measure pass gets past the empty-list and unknown-size checks;
        /// ArrangeOverride and MakeVisible read it after that.
        /// </summary>
        ViewportInfo viewportInfo;

        public SmoothScrollVirtualizingStackPanel()
        {
        }
        /// <summary>
        /// Setting both sizes back to NaN makes the next measure or arrange pass sample item 0
        /// again. The property metadata has no layout flags, so this call does not itself
        /// invalidate layout.
        /// </summary>
        public void ResetContainerSize()
        {
            ItemContainerWidth = double.NaN;
            ItemContainerHeight = double.NaN;
        }

        /// <summary>
        /// Order matters here. The main-direction scroll info is updated first because it rebuilds
        /// viewportInfo from the clamped offset, which the loop needs. Abandoned containers are
        /// dropped before new ones are realized, and invisible ones are removed only after the loop
        /// has fixed the last visible index.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            ContactGenerator();
            // Handle the simple case of no items first
            if (GetItemsCount() == 0)
            {
                ResetScrollInfo(new Size(0, 0));
                return new Size(0, 0);
            }

            // If the container size is unknown, cache it first
            if (ContainerMainSizeIsUnknown())
                CacheContainerSize();

            // If the container size is still unknown, return 0 for all dimensions
            // because we're likely in the middle of an infinite measure scenario
            if (ContainerMainSizeIsUnknown())
            {
                ResetScrollInfo(new Size(0, 0));
                return new Size(0, 0);
            }

            // Limit sizeInMainDirection to the maximum viewport size possible
            availableSize = LimitSizeInMainDirectionToMaximum(availableSize);
            // The size was capped first, so the viewport cannot be larger than the item extent.
            // With 2 items of height 20, no extra extent and 50 available, viewport and extent are
            // both 40 and the maximum offset is 0 rather than -10.
            UpdateScrollInfoForMainDirection(GetSizeInMainDirection(availableSize));

            RemovedAbandonedContainers();

            double remainingSpaceInMainDirection = GetSizeInMainDirection(availableSize);
            double extentSizeInMainDirection = 0;
            double extentSizeInSecondaryDirection = 0;

            // Counts up from the first visible index as containers are measured; its value reaches
            // viewportInfo only through newVisibleLastIndex.
            int indexOfLastItemInViewport = viewportInfo.IndexOfFirstItemInViewport;
            double firstItemOffsetInMainDirection, firstItemOffsetInSecondaryDirection;
            // Whatever the names say, the ...MainDirection variable always holds a vertical amount
            // and the ...SecondaryDirection variable a horizontal one. The first item's cut-off
            // goes on the stacking axis, and the scroll offset goes on the other axis.
            if (Orientation == Orientation.Vertical)
            {
                firstItemOffsetInMainDirection = viewportInfo.FirstItemOffset;
                firstItemOffsetInSecondaryDirection = scrollOffset.X;
            }
            else
            {
                firstItemOffsetInMainDirection = scrollOffset.Y;
                firstItemOffsetInSecondaryDirection = viewportInfo.FirstItemOffset;
            }

            // Stays InvalidVisibleIndex when the enumeration yields nothing. That happens when the
            // first visible index is past the last item: 10 items of height 20, 100 extra extent
            // and offset 220 give first index 11.
            int newVisibleLastIndex = InvalidVisibleIndex;
            double maxSizeInSecondaryDirection = 0;
            // Containers are realized lazily, starting at the first visible index. Breaking out of
            // this loop disposes the iterator, which closes the generator batch opened in
            // PrepareAndEnumerateContainers.
            foreach (var child in PrepareAndEnumerateContainers(viewportInfo.IndexOfFirstItemInViewport))
            {
                newVisibleLastIndex = indexOfLastItemInViewport;

                var childSize = availableSize;
                if (firstItemOffsetInMainDirection > 0)
                {
                    // If we're the first item and our offset from the viewport is greater than 0,
                    // then we need to add that amount to our height, or we
                    // won't have enough space to fit the next item in.
                    childSize.Height += firstItemOffsetInMainDirection;
                }
                // In Vertical mode this holds scrollOffset.X and is never cleared, so every child,
                // not only the first, has it added to its width. The height block above works the
                // same way in Horizontal mode.
                if (firstItemOffsetInSecondaryDirection > 0)
                {
                    childSize.Width += firstItemOffsetInSecondaryDirection;
                }

                // Measure child to get its desired dimensions  
                child.Measure(InfiniteSize);
                // The unconstrained measure gives the child's natural size across the stacking
                // axis. The largest such size becomes the content size passed to
                // UpdateScrollInfoForSecondaryDirection.
                double childSizeInSecondaryDirection = GetSizeInSecondaryDirection(child.DesiredSize);
                if (maxSizeInSecondaryDirection < childSizeInSecondaryDirection)
                    maxSizeInSecondaryDirection = childSizeInSecondaryDirection;

                // Measure child.
                child.Measure(childSize);

                // Determine which direction is the "Main" direction for the current instance of the layout,
                // and update the size consumed & remaining.
                if (Orientation == Orientation.Vertical)
                {
                    // Only the visible part of the first child is counted: with a height of 20 and
                    // a cut-off of 15, 5 pixels are used.
                    double childHeight = child.DesiredSize.Height - firstItemOffsetInMainDirection;

                    remainingSpaceInMainDirection -= childHeight;
                    extentSizeInMainDirection += childHeight;
                    extentSizeInSecondaryDirection = Math.Max(extentSizeInSecondaryDirection,
                        child.DesiredSize.Width);
                    // We've now accounted for our viewport offset, so just clear it.
                    firstItemOffsetInMainDirection = 0;
                }
                else
                {
                    // This is the same logic as above, only in the other direction.
                    double childWidth = child.DesiredSize.Width - firstItemOffsetInSecondaryDirection;
                    remainingSpaceInMainDirection -= childWidth;
                    extentSizeInMainDirection = Math.Max(extentSizeInMainDirection,
                        child.DesiredSize.Height);
                    extentSizeInSecondaryDirection += childWidth;
                    firstItemOffsetInSecondaryDirection = 0;
                }

                // We can't determine the last item definitively until we're out of the loop
                // or we run out of space remaining, so check for that case.
                if (remainingSpaceInMainDirection <= 0)
                {
                    // The child that used up the space is the last visible one. Its index was
                    // already stored in newVisibleLastIndex, and the increment below is skipped.
                    break;
                }
                ++indexOfLastItemInViewport;
            }
            // Uses the largest natural size rather than the constrained measure, so scrolling
            // across the stacking axis can reach the widest (or tallest) realized item.
            UpdateScrollInfoForSecondaryDirection(maxSizeInSecondaryDirection,
                GetSizeInSecondaryDirection(availableSize));

            if (newVisibleLastIndex != InvalidVisibleIndex)
            {
                viewportInfo.IndexOfLastItemInViewport = newVisibleLastIndex;

                // LastItemOffset is how far the last visible item reaches past the viewport.
                // Vertical example with height 20, viewport 50 and offset 35: item 1 is cut by 15,
                // and items 1 to 4 use 5, 20, 20 and 20. That leaves -15, so the last index is 4
                // and LastItemOffset is 15.
                if (remainingSpaceInMainDirection > 0)
                {
                    viewportInfo.LastItemOffset = 0;
                }
                else
                {
                    viewportInfo.LastItemOffset = -remainingSpaceInMainDirection;
                }
            }

            // Runs after the last index is set. When nothing was realized that index is -1, so
            // every child falls outside the range and is removed.
            RemoveInvisibleContainers();

            // The size returned is kept between 0 and the available size; in the example above,
            // 5+20+20+20 = 65 is cut down to 50.
            if (extentSizeInSecondaryDirection < 0)
                extentSizeInSecondaryDirection = 0;
            if (extentSizeInMainDirection < 0)
                extentSizeInMainDirection = 0;

            if (extentSizeInSecondaryDirection > availableSize.Width)
                extentSizeInSecondaryDirection = availableSize.Width;
            if (extentSizeInMainDirection > availableSize.Height)
                extentSizeInMainDirection = availableSize.Height;

            return new Size(extentSizeInSecondaryDirection, extentSizeInMainDirection);
        }

        /// <summary>
        /// Stacks Children in collection order, which PrepareAndEnumerateContainers keeps equal to
        /// item order. It starts at minus the first item's cut-off, so that item sits partly before
        /// the viewport's leading edge.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (GetItemsCount() == 0)
                return arrangeSize;

            if (ContainerMainSizeIsUnknown())
                CacheContainerSize();

            arrangeSize = LimitSizeInMainDirectionToMaximum(arrangeSize);

            double maxSizeInMainDirection = 0;
            double maxSizeInOrthogonalDirection = 0;

            double remainingSpaceInMainDirection;
            Point offset;
            if (Orientation == Orientation.Vertical)
            {
                remainingSpaceInMainDirection = arrangeSize.Height;
                // In the vertical example, item 1 goes at -15, item 2 at 5, item 3 at 25 and item
                // 4 at 45, ending at 65, beyond the 50-pixel viewport.
                offset = new Point(-scrollOffset.X, -viewportInfo.FirstItemOffset);
            }
            else
            {
                remainingSpaceInMainDirection = arrangeSize.Width;
                offset = new Point(-viewportInfo.FirstItemOffset, -scrollOffset.Y);
            }

            int i = 0;
            // Stops as soon as the running offset reaches the far edge of the arranged size; the
            // children after that are handled by the next loop.
            for (; i < Children.Count && remainingSpaceInMainDirection > 0; i++)
            {
                UIElement child = Children[i];

                child.Arrange(new Rect(offset.X, offset.Y, child.DesiredSize.Width, child.DesiredSize.Height));

                if (Orientation == Orientation.Vertical)
                {
                    offset.Y += child.DesiredSize.Height;
                    maxSizeInMainDirection = offset.Y;
                    maxSizeInOrthogonalDirection = Math.Max(maxSizeInOrthogonalDirection, child.DesiredSize.Width);
                    remainingSpaceInMainDirection = arrangeSize.Height - maxSizeInMainDirection;
                }
                else
                {
                    offset.X += child.DesiredSize.Width;
                    maxSizeInMainDirection = Math.Max(maxSizeInMainDirection, child.DesiredSize.Height);
                    maxSizeInOrthogonalDirection = offset.X;
                    remainingSpaceInMainDirection = arrangeSize.Width - maxSizeInOrthogonalDirection;
                }
            }
            // If we have not reached the end of the viewport, then there are some unarranged items
            // in our children collection.  We must arrange them off screen so that the next time
            // arrange is called, we don't have to do a full remeasure, because we can arrange
            // our children properly.
            for (; i < Children.Count; i++)
            {
                UIElement child = Children[i];

                if (Orientation == Orientation.Vertical)
                {
                    // Placed just past the far edge of the arranged size, so these children get a
                    // layout slot but are not inside the visible area.
                    child.Arrange(new Rect(offset.X, arrangeSize.Height, child.DesiredSize.Width, child.DesiredSize.Height));
                }
                else
                {
                    child.Arrange(new Rect(arrangeSize.Width, offset.Y, child.DesiredSize.Width, child.DesiredSize.Height));
                }
            }
            if (maxSizeInOrthogonalDirection < 0)
                maxSizeInOrthogonalDirection = 0;
            if (maxSizeInMainDirection < 0)
                maxSizeInMainDirection = 0;

            if (maxSizeInOrthogonalDirection > arrangeSize.Width)
                maxSizeInOrthogonalDirection = arrangeSize.Width;
            if (maxSizeInMainDirection > arrangeSize.Height)
                maxSizeInMainDirection = arrangeSize.Height;

            // Returns the capped arrange size whatever the children used.
            return arrangeSize;
        }

        /// <summary>
        /// Caps the main dimension at the full content length, which is item count times container
        /// size plus ExtraScrollViewerExtent; an infinite size becomes exactly that length. With 10
        /// items of height 20 and no extra extent, 500 or infinity becomes 200 while 50 stays 50.
        /// The other dimension passes through unchanged.
        /// </summary>
        Size LimitSizeInMainDirectionToMaximum(Size availableSize)
        {
            Size limitedSize = availableSize;

            if (Orientation == Orientation.Vertical)
            {
                double maxHeight = GetItemsCount() * ItemContainerHeight + ExtraScrollViewerExtent;
                if (double.IsInfinity(availableSize.Height))
                    limitedSize.Height = maxHeight;
                else if (limitedSize.Height >= maxHeight)
                    limitedSize.Height = maxHeight;
            }
            else
            {
                double maxWidth = GetItemsCount() * ItemContainerWidth + ExtraScrollViewerExtent;
                if (double.IsInfinity(availableSize.Width))
                    limitedSize.Width = maxWidth;
                else
                {
                    limitedSize.Width = availableSize.Width;
                    if (limitedSize.Width >= maxWidth)
                        limitedSize.Width = maxWidth;
                }
            }

            return limitedSize;
        }

        /// <summary>
        /// Takes item 0's container as the size sample for every item. If item 0 has no container,
        /// one is generated, added to Children and prepared here; if item 0 lies outside the
        /// viewport, a later RemoveInvisibleContainers call removes it again.
        /// </summary>
        void CacheContainerSize()
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            UIElement sampleContainer = generator.GetItemContainerGeneratorForPanel(this).ContainerFromIndex(0)
                as UIElement;
            if (sampleContainer == null)
            {
                bool isNewlyRealized;
                GeneratorPosition generatorPosition = generator.GeneratorPositionFromIndex(0);
                using (generator.StartAt(generatorPosition, GeneratorDirection.Forward, true))
                {
                    sampleContainer = generator.GenerateNext(out isNewlyRealized) as UIElement;
                    if (isNewlyRealized)
                    {
                        AddInternalChild(sampleContainer);
                        generator.PrepareItemContainer(sampleContainer);
                    }
                }
            }
            // Measured without constraint, so the cached size is the container's natural size
            // rather than one limited by the viewport.
            sampleContainer.Measure(new Size(double.PositiveInfinity,
                double.PositiveInfinity));

            ItemContainerWidth = sampleContainer.DesiredSize.Width;
            ItemContainerHeight = sampleContainer.DesiredSize.Height;
        }

        /// <summary>
        /// Drops children that the generator no longer maps to any item, shown by an index below 0.
        /// Going from the end backwards keeps the indices of children not yet visited valid while
        /// entries are removed.
        /// </summary>
        void RemovedAbandonedContainers()
        {
            ItemContainerGenerator generator =
                base.ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                UIElement child = Children[i];
                if (generator.IndexFromContainer(child) < 0)
                {
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Removes every child whose item index lies outside the range from the first to the last
        /// visible index, both from the generator's realized items and from Children, again going
        /// from the end backwards.
        /// </summary>
        void RemoveInvisibleContainers()
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            ItemContainerGenerator containerGenerator =
                generator.GetItemContainerGeneratorForPanel(this);
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                UIElement child = Children[i];
                int itemIndex = containerGenerator.IndexFromContainer(child);
                if (itemIndex < viewportInfo.IndexOfFirstItemInViewport || itemIndex > viewportInfo.IndexOfLastItemInViewport)
                {
                    GeneratorPosition generatorPosition = generator.GeneratorPositionFromIndex(itemIndex);
                    generator.Remove(generatorPosition, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Lazily yields the container of each item from startIndex to the end and realizes those
        /// that have none yet. The generator batch stays open while the caller consumes items and
        /// is closed when the enumeration ends or the caller breaks out.
        /// </summary>
        private IEnumerable<UIElement> PrepareAndEnumerateContainers(int startIndex)
        {

            int itemsCount = GetItemsCount();
            IItemContainerGenerator generator =
                ItemContainerGenerator;
            GeneratorPosition start = ItemContainerGenerator.GeneratorPositionFromIndex(startIndex);
            // A GeneratorPosition with Offset 0 points at a realized item whose container is
            // Children[Index]. Otherwise Index is the last realized item before it, so a new
            // container goes at Index + 1; with no realized children Index is -1, which gives 0.
            int childIndex = (start.Offset == 0) ? start.Index : start.Index + 1;
            using (generator.StartAt(start, GeneratorDirection.Forward, true))
            {
                for (int i = startIndex; i < itemsCount; ++i, ++childIndex)
                {
                    bool newlyRealized;
                    UIElement child = generator.GenerateNext(out newlyRealized)
                        as UIElement;
                    if (newlyRealized)
                    {
                        // Inserting at childIndex keeps Children in item order, which
                        // ArrangeOverride relies on when stacking; appending covers positions past
                        // the current end.
                        if (childIndex >= Children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    yield return child;
                }
            }

        }

        void ContactGenerator()
        {
            ItemContainerGenerator childGenerator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
        } 

        double GetSizeInMainDirection(Size size)
        {
            if (Orientation == Orientation.Vertical)
                return size.Height;
            return size.Width;
        }

        double GetSizeInSecondaryDirection(Size size)
        {
            if (Orientation == Orientation.Vertical)
                return size.Width;
            return size.Height;
        }

        /// <summary>
        /// Only the main-direction size is used in the extent and visible-index calculations, so a
        /// NaN size on the other axis does not cause a new sample.
        /// </summary>
        bool ContainerMainSizeIsUnknown()
        {
            if (Orientation == Orientation.Vertical)
                return double.IsNaN(ItemContainerHeight);
            return double.IsNaN(ItemContainerWidth);
        }

        int GetItemsCount()
        {
            // The panel must be the items host of an ItemsControl; otherwise GetItemsOwner returns
            // null and the count cannot be read.
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            return itemsControl.Items.Count;
        }



        /// <summary>
        /// Sets both extent and viewport to contentSize and the offset to 0. The ScrollOwner is
        /// notified only if something actually changed, so repeated empty measures do not refresh
        /// the scroll info again.
        /// </summary>
        void ResetScrollInfo(Size contentSize)
        {
            var invalidateNeeded = false;
            if (scrollExtent != contentSize)
            {
                scrollExtent = contentSize;
                invalidateNeeded = true;
            }
            if (scrollViewport != contentSize)
            {
                scrollViewport = contentSize;
                invalidateNeeded = true;
            }
            if (scrollOffset.X != 0)
            {
                scrollOffset.X = 0;
                invalidateNeeded = true;
            }
            if (scrollOffset.Y != 0)
            {
                scrollOffset.Y = 0;
                invalidateNeeded = true;
            }

            if (invalidateNeeded && ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Recomputes the main-direction extent and viewport, clamps the offset to extent minus
        /// viewport and rebuilds viewportInfo from the result. Vertical example with 10 items of
        /// 20, no extra extent and viewport 50: the extent is 200, the maximum offset is 150, and
        /// an offset of 180 is pulled back to 150.
        /// </summary>
        void UpdateScrollInfoForMainDirection(double availableSizeInMainDirection)
        {
            var invalidateNeeded = false;
            int itemsCount = GetItemsCount();
            if (Orientation == Orientation.Vertical)
            {
                double maxVerticalOffset = itemsCount * ItemContainerHeight
                    + ExtraScrollViewerExtent - availableSizeInMainDirection;

                if(scrollOffset.Y > maxVerticalOffset)
                {
                    scrollOffset.Y = maxVerticalOffset;
                    invalidateNeeded = true;
                }

                // Built after the clamp, so the first visible index is always taken from an offset
                // that is already within the maximum.
                viewportInfo = new ViewportInfo(itemsCount, ItemContainerHeight, scrollOffset.Y);
                double contentHeight = itemsCount * ItemContainerHeight + ExtraScrollViewerExtent;
                if (scrollExtent.Height != contentHeight)
                {
                    scrollExtent.Height = contentHeight;
                    invalidateNeeded = true;
                }
                if (scrollViewport.Height != availableSizeInMainDirection)
                {
                    scrollViewport.Height = availableSizeInMainDirection;
                    invalidateNeeded = true;
                }
            }
            else
            {
                double maxHorizontalOffset = itemsCount * ItemContainerWidth
                    + ExtraScrollViewerExtent - availableSizeInMainDirection;
                if(scrollOffset.X > maxHorizontalOffset)
                {
                    scrollOffset.X = maxHorizontalOffset;
                    invalidateNeeded = true;
                }
                viewportInfo = new ViewportInfo(itemsCount, ItemContainerWidth, scrollOffset.X);
                double contentWidth = itemsCount * ItemContainerWidth + ExtraScrollViewerExtent;
                if (scrollExtent.Width != contentWidth)
                {
                    scrollExtent.Width = contentWidth;
                    invalidateNeeded = true;
                }
                if (scrollViewport.Width != availableSizeInMainDirection)
                {
                    scrollViewport.Width = availableSizeInMainDirection;
                    invalidateNeeded = true;
                }
            }

            if (invalidateNeeded && ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Clamps the offset across the stacking axis to content minus viewport, with 0 as the
        /// lowest limit. Content width 300 and viewport 200 allow at most 100, so 150 becomes 100;
        /// content narrower than the viewport forces 0.
        /// </summary>
        void UpdateScrollInfoForSecondaryDirection(double contentSizeInSecondaryDirection, double availableSizeInSecondaryDirection)
        {
            bool invalidateNeeded = false;

            if (Orientation == Orientation.Vertical)
            {
                double maxHorizontalOffset = contentSizeInSecondaryDirection - availableSizeInSecondaryDirection;
                if (maxHorizontalOffset < 0)
                    maxHorizontalOffset = 0;

                if (scrollOffset.X > maxHorizontalOffset)
                {
                    scrollOffset.X = maxHorizontalOffset;
                    invalidateNeeded = true;
                }


                if (scrollExtent.Width != contentSizeInSecondaryDirection)
                {
                    scrollExtent.Width = contentSizeInSecondaryDirection;
                    invalidateNeeded = true;
                }

                if (scrollViewport.Width != availableSizeInSecondaryDirection)
                {
                    scrollViewport.Width = availableSizeInSecondaryDirection;
                    invalidateNeeded = true;
                }
            }
            else
            {
                double maxVerticalOffset = contentSizeInSecondaryDirection - availableSizeInSecondaryDirection;
                if (maxVerticalOffset < 0)
                    maxVerticalOffset = 0;
                if (scrollOffset.Y > maxVerticalOffset)
                {
                    scrollOffset.Y = maxVerticalOffset;
                    invalidateNeeded = true;
                }

                if (scrollExtent.Height != contentSizeInSecondaryDirection)
                {
                    scrollExtent.Height = contentSizeInSecondaryDirection;
                    invalidateNeeded = true;
                }

                if (scrollViewport.Height != availableSizeInSecondaryDirection)
                {
                    scrollViewport.Height = availableSizeInSecondaryDirection;
                    invalidateNeeded = true;
                }
            }

            if (invalidateNeeded && ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }
        /// <summary>
        /// Used by the offset setters: the ScrollViewer reads the new offset, and a new measure
        /// pass recomputes viewportInfo and the realized containers for it.
        /// </summary>
        void InvalidatScrollInfoAndMeasure()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            InvalidateMeasure();
        }
        #region IScrollInfo
        /// <summary>
        /// Always reports true and ignores what the ScrollViewer assigns; the same holds for
        /// CanVerticallyScroll.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        public bool CanVerticallyScroll
        {
            get
            {
                return true;
            }

            set
            {

            }
        }

        public double ExtentHeight
        {
            get { return scrollExtent.Height; }
        }

        public double ExtentWidth
        {
            get { return scrollExtent.Width; }
        }

        public double HorizontalOffset
        {
            get { return scrollOffset.X; }
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + VerticalScrollIncrement);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - HorizontalScrollIncrement);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + HorizontalScrollIncrement);
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - VerticalScrollIncrement);
        }

        /// <summary>
        /// Acts only on the first or last visible item, and only when that item is partly cut off.
        /// The first item is scrolled so that it starts at the viewport edge (index times container
        /// size), and the last is scrolled forward by LastItemOffset. In the vertical example, item
        /// 1 gives offset 20 and item 4 gives 35 + 15 = 50. Other indices leave the offset as it
        /// is, and the method always returns an empty Rect.
        /// </summary>
        public Rect MakeVisible(UIElement visual, Rect rectangle)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            int itemIndex = generator.GetItemContainerGeneratorForPanel(this).IndexFromContainer(visual);
            if (itemIndex >= 0)
            {
                if (itemIndex <= viewportInfo.IndexOfFirstItemInViewport ||
                    itemIndex >= viewportInfo.IndexOfLastItemInViewport)
                {
                    if (viewportInfo.IndexOfFirstItemInViewport == itemIndex && viewportInfo.FirstItemOffset > 0)
                    {
                        if (Orientation == Orientation.Vertical)
                            SetVerticalOffset(itemIndex * ItemContainerHeight);
                        else
                            SetHorizontalOffset(itemIndex * ItemContainerWidth);
                    }
                    if (viewportInfo.IndexOfLastItemInViewport == itemIndex && viewportInfo.LastItemOffset > 0)
                    {
                        if (Orientation == Orientation.Vertical)
                            SetVerticalOffset(scrollOffset.Y + viewportInfo.LastItemOffset);
                        else
                            SetHorizontalOffset(scrollOffset.X + viewportInfo.LastItemOffset);
                    }
                }
            }
            return new Rect();
        }

        /// <summary>
        /// A wheel step moves three line increments, which is 48 pixels at the default increment of
        /// 16; the other wheel methods work the same way.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 3 * VerticalScrollIncrement);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 3 * HorizontalScrollIncrement);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 3 * HorizontalScrollIncrement);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 3 * VerticalScrollIncrement);
        }

        /// <summary>
        /// Pages by the current viewport size along that axis and leaves clamping to the offset
        /// setter.
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + scrollViewport.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - scrollViewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + scrollViewport.Width);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - scrollViewport.Height);
        }

        public ScrollViewer ScrollOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Clamps the offset to the range from 0 to extent minus viewport, and forces 0 when the
        /// viewport is at least as wide as the extent. With extent 200 and viewport 50, 180 becomes
        /// 150 and -5 becomes 0. Layout is invalidated only when the value really changes.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || scrollViewport.Width >= scrollExtent.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + scrollViewport.Width) >= scrollExtent.Width)
                {
                    offset = scrollExtent.Width - scrollViewport.Width;
                }
            }

            if (scrollOffset.X != offset)
            {
                scrollOffset.X = offset;
                InvalidatScrollInfoAndMeasure();
            }
        }

        /// <summary>
        /// Same clamping as SetHorizontalOffset, on the vertical axis.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || scrollViewport.Height >= scrollExtent.Height)
            {
                offset = 0;
            }
            else
            {
                if ((offset + scrollViewport.Height) >= scrollExtent.Height)
                {
                    offset = scrollExtent.Height - scrollViewport.Height;
                }
            }
            if (scrollOffset.Y != offset)
            {
                scrollOffset.Y = offset;
                InvalidatScrollInfoAndMeasure();
            }
        }

        public double VerticalOffset
        {
            get { return scrollOffset.Y; }
        }

        public double ViewportHeight
        {
            get { return scrollViewport.Height; }
        }

        public double ViewportWidth
        {
            get { return scrollViewport.Width; }
        }



        #endregion

        #region Nested Classes
        /// <summary>
        /// Records which items the main-direction offset brings into view: the first visible index
        /// and how many pixels of that item are scrolled past, plus the last visible index and how
        /// far that item reaches beyond the viewport.
        /// </summary>
        class ViewportInfo
        {
            internal int IndexOfFirstItemInViewport
            {
                get;
                set;
            }
            internal int IndexOfLastItemInViewport
            {
                get;
                set;
            }
            internal double FirstItemOffset
            {
                get;
                set;
            }
            internal double LastItemOffset
            {
                get;
                set;
            }
            internal ViewportInfo(int itemsCount, double itemContainerMainSize, double scrollOffsetInMainDirection)
            {
                if (itemsCount > 0)
                {
                    // Integer division of the offset by the container size gives the first index,
                    // and the remainder is its cut-off: offset 35 and size 20 give index 1 and a
                    // cut-off of 15.
                    IndexOfFirstItemInViewport = (int)(scrollOffsetInMainDirection / itemContainerMainSize);
                    FirstItemOffset = scrollOffsetInMainDirection -
                        (IndexOfFirstItemInViewport * itemContainerMainSize);
                }
                else
                {
                    IndexOfFirstItemInViewport = InvalidVisibleIndex;
                    FirstItemOffset = 0;
                }

                // Left unknown here; MeasureOverride's loop sets both after measuring.
                IndexOfLastItemInViewport = InvalidVisibleIndex;
                LastItemOffset = 0;
            }
        }
        #endregion
    }
}
