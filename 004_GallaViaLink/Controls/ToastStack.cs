/*
 * Keeps toast content measured correctly by forcing measure passes that the layout system would
 * otherwise skip. When the panel becomes visible it invalidates its own measure and that of every
 * FrameworkElement ancestor. Each of its own measure passes then invalidates itself and every
 * FrameworkElement descendant before the ordinary StackPanel measure runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalneVio.Shell.Controls
{
    public class ToastStack : StackPanel
    {
        public ToastStack()
        {
            this.IsVisibleChanged += ToastStack_IsVisibleChanged;
        }

        // helper method
        private static IEnumerable<FrameworkElement> EnumerateChildrenRecursive(FrameworkElement fe)
        {
            // The element itself is yielded first, so the caller's loop includes the panel as well
            // as its descendants.
            yield return fe;

            var childrenCount = VisualTreeHelper.GetChildrenCount(fe);
            for (int idxChild = 0; idxChild < childrenCount; idxChild++)
            {
                var child = VisualTreeHelper.GetChild(fe, idxChild);
                // A visual child that is not a FrameworkElement is skipped together with its whole
                // subtree.
                var feChild = child as FrameworkElement;
                if (feChild != null)
                {
                    foreach (var r in EnumerateChildrenRecursive(feChild))
                    {
                        yield return r;
                    }
                }
            }
        }

        private void ToastStack_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                // workaround the WPF bug the causes the using control to get incorrect Width+Height in it's OnMeasure when switching back to it
                // http://stackoverflow.com/questions/927573/force-framework-element-in-wpf-to-rerender

                this.InvalidateMeasure();
                // The walk stops at the first visual parent that is not a FrameworkElement, or at
                // the root.
                for (FrameworkElement e2 = VisualTreeHelper.GetParent(this) as FrameworkElement; e2 != null; e2 = VisualTreeHelper.GetParent(e2) as FrameworkElement)
                {
                    e2.InvalidateMeasure();
                }
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The tree is copied into a list first, so every element is gathered before any of
            // them is invalidated.
            var listChildren = EnumerateChildrenRecursive(this).ToList();
            foreach (var childFE in listChildren)
            {
                childFE.InvalidateMeasure();
            }

            return base.MeasureOverride(availableSize);
        }
    }
}
