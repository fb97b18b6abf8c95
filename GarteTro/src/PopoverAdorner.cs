/*
 * Draws one bordered box under the adorned element, with its right edge lined up with the
 * element's right edge. The border is added as a visual child in the constructor and reported
 * through VisualChildrenCount and GetVisualChild, so layout and rendering reach it. Content swaps
 * what the border holds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GarteTro
{
    /// <summary>
    /// Shows its Content in a bordered box just under the adorned element, right-aligned with it.
    /// </summary>
    public class PopoverAdorner : Adorner
    {
        private readonly Border mPopover = new Border
        {
            Background = Brushes.White,
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(4)
        };

        public PopoverAdorner(UIElement adornedElement) : base(adornedElement)
        {
            AddVisualChild(mPopover);
        }

        public UIElement Content
        {
            get { return mPopover.Child; }
            set { mPopover.Child = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return mPopover;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Infinite space lets the box take its natural size, whatever the adorned element's
            // size.
            mPopover.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return mPopover.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // For example, an element of 200×30 with a box of 80×40 puts the box at (120, 30). A
            // box wider than the element gets a negative x and extends to the left.
            Point corner = new Point(AdornedElement.RenderSize.Width - mPopover.DesiredSize.Width, AdornedElement.RenderSize.Height);
            mPopover.Arrange(new Rect(corner, mPopover.DesiredSize));
            return finalSize;
        }
    }
}
