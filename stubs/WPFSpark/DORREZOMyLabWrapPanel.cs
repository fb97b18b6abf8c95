// Replacement of WPFSpark (stand-in; no registry serves it here): a panel that lays its
// ItemsSource items out in a wrapping grid of ItemWidth x ItemHeight cells and lets the user drag
// one to a new place, raising OnDragBegin and then OnDragEnd with the new order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace WPFSpark
{
    public class FluidDragEndArgs : EventArgs
    {
        public List<UIElement> NewlyOrderedElements { get; private set; }

        public FluidDragEndArgs(List<UIElement> theNewlyOrderedElements)
        {
            NewlyOrderedElements = theNewlyOrderedElements;
        }
    }

    public class DORREZOMyLabWrapPanel<T> : Panel where T : UIElement
    {
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double),
            typeof(DORREZOMyLabWrapPanel<T>), new FrameworkPropertyMetadata(245.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double),
            typeof(DORREZOMyLabWrapPanel<T>), new FrameworkPropertyMetadata(280.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public event EventHandler OnDragBegin;
        public event EventHandler<FluidDragEndArgs> OnDragEnd;

        IEnumerable<T> mItemsSource;
        readonly List<UIElement> mOrder = new List<UIElement>();   //the children as shown, live during a drag
        UIElement mDragged;
        Point mGrabOffset, mDragPosition;
        int mColumns = 1;

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        /// The items become the panel's children, in order, each draggable.
        /// </summary>
        public IEnumerable<T> ItemsSource
        {
            get { return mItemsSource; }
            set
            {
                mItemsSource = value;
                mDragged = null;
                Children.Clear();
                mOrder.Clear();
                if (value == null) { return; }
                foreach (T anItem in value)
                {
                    Children.Add(anItem);
                    mOrder.Add(anItem);
                    BehaviorCollection aBehaviors = Interaction.GetBehaviors(anItem);
                    if (!aBehaviors.OfType<DORREZOMyLabMouseDragBehavior<T>>().Any())
                    {
                        aBehaviors.Add(new DORREZOMyLabMouseDragBehavior<T>());
                    }
                }
            }
        }

        protected override Size MeasureOverride(Size theAvailableSize)
        {
            int aCount = Children.Count;
            mColumns = double.IsInfinity(theAvailableSize.Width) ? Math.Max(1, aCount)
                : Math.Max(1, (int)(theAvailableSize.Width / ItemWidth));
            foreach (UIElement aChild in Children) { aChild.Measure(new Size(ItemWidth, ItemHeight)); }
            int aRows = (aCount + mColumns - 1) / mColumns;
            return new Size(Math.Min(aCount, mColumns) * ItemWidth, aRows * ItemHeight);
        }

        protected override Size ArrangeOverride(Size theFinalSize)
        {
            for (int i = 0; i < mOrder.Count; i++)
            {
                Point aCorner = new Point(i % mColumns * ItemWidth, i / mColumns * ItemHeight);
                if (mOrder[i] == mDragged) { aCorner = mDragPosition - (Vector)mGrabOffset; }
                mOrder[i].Arrange(new Rect(aCorner, new Size(ItemWidth, ItemHeight)));
            }
            return theFinalSize;
        }

        internal void BeginDrag(UIElement theElement, Point theGrabOffset, Point thePosition)
        {
            mDragged = theElement;
            mGrabOffset = theGrabOffset;
            mDragPosition = thePosition;
            SetZIndex(theElement, 1);
            if (OnDragBegin != null) OnDragBegin(this, EventArgs.Empty);
        }

        /// <summary>
        /// The dragged item follows the pointer, and takes the place of the cell under it.
        /// </summary>
        internal void DragTo(Point thePosition)
        {
            if (mDragged == null) { return; }
            mDragPosition = thePosition;
            int aColumn = Math.Min(mColumns - 1, Math.Max(0, (int)(thePosition.X / ItemWidth)));
            int aRow = Math.Max(0, (int)(thePosition.Y / ItemHeight));
            int anIndex = Math.Min(mOrder.Count - 1, aRow * mColumns + aColumn);
            mOrder.Remove(mDragged);
            mOrder.Insert(anIndex, mDragged);
            InvalidateArrange();
        }

        internal void EndDrag()
        {
            if (mDragged == null) { return; }
            SetZIndex(mDragged, 0);
            mDragged = null;
            InvalidateArrange();
            if (OnDragEnd != null) OnDragEnd(this, new FluidDragEndArgs(new List<UIElement>(mOrder)));
        }
    }

    /// <summary>
    /// Lets its element be dragged within the DORREZOMyLabWrapPanel that holds it: a press and a
    /// move past the system's drag distance start the drag, the release ends it.
    /// </summary>
    public class DORREZOMyLabMouseDragBehavior<T> : Behavior<T> where T : UIElement
    {
        Point mPressPoint;
        bool mPressed, mDragging;

        DORREZOMyLabWrapPanel<T> Panel
        {
            get { return VisualTreeHelper.GetParent(AssociatedObject) as DORREZOMyLabWrapPanel<T>; }
        }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += OnPress;
            AssociatedObject.PreviewMouseMove += OnMove;
            AssociatedObject.PreviewMouseLeftButtonUp += OnRelease;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= OnPress;
            AssociatedObject.PreviewMouseMove -= OnMove;
            AssociatedObject.PreviewMouseLeftButtonUp -= OnRelease;
        }

        void OnPress(object theSender, MouseButtonEventArgs theArgs)
        {
            mPressed = true;
            mPressPoint = theArgs.GetPosition(AssociatedObject);
        }

        void OnMove(object theSender, MouseEventArgs theArgs)
        {
            DORREZOMyLabWrapPanel<T> aPanel = Panel;
            if (!mPressed || aPanel == null) { return; }
            if (theArgs.LeftButton != MouseButtonState.Pressed)
            {
                OnRelease(theSender, null);
                return;
            }
            if (!mDragging)
            {
                Vector aMove = theArgs.GetPosition(AssociatedObject) - mPressPoint;
                if (Math.Abs(aMove.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(aMove.Y) < SystemParameters.MinimumVerticalDragDistance) { return; }
                mDragging = true;
                AssociatedObject.CaptureMouse();
                aPanel.BeginDrag(AssociatedObject, mPressPoint, theArgs.GetPosition(aPanel));
            }
            aPanel.DragTo(theArgs.GetPosition(aPanel));
            theArgs.Handled = true;
        }

        void OnRelease(object theSender, MouseButtonEventArgs theArgs)
        {
            mPressed = false;
            if (!mDragging) { return; }
            mDragging = false;
            AssociatedObject.ReleaseMouseCapture();
            if (theArgs != null) { theArgs.Handled = true; }
            DORREZOMyLabWrapPanel<T> aPanel = Panel;
            if (aPanel != null) { aPanel.EndDrag(); }
        }
    }
}
