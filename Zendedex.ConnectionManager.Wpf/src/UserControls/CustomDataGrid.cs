/*
 * A DataGrid that asks its owner for more rows through ScrollPagingAction. It does so when the
 * user scrolls its inner ScrollViewer to the bottom, or when the grid grows taller than its rows.
 * Loaded wires the scroll and size handlers and caches the ScrollViewer found by GetVisualChild.
 * After each paging call, the view is moved just above the bottom, so that scrolling down again
 * reaches the bottom and pages again. A three-sample history of content offsets stops this once
 * loading no longer moves the content. Rows are created as CustomDataGridRow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// Row height in whole pixels, taken from the first scroll event as ExtentHeight /
        /// Items.Count, for example 500 / 20 = 25. It is recomputed while it is 0 or less.
        /// </summary>
        private int _rowHeight = 0;
        private int _offSetForLoading = 0;
        private ScrollViewer _verticalSViewer = null;
        /// <summary>
        /// The offset left by the last paging pass. If the next pass ends no further down, the view
        /// is nudged again.
        /// </summary>
        double prevVerticalOffset = 0.0;
        int prevItemsCount = 0;
        /// <summary>
        /// The last three ContentVerticalOffset samples, oldest first, shifted along by
        /// IsEndOfPageDetected.
        /// </summary>
        private int[] pageCounts = new int[3];

        public CustomDataGrid()
        {
            this.Loaded += CustomDataGrid_Loaded;
        }

        public static readonly DependencyProperty GroupStyleHeaderProperty =
            DependencyProperty.Register("GroupStyleHeader", typeof(string),
                        typeof(CustomDataGrid), new PropertyMetadata(GroupStyleHeaderChanged));

        public static readonly DependencyProperty ScrollPagingActionProperty =
                DependencyProperty.Register("ScrollPagingAction", typeof(Action),
                typeof(CustomDataGrid), new PropertyMetadata(ScrollPagingActionChanged));

        void CustomDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription when Loaded fires more than once.
            this.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollViewer_ScrollChanged));
            this.SizeChanged -= CustomDataGrid_SizeChanged;
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollViewer_ScrollChanged));
            this.SizeChanged += CustomDataGrid_SizeChanged;
            if (_verticalSViewer == null)
            {
                _verticalSViewer = GetVisualChild<ScrollViewer>(this);
            }
        }

        private void CustomDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ScrollPagingAction != null)
            {
                // Only a change in height can open empty space below the rows, so width changes
                // are ignored.
                if(e.WidthChanged)
                {
                    return;
                }
                if (_verticalSViewer == null)
                {
                    // Cached after the first lookup.
                    _verticalSViewer = GetVisualChild<ScrollViewer>(this);
                }
                if(_verticalSViewer != null)
                {
                   var viewPortHeight = _verticalSViewer.ViewportHeight;
                   var extentHeight = _verticalSViewer.ExtentHeight;

                    // When the viewport is taller than the extent (for example 600 against 400),
                    // there is no scroll bar to reach the bottom with, so the next page is loaded
                    // to fill the gap.
                    if (viewPortHeight > extentHeight)
                    {
                         ScrollPagingAction();
                    }
                }
            }
        }

        /// <summary>
        /// scroll viewer to load/update new data in the datasource for a better user experience
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ScrollPagingAction != null)
            {
                if (_rowHeight <= 0)
                {
                    _rowHeight = (int)(e.ExtentHeight / this.Items.Count);
                }

                if (_offSetForLoading <= 0)
                {
                    CalculateVerticalOffSet(_rowHeight, this.Items.Count, (int)e.ViewportHeight);
                }

                if (_verticalSViewer != null)
                {
                    // The offset equals its maximum only at the bottom. For example, with extent
                    // 1000 and viewport 300, that is offset 700.
                    if (_verticalSViewer.VerticalOffset == (_verticalSViewer.ExtentHeight - _verticalSViewer.ViewportHeight))
                    {
                        // Content that fits without scrolling sits at offset 0. The size handler
                        // pages in that case instead.
                        if (_verticalSViewer.VerticalOffset > 0)
                        {
                            ScrollPagingAction();
                            // This check runs after paging. If three samples in a row are equal
                            // (for example 700, 700, 700), loading has stopped moving the content,
                            // so the event's offset is restored and the pass ends.
                            if (IsEndOfPageDetected())
                            {
                                _verticalSViewer.ScrollToVerticalOffset(e.VerticalOffset);
                                return;
                            }
                            CalculateVerticalOffSet(_rowHeight, this.Items.Count, (int)e.ViewportHeight);
                            // This moves to extent minus 1.01 times the viewport, so the view sits
                            // 1% of the viewport above the bottom. For example, 1000 - 303 = 697.
                            // Math.Abs keeps the target non-negative when the viewport exceeds the
                            // extent.
                            _verticalSViewer.ScrollToVerticalOffset(Math.Abs(_verticalSViewer.ExtentHeight - (_verticalSViewer.ViewportHeight * 1.01)));
                            if (_verticalSViewer.VerticalOffset == e.VerticalOffset && e.VerticalChange == 1)
                            {
                                //WPF is overlooking last row while selecting with arrow keys. bringing the last item on view to make it work fine.
                                ScrollIntoView(this.Items[this.Items.Count - 1]);
                            }

                            // If the offset has not passed the previous pass's offset, the view
                            // jumps to the bottom and then to one pixel above the event's offset.
                            if (prevVerticalOffset >= _verticalSViewer.VerticalOffset)
                            {
                                _verticalSViewer.ScrollToBottom();
                                _verticalSViewer.ScrollToVerticalOffset(e.VerticalOffset - 1);
                            }
                            prevItemsCount = this.Items.Count;
                            prevVerticalOffset = _verticalSViewer.VerticalOffset;
                        }
                    }
                }
            }
        }

        private bool IsEndOfPageDetected()
        {
            Boolean _eop = false;
            // Shifts the history one slot and appends the current content offset.
            pageCounts[0] = pageCounts[1];
            pageCounts[1] = pageCounts[2];
            pageCounts[2] = (int)_verticalSViewer.ContentVerticalOffset;
            if (pageCounts[2] == pageCounts[1])
            {
                if (pageCounts[1] == pageCounts[0])
                {
                    _eop = true;
                }
            }
            return _eop;
        }


        /// <summary>
        /// founding the vertical scroll offset to assign value for _offSetForLoading
        /// </summary>
        /// <param name="rowHeight">individual row height</param>
        /// <param name="totalRowCount">total row count</param>
        /// <param name="viewportHeight">viewport height of scrollviewer</param>
        private void CalculateVerticalOffSet(int rowHeight, int totalRowCount, int viewportHeight)
        {
            // The rows' total height minus the viewport, for example 25 * 20 - 300 = 200.
            _offSetForLoading = rowHeight * totalRowCount - viewportHeight;
        }

        /// <summary>
        /// used to find the child scroll viewer of the datagrid to capture scroll event in general
        /// </summary>
        /// <typeparam name="T">returns the scrollviewer type</typeparam>
        /// <param name="parent">Datagrid reference</param>
        /// <returns></returns>
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            // A depth-first search: each child is tested itself, then its whole subtree, before
            // the next sibling. The first match is returned, or null when there is none.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }




        public string GroupStyleHeader
        {
            get { return (string)this.GetValue(GroupStyleHeaderProperty); }
            set { this.SetValue(GroupStyleHeaderProperty, value); }
        }

        private static void GroupStyleHeaderChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// The callback that loads the next page. While it is null, both the scroll handler and the
        /// size handler do nothing.
        /// </summary>
        public Action ScrollPagingAction
        {
            get
            {
                return (Action)this.GetValue(ScrollPagingActionProperty);
            }
            set
            {
                this.SetValue(ScrollPagingActionProperty, value);
            }
        }

        private static void ScrollPagingActionChanged(object sender, DependencyPropertyChangedEventArgs args)
        {

        }

        // Prevents the users from selecting content in the grid's empty area.
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        { }

        /// <summary>
        /// Every row container this grid creates is a CustomDataGridRow, which gives rows the
        /// IsMultiSelected property.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomDataGridRow();
        }
    }
}
