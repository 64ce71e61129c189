/*
 * Panel that places every child at the same spot. Each child is measured against the full
 * constraint, and the panel asks for the largest width and largest height among its children. Each
 * child is then arranged over the whole final size.
 */
using System;
using System.Linq;

namespace ValdeTec.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class SimplePanel : Panel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();

            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    element.Measure(constraint);
                    // Width and height are maximised separately, so children of 100x20 and 40x60
                    // give 100x60.
                    size.Width = Math.Max(size.Width, element.DesiredSize.Width);
                    size.Height = Math.Max(size.Height, element.DesiredSize.Height);
                }
            }

            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement element in InternalChildren)
            {
                element?.Arrange(new Rect(arrangeSize));
            }

            return arrangeSize;
        }
    }
}
