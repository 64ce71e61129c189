using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValdeTec.Controls
{
    /// <summary>
    /// ScrollViewer for a ListBox template (x:Name "listBoxDragSelectViewer") that selects the items a
    /// mouse drag started on empty space sweeps over. With isOriDrop set, the drag is left to the
    /// ListBox's own handling.
    /// </summary>
    public class ListBoxDragSelectViewer : ScrollViewer
    {
        public bool isOriDrop;

        private Point? dragStart;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragStart = null;
            if (isOriDrop || TemplatedParent is not ListBox listBox)
            {
                return;
            }
            // Only a press outside every item starts a sweep, so clicks and drags on items behave as
            // before.
            if (ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) == null)
            {
                dragStart = e.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (dragStart == null || isOriDrop || e.LeftButton != MouseButtonState.Pressed || TemplatedParent is not ListBox listBox)
            {
                return;
            }
            var rect = new Rect(dragStart.Value, e.GetPosition(this));
            foreach (var item in listBox.Items)
            {
                if (listBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem container && container.IsVisible)
                {
                    var bounds = container.TransformToAncestor(this).TransformBounds(new Rect(container.RenderSize));
                    container.IsSelected = bounds.IntersectsWith(rect);
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            dragStart = null;
        }
    }
}
