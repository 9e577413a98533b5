/*
 * Virtualizes an ItemsControl in a grid of equal cells. Each measure pass works out the cells per
 * row, the total scroll height and the item range the current offset shows. It then generates and
 * measures containers for that range and removes the rest. Arrange places each realized container
 * from its item index. Scroll state is kept here and reported to the ScrollViewer through
 * IScrollInfo, and every offset change clamps and re-measures.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZalveLix.Foundation.Controls
{
    /// <summary>
    /// Lays items of one fixed size in rows, left to right, and creates containers only for the
    /// rows in view. Scrolls vertically itself (the ScrollViewer needs CanContentScroll="True").
    /// </summary>
    public class VVirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(nameof(ItemWidth),
            typeof(double), typeof(VVirtualizingWrapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(nameof(ItemHeight),
            typeof(double), typeof(VVirtualizingWrapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

        private Size extent;
        private Size viewport;
        private double offset;

        /// <summary>
        /// Items per row, never below 1; e.g. a 1000-wide viewport with ItemWidth 300 gives 3.
        /// </summary>
        private int PerRow => Math.Max(1, (int)(viewport.Width / ItemWidth));

        protected override Size MeasureOverride(Size availableSize)
        {
            var children = InternalChildren; // touched before the generator, which it sets up
            var generator = ItemContainerGenerator;
            var count = ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;
            // With no items or an unset cell size, every container is dropped (last -1 matches no
            // index) and the scroll extent collapses to zero.
            if (count == 0 || ItemWidth <= 0 || ItemHeight <= 0)
            {
                RemoveOutside(0, -1);
                SetScroll(availableSize, new Size(0, 0));
                return new Size(0, 0);
            }

            // In an unbounded width one cell width is assumed, giving PerRow 1; the rows are a
            // ceiling division, e.g. 10 items at 3 per row make 4 rows.
            viewport.Width = double.IsInfinity(availableSize.Width) ? ItemWidth : availableSize.Width;
            var rows = (count + PerRow - 1) / PerRow;
            SetScroll(availableSize, new Size(viewport.Width, rows * ItemHeight));

            // First item of the first row the offset touches, and last item of the last row
            // reaching the viewport bottom, capped at the final item; e.g. offset 250, ItemHeight
            // 200, viewport height 500, 3 per row, 10 items: first is 3, last is min(9, 4*3-1) =
            // 9.
            var first = (int)(offset / ItemHeight) * PerRow;
            var last = Math.Min(count - 1, ((int)Math.Ceiling((offset + viewport.Height) / ItemHeight) * PerRow) - 1);

            var position = generator.GeneratorPositionFromIndex(first);
            // Offset 0 means the item at first already has a container at that child index;
            // otherwise a new container is inserted just after it.
            var childIndex = position.Offset == 0 ? position.Index : position.Index + 1;
            using (first <= last ? generator.StartAt(position, GeneratorDirection.Forward, true) : null)
            {
                for (var i = first; i <= last; i++, childIndex++)
                {
                    var child = (UIElement)generator.GenerateNext(out var isNew);
                    if (isNew)
                    {
                        if (childIndex >= children.Count)
                            AddInternalChild(child);
                        else
                            InsertInternalChild(childIndex, child);
                        generator.PrepareItemContainer(child);
                    }
                    child.Measure(new Size(ItemWidth, ItemHeight));
                }
            }
            RemoveOutside(first, last);
            return new Size(viewport.Width, viewport.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                // Child order follows item order, so each child's item index gives its cell; e.g.
                // index 5 at 3 per row goes to column 2, row 1, at x 600 and y 200 minus the
                // offset for 300 by 200 cells.
                var index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                InternalChildren[i].Arrange(new Rect(index % PerRow * ItemWidth, index / PerRow * ItemHeight - offset, ItemWidth, ItemHeight));
            }
            return finalSize;
        }

        /// <summary>
        /// Drops the containers of items outside first..last.
        /// </summary>
        private void RemoveOutside(int first, int last)
        {
            var generator = ItemContainerGenerator;
            // Walks backwards so that removing a child does not shift the ones still to visit.
            for (var i = InternalChildren.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                var index = generator.IndexFromGeneratorPosition(position);
                if (index < first || index > last)
                {
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            // Removed, replaced or moved items lose their containers at once, so child positions
            // keep matching the generator; additions are left to the next measure.
            if (args.Action is NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace or NotifyCollectionChangedAction.Move)
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
        }

        private void SetScroll(Size available, Size newExtent)
        {
            viewport.Height = double.IsInfinity(available.Height) ? newExtent.Height : available.Height;
            extent = newExtent;
            // Clamps the offset into 0..extent minus viewport; when everything fits, the upper
            // bound is negative and the offset becomes 0.
            offset = Math.Max(0, Math.Min(offset, extent.Height - viewport.Height));
            ScrollOwner?.InvalidateScrollInfo();
        }

        public void SetVerticalOffset(double newOffset)
        {
            offset = Math.Max(0, Math.Min(newOffset, extent.Height - viewport.Height));
            ScrollOwner?.InvalidateScrollInfo();
            // Re-measuring realizes the rows the new offset brings into view.
            InvalidateMeasure();
        }

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth => extent.Width;
        public double ExtentHeight => extent.Height;
        public double ViewportWidth => viewport.Width;
        public double ViewportHeight => viewport.Height;
        public double HorizontalOffset => 0;
        public double VerticalOffset => offset;
        public ScrollViewer? ScrollOwner { get; set; }

        /// <summary>
        /// Arrow keys move 16 and the wheel 48 pixels, a page one viewport height, all clamped by
        /// SetVerticalOffset.
        /// </summary>
        public void LineUp() => SetVerticalOffset(offset - 16);
        public void LineDown() => SetVerticalOffset(offset + 16);
        public void PageUp() => SetVerticalOffset(offset - viewport.Height);
        public void PageDown() => SetVerticalOffset(offset + viewport.Height);
        public void MouseWheelUp() => SetVerticalOffset(offset - 48);
        public void MouseWheelDown() => SetVerticalOffset(offset + 48);
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void SetHorizontalOffset(double newOffset) { }
        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;
    }
}
