/*
 * Lays equal-sized items out in rows that wrap at the panel's width and creates containers only
 * for the rows in view (the items panel of a virtualizing ItemsControl inside a ScrollViewer).
 * The item size is taken from the first container measured. It scrolls vertically itself
 * (IScrollInfo): the mouse-wheel steps are virtual so a subclass can animate them through
 * ScrollVertical.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Velvotro.Virtualizing
{
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Fixed wheel step in pixels, independent of the item size, whereas LineUp and LineDown
        /// move by one row.
        /// </summary>
        private const double WheelStep = 48;
        /// <summary>
        /// Starting cell size until a container is measured. The first pass may therefore realize
        /// the wrong range, and the InvalidateMeasure below corrects it.
        /// </summary>
        private Size _itemSize = new Size(48, 48);
        /// <summary>
        /// _extent is the whole grid, _viewport the size offered to the panel, and _offset.Y the
        /// scroll position. _offset.X stays 0.
        /// </summary>
        private Size _extent;
        private Size _viewport;
        private Point _offset;

        private int GetColumns(double width)
        {
            // Counts only whole columns, at least one; an unbounded width puts every item on one
            // row. Example: width 200 with 48-pixel items gives 4.
            return double.IsInfinity(width) ? int.MaxValue : Math.Max(1, (int)(width / _itemSize.Width));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var owner = ItemsControl.GetItemsOwner(this);
            var count = owner?.Items.Count ?? 0;
            // Capped at the item count so a short list does not report an extent wider than its
            // items. Max(count, 1) keeps columns at one or more, so the division below is safe on
            // an empty list.
            var columns = Math.Min(GetColumns(availableSize.Width), Math.Max(count, 1));
            // Ceiling division: 10 items in 4 columns give 3 rows.
            var rows = (count + columns - 1) / columns;
            UpdateScrollInfo(availableSize, new Size(columns * _itemSize.Width, rows * _itemSize.Height));

            // Visible range in item indices. With 48-pixel rows, 4 columns, offset 100 and
            // viewport height 150: first = 2 * 4 = 8, and last = min(count, ceil(250 / 48) * 4) -
            // 1 = 23. An empty list gives last = -1, so nothing is generated.
            var first = (int)(_offset.Y / _itemSize.Height) * columns;
            var last = Math.Min(count, (int)Math.Ceiling((_offset.Y + _viewport.Height) / _itemSize.Height) * columns) - 1;
            var children = InternalChildren;
            var generator = ItemContainerGenerator;
            if (first <= last)
            {
                var start = generator.GeneratorPositionFromIndex(first);
                // Offset 0 means item first already has a container at Index. Otherwise Index is
                // the nearest realized child before it (-1 if none), so the new child goes right
                // after it.
                var childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
                // With allowStartAtRealizedItem set, containers already realized are returned
                // again with isNew false instead of being skipped.
                using (generator.StartAt(start, GeneratorDirection.Forward, true))
                {
                    for (var index = first; index <= last; index++, childIndex++)
                    {
                        bool isNew;
                        var child = (UIElement)generator.GenerateNext(out isNew);
                        if (isNew)
                        {
                            // Children are kept in item order, which RemoveContainers and
                            // ArrangeOverride rely on when mapping child positions to items.
                            if (childIndex >= children.Count)
                                AddInternalChild(child);
                            else
                                InsertInternalChild(childIndex, child);
                            generator.PrepareItemContainer(child);
                        }
                        // Measured with unbounded space so the container reports its natural size.
                        child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        // The first container measured sets the size of every cell.
                        if (index == first && child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0 && child.DesiredSize != _itemSize)
                        {
                            _itemSize = child.DesiredSize;
                            // Measures again with the new cell size, because the rows and the
                            // range above were computed with the old one.
                            InvalidateMeasure();
                        }
                    }
                }
            }
            // Runs after generation, so containers from earlier passes that are now out of view
            // are dropped; an empty range drops them all.
            RemoveContainers(first, last);

            // Takes all the space offered; only an unbounded dimension falls back to the extent.
            return new Size(double.IsInfinity(availableSize.Width) ? _extent.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? _extent.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Columns are not capped here, but every realized index is below the item count, so
            // the positions match the measure pass.
            var columns = GetColumns(finalSize.Width);
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                var index = ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                // Placed by item index: with 4 columns, item 9 goes to column 1, row 2, shifted up
                // by the scroll offset.
                InternalChildren[i].Arrange(new Rect(new Point(index % columns * _itemSize.Width, index / columns * _itemSize.Height - _offset.Y), _itemSize));
            }
            return finalSize;
        }

        /// <summary>
        /// Drops the containers of items outside first..last, from the last one back.
        /// </summary>
        private void RemoveContainers(int first, int last)
        {
            var children = InternalChildren;
            // Walks backward because removing a child shifts the positions of the children after
            // it.
            for (var i = children.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                var index = ItemContainerGenerator.IndexFromGeneratorPosition(position);
                if (index < first || index > last)
                {
                    ItemContainerGenerator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Drops the affected containers at once, so child positions stay in step with
                    // the generator's positions. Other actions leave the children as they are.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Has an effect only when the offset was not already 0.
                    SetVerticalOffset(0);
                    break;
            }
        }

        private void UpdateScrollInfo(Size availableSize, Size extent)
        {
            // Skips the ScrollViewer refresh when a measure pass changes nothing.
            if (extent == _extent && availableSize == _viewport)
                return;
            _extent = extent;
            _viewport = availableSize;
            // Keeps the offset within range when the list shrinks or the viewport grows. Example:
            // extent 480 and viewport 300 allow at most 180; when the content fits, the bound is
            // negative and the offset becomes 0.
            _offset.Y = Math.Max(0, Math.Min(_offset.Y, _extent.Height - _viewport.Height));
            ScrollOwner?.InvalidateScrollInfo();
        }

        protected void ScrollVertical(double delta)
        {
            // Goes through SetVerticalOffset, so a subclass's steps are clamped and trigger a
            // re-measure like any other scroll.
            SetVerticalOffset(VerticalOffset + delta);
        }

        #region IScrollInfo

        public ScrollViewer ScrollOwner { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth => _extent.Width;
        public double ExtentHeight => _extent.Height;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => _offset.X;
        public double VerticalOffset => _offset.Y;

        /// <summary>
        /// Line steps move one row and page steps one viewport height, all clamped by
        /// SetVerticalOffset.
        /// </summary>
        public void LineUp() => ScrollVertical(-_itemSize.Height);
        public void LineDown() => ScrollVertical(_itemSize.Height);
        public void PageUp() => ScrollVertical(-_viewport.Height);
        public void PageDown() => ScrollVertical(_viewport.Height);
        public virtual void MouseWheelUp() => ScrollVertical(-WheelStep);
        public virtual void MouseWheelDown() => ScrollVertical(WheelStep);
        /// <summary>
        /// Horizontal scrolling does nothing, so HorizontalOffset stays 0.
        /// </summary>
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, _extent.Height - _viewport.Height));
            if (offset == _offset.Y)
                return;
            _offset.Y = offset;
            ScrollOwner?.InvalidateScrollInfo();
            // A new offset changes which rows are in view, so containers must be generated again.
            InvalidateMeasure();
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // The container's top in content coordinates is its rendered position plus the current
            // offset. The panel scrolls just enough to show the whole row, aligning it to the top
            // when above the view and to the bottom when below.
            var top = visual.TransformToAncestor(this).Transform(new Point()).Y + _offset.Y;
            if (top < _offset.Y)
                SetVerticalOffset(top);
            else if (top + _itemSize.Height > _offset.Y + _viewport.Height)
                SetVerticalOffset(top + _itemSize.Height - _viewport.Height);
            // Returns the requested rectangle unchanged rather than its position after scrolling.
            return rectangle;
        }

        #endregion
    }
}
