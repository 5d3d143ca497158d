/*
 * Lays out items as a grid of fixed-size tiles and virtualizes them, acting as its own scroll
 * handler through IScrollInfo. Each measure pass resolves the row and column counts (any left at 0
 * are derived from the item count), records extent and viewport, turns the scroll offset into a
 * matrix of visible item indexes, realizes containers for those items through the
 * ItemContainerGenerator and removes every container whose item is outside the matrix. Arrange
 * places each realized child by its item index, shifted by the offset. Each offset change clamps
 * to the extent and invalidates measure, triggering a new realization pass.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;

namespace DentalGUIHelper
{
    public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Step size, in device-independent units, used by the line and mouse-wheel scroll methods.
        /// </summary>
        private int _scrollLength = 25;
        /// <summary>
        /// Full grid size, _columns*ChildWidth by _rows*ChildHeight, as set by UpdateScrollInfo.
        /// </summary>
        private Size _extent = new Size(0, 0);
        /// <summary>
        /// The last size passed to measure or arrange. It can be infinite when the parent does not
        /// constrain the panel.
        /// </summary>
        private Size _viewport = new Size(0, 0);
        private ScrollViewer _owner;
        private bool _canHScroll;
        private bool _canVScroll;
        private Point _offset;
        /// <summary>
        /// Resolved grid counts, refreshed at the start of each measure pass. Arrange and scrolling
        /// use the values from the last measure pass.
        /// </summary>
        private int _rows;
        private int _columns;

        /// <summary>
        /// Tile width. Together with ChildHeight it fixes the size of every tile regardless of the
        /// space offered. Both default to 200 and re-run measure and arrange when changed.
        /// </summary>
        public static readonly DependencyProperty ChildWidthProperty = DependencyProperty.RegisterAttached(
            "ChildWidth",
            typeof (double),
            typeof (VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ChildHeightProperty = DependencyProperty.RegisterAttached(
            "ChildHeight",
            typeof (double),
            typeof (VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// A value of 0 means the count is derived from the item count in UpdateComputedValues. The
        /// validator rejects negative values.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns",
            typeof (int),
            typeof (VirtualizingTilePanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure),
            ValidateColumns
            );

        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
            "Rows",
            typeof (int),
            typeof (VirtualizingTilePanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure),
            ValidateRows
            );

        public VirtualizingTilePanel()
        {
        }

        public double ChildWidth
        {
            get { return (double) GetValue(ChildWidthProperty); }
            set { SetValue(ChildWidthProperty, value); }
        }

        public double ChildHeight
        {
            get { return (double)GetValue(ChildHeightProperty); }
            set { SetValue(ChildHeightProperty, value); }
        }

        public int Columns
        {
            get { return (int) GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public int Rows
        {
            get { return (int) GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        private static bool ValidateColumns(object o)
        {
            return (int) o >= 0;
        }

        private static bool ValidateRows(object o)
        {
            return (int) o >= 0;
        }

        /// <summary>
        /// Containers of removed, replaced or moved items are dropped at their generator position.
        /// Other actions are left to the next measure pass, which realizes missing containers and
        /// cleans up the rest.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        /// <summary>
        /// Copies one row of a row-major int matrix by byte offset. With 3 columns and row 2,
        /// copying starts at byte 4*3*2 = 24 and takes 12 bytes, which are elements [2,0] to [2,2].
        /// </summary>
        public static int[] GetRow(int[,] matrix, int row)
        {
            var rowLength = matrix.GetLength(1);
            var rowVector = new int[rowLength];

            var size = sizeof (Int32);
            Buffer.BlockCopy(matrix, size*rowLength*row, rowVector, 0, size*rowLength);

            return rowVector;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Must run first, because everything below uses _rows and _columns.
            UpdateComputedValues();

            var itemSize = new Size(availableSize.Width/_columns, availableSize.Height/_rows);
            var childSize = new Size(ChildWidth*_columns, ChildHeight*_rows);

            // Runs before GetVisibleRange, which reads the _viewport stored here.
            UpdateScrollInfo(availableSize);

            var range = GetVisibleRange(availableSize);

            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            // Indexes within a row are consecutive, and -1 entries only follow the last item. A
            // row that starts with -1 is therefore entirely past the end and is skipped.
            for (var rowIdx = 0; rowIdx < range.GetLength(0); rowIdx++)
            {
                var firstItem = range[rowIdx, 0];
                var row = new System.Collections.Generic.List<int>(GetRow(range, rowIdx));
                var firstInvalidItem = row.IndexOf(-1);
                if (firstInvalidItem == 0)
                    continue;
                // Takes the last valid entry. [6,7,-1] gives 7, and [6,7,8] gives 8 because
                // IndexOf returns -1.
                var lastItem = row[((firstInvalidItem > 0) ? firstInvalidItem : row.Count) - 1];

                var startPos = generator.GeneratorPositionFromIndex(firstItem);
                // An offset of 0 means the item is already realized at child Index. A non-zero
                // offset means it lies after child Index, so new children go in at Index+1.
                var childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

                // Starting is allowed at a realized item, so GenerateNext returns existing
                // containers with newlyRealized false and only new ones are inserted.
                using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    for (var itemIndex = firstItem; itemIndex <= lastItem; itemIndex++, childIndex++)
                    {
                        // Create a new element, because we're at the end of the list or
                        // the next existing element is not the one we need.
                        bool newlyRealized;
                        var child = generator.GenerateNext(out newlyRealized) as UIElement;
                        if (newlyRealized)
                        {
                            // When the insertion point is past the end of the children, the
                            // container is appended instead.
                            if (childIndex >= children.Count)
                            {
                                AddInternalChild(child);
                            }
                            else
                            {
                                InsertInternalChild(childIndex, child);
                            }
                            generator.PrepareItemContainer(child);
                        }

                        // Every realized container is measured at the fixed tile size, not at the
                        // space offered.
                        child.Measure(GetChildSize());
                    }
                }
            }

            // Realized containers whose items left the visible matrix are discarded after
            // scrolling.
            CleanUpItems(range);

            // With unconstrained width the panel asks for the whole grid. Otherwise it takes all
            // offered width and the full grid height.
            if (Double.IsInfinity(availableSize.Width))
            {
                var runWsize = new Size(_columns*ChildWidth, _rows*ChildHeight);
                return runWsize;
            }

            var retWSize = new Size(availableSize.Width, (_rows*ChildHeight));
            return retWSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;

            UpdateScrollInfo(finalSize);

            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];

                // get the index of the item that this child container holds
                var index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                ArrangeChild(index, child, finalSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Iterates backwards so that removing a child does not shift the positions of children not
        /// yet visited. Removing from both the generator and the child list keeps the two in step.
        /// </summary>
        private void CleanUpItems(int[,] range)
        {
            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            var flatRanges = new int[range.GetLength(0)*range.GetLength(1)];
            // BlockCopy counts bytes, hence the multiplication by sizeof(int). The copy keeps the
            // -1 entries.
            Buffer.BlockCopy(range, 0, flatRanges, 0, flatRanges.Length*sizeof (int));

            for (var i = children.Count - 1; i >= 0; i--)
            {
                var childGeneratorPos = new GeneratorPosition(i, 0);
                var itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (!flatRanges.Contains(itemIndex))
                {
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// The result depends only on the resolved grid and the tile size.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            return new Size((_columns*ChildWidth), (_rows*ChildHeight));
        }

        /// <summary>
        /// Returns a matrix of item indexes whose dimensions are counts of rows and columns from
        /// the first visible cell. With ChildHeight 200, offset.Y 250, a viewport height of 500 and
        /// 10 rows, the first row is 1 and the count is min(9, ceil(550/200)) = 3. With ChildWidth
        /// 200, offset.X 0, a viewport width of 650 and 3 columns, the count is min(3, 4) = 3. The
        /// first item is 3, giving rows 3–5, 6–8 and 9–11. With 10 items, entries 10 and 11 become
        /// -1.
        /// </summary>
        private int[,] GetVisibleRange(Size s)
        {
            var firstRowIdx = (int)Math.Floor(_offset.Y / ChildHeight);
            var firstColIdx = (int)Math.Floor(_offset.X / ChildWidth);
            // counted from the first visible row or column, so one cut at the top or left still
            // leaves the one cut at the bottom or right realised
            var lastRowIdx = (int)(Double.IsInfinity(_viewport.Height)
                                       ? _rows
                                       : (Math.Min(Math.Max(0, _rows - firstRowIdx), (int)Math.Ceiling((_offset.Y - firstRowIdx*ChildHeight + _viewport.Height)/ChildHeight))));
            var lastColIdx = (int)(Double.IsInfinity(_viewport.Width)
                                       ? _columns
                                       : (Math.Min(Math.Max(0, _columns - firstColIdx), (int)Math.Ceiling((_offset.X - firstColIdx*ChildWidth + _viewport.Width)/ChildWidth))));
            var firstItemIdx = firstRowIdx*_columns + firstColIdx;
            var visibleRange = new int[lastRowIdx, lastColIdx];
            var itemsOwner = ItemsControl.GetItemsOwner(this);
            var totalItemCount = itemsOwner.HasItems ? itemsOwner.Items.Count : 0;

            var itemIndex = 0;
            for (var rowIdx = 0; rowIdx < lastRowIdx; rowIdx++)
            {
                for (var colIdx = 0; colIdx < lastColIdx; colIdx++)
                {
                    itemIndex = firstItemIdx + _columns*rowIdx + colIdx;
                    visibleRange[rowIdx, colIdx] = (itemIndex < totalItemCount) ? itemIndex : -1;
                }
            }

            return visibleRange;
        }

        private Size GetChildSize()
        {
            return new Size(ChildWidth, ChildHeight);
        }

        /// <summary>
        /// Computes column and row from the index. The quotient index/(columns*rows) shifts an item
        /// right by one viewport width per full grid, and the row wraps modulo _rows. With 3
        /// columns, 2 rows, ChildHeight 200 and index 7, the column is 1, the row wraps to 0 and
        /// the quotient is 1. That gives x = viewport width + 200 and y = 0, before the offset is
        /// subtracted.
        /// </summary>
        private void ArrangeChild(int index, UIElement child, Size finalSize)
        {
            var numColumns = _columns;
            var col = index%numColumns;
            var row = index/numColumns;
            double x, y;
            int nVisibleRows = (int)Math.Floor((double)index / (double)(_columns * _rows));
            x = (nVisibleRows * _viewport.Width) + (col*ChildWidth);
            y = (row%_rows)*ChildHeight;

            // adjust for current offset.
            x -= _offset.X;
            y -= _offset.Y;
            child.Arrange(new Rect(x, y, ChildWidth, ChildHeight));
        }

        /// <summary>
        /// Notifies the ScrollViewer only when the extent or the viewport actually changed, so it
        /// re-reads the IScrollInfo properties.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            var itemsOwner = ItemsControl.GetItemsOwner(this);
            var totalItemCount = itemsOwner.HasItems ? itemsOwner.Items.Count : 0;
            var extent = CalculateExtent(availableSize, totalItemCount);

            if (extent != _extent)
            {
                _extent = extent;

                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }

            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        }

        #region IScrollInfo Members

        #region PUBLIC

        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public bool CanHorizontallyScroll
        {
            get { return _canHScroll; }
            set { _canHScroll = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return _canVScroll; }
            set { _canVScroll = value; }
        }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - _scrollLength);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + _scrollLength);
        }

        /// <summary>
        /// Reads the Rows and Columns properties, not the resolved counts. With a fixed row count
        /// and derived columns, the wheel scrolls horizontally; otherwise it scrolls vertically.
        /// </summary>
        public void MouseWheelUp()
        {
            if (Rows != 0 && Columns == 0)
            {
                SetHorizontalOffset(HorizontalOffset - _scrollLength);
            }
            else
            {
                SetVerticalOffset(VerticalOffset - _scrollLength);
            }
        }

        public void MouseWheelDown()
        {
            if (Rows != 0 && Columns == 0)
            {
                SetHorizontalOffset(HorizontalOffset + _scrollLength);
            }
            else
            {
                SetVerticalOffset(VerticalOffset + _scrollLength);
            }
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _scrollLength);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + _scrollLength);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _scrollLength);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + _scrollLength);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewport.Width);
        }

        /// <summary>
        /// Clamps the offset to [0, extent − viewport], and to 0 when the content fits. With an
        /// extent of 1000 and a viewport of 400, a request of 700 becomes 600. Invalidating measure
        /// makes the next pass realize the newly visible items.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + _viewport.Width) >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width;
                }
            }
            _offset.X = offset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Height >= _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }

            _offset.Y = offset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            InvalidateMeasure();
        }

        #endregion

        #endregion

        #region PRIVATE

        /// <summary>
        /// Fills in a count left at 0 from the item count, treating no items as one item. 10 items
        /// with 3 columns give (10+2)/3 = 4 rows. With both counts at 0, 10 items give sqrt 3.16 →
        /// 3, which is raised to 4 because 9 &lt; 10, making a 4×4 grid. A derived count is
        /// therefore at least 1, so index % _columns in ArrangeChild cannot divide by zero when at
        /// least one count is derived.
        /// </summary>
        private void UpdateComputedValues()
        {
            _columns = Columns;
            _rows = Rows;

            //if either _rows or _columns are set to 0 then treat them as dynamic and calculate that value
            if (_rows == 0 || _columns == 0)
            {
                var itemCount = 0;
                var itemsOwner = ItemsControl.GetItemsOwner(this);
                var totalItemCount = itemsOwner.HasItems ? itemsOwner.Items.Count : 0;
                itemCount = totalItemCount;

                //make sure itemCount is at least 1
                if (itemCount == 0)
                {
                    itemCount = 1;
                }

                if (_rows == 0)
                {
                    //calculate the number of rows
                    if (_columns > 0)
                    {
                        _rows = (itemCount + (_columns - 1))/_columns;
                    }
                    else
                    {
                        //since both rows and columns are dynamic assume a square
                        _rows = (int) Math.Sqrt(itemCount);
                        if ((_rows*_rows) < itemCount) _rows++;
                        _columns = _rows;
                    }
                }
                else if (_columns == 0)
                {
                    //calculate the number of columns
                    _columns = (itemCount + (_rows - 1))/_rows;
                }
            }
        }

        #endregion
    }
}
