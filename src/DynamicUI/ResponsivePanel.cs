/*
 * Lays out its visible children side by side when its usable width reaches Breakpoint, and stacks
 * them top to bottom when that width is smaller. It often sits where the offered width is
 * infinite, such as inside a ScrollViewer. So it works out a usable width from the nearest
 * ScrollViewer ancestor or from the window, and listens to that ScrollViewer's SizeChanged so a
 * width change remeasures it. MeasureOverride decides the mode and stores it in the read-only
 * IsVertical property, which ArrangeOverride then reads. Arrangement therefore follows the last
 * measure. In side-by-side mode, children with the attached IsFillWidth set share the width the
 * other children leave, in proportion to their attached Weight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galdemex.Windows.DynamicUI
{
    /// <summary>
    /// Genişliğe göre yatay (yan yana) veya dikey (alt alta) düzeni otomatik uygular.
    /// </summary>
    public class ResponsivePanel : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Width below which the children are stacked. A panel exactly this wide stays horizontal,
        /// since the test is strictly less than.
        /// </summary>
        public const double DefaultBreakpoint = 550.0;

        /// <summary>
        /// Registered with AffectsMeasure, so a new breakpoint re-runs MeasureOverride, where the
        /// mode is chosen.
        /// </summary>
        public static readonly DependencyProperty BreakpointProperty =
            DependencyProperty.Register(nameof(Breakpoint), typeof(double), typeof(ResponsivePanel),
                new FrameworkPropertyMetadata(DefaultBreakpoint, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double Breakpoint
        {
            get => (double)GetValue(BreakpointProperty);
            set => SetValue(BreakpointProperty, value);
        }

        /// <summary>
        /// Writable only through this key, which MeasureOverride uses. AffectsArrange makes a mode
        /// flip re-run ArrangeOverride, and outside code can read IsVertical but not set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsVerticalPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsVertical), typeof(bool), typeof(ResponsivePanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty IsVerticalProperty = IsVerticalPropertyKey.DependencyProperty;

        public bool IsVertical => (bool)GetValue(IsVerticalProperty);

        /// <summary>
        /// The ScrollViewer whose SizeChanged handler is attached. RefreshWidthSource and
        /// OnUnloaded keep the subscription and this field in step.
        /// </summary>
        private ScrollViewer _cachedScrollViewer;

        public static void SetWeight(UIElement element, double value) => element.SetValue(WeightProperty, value);
        public static double GetWeight(UIElement element) => (double)element.GetValue(WeightProperty);
        /// <summary>
        /// Relative share of the leftover width for fill children in horizontal mode. Zero or
        /// negative weights count as 1, and the default of 1 gives equal shares.
        /// </summary>
        public static readonly DependencyProperty WeightProperty =
            DependencyProperty.RegisterAttached("Weight", typeof(double), typeof(ResponsivePanel), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static void SetIsFillWidth(UIElement element, bool value) => element.SetValue(IsFillWidthProperty, value);
        public static bool GetIsFillWidth(UIElement element) => (bool)element.GetValue(IsFillWidthProperty);
        /// <summary>
        /// Defaults to true, so a child takes part in the weighted split unless set to false. A
        /// child set to false keeps its desired width.
        /// </summary>
        public static readonly DependencyProperty IsFillWidthProperty =
            DependencyProperty.RegisterAttached("IsFillWidth", typeof(bool), typeof(ResponsivePanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public ResponsivePanel()
        {
            // Loaded re-attaches the ScrollViewer listener that Unloaded removes, so a panel taken
            // out of a tree and put back keeps tracking width.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // A new parent can mean a different enclosing ScrollViewer.
            RefreshWidthSource();
        }

        private void RefreshWidthSource()
        {
            var scrollViewer = FindVisualOrLogicalAncestor<ScrollViewer>(this);
            // Comparing references keeps the handler from being attached twice to the same
            // ScrollViewer, and the old one is detached before the field is replaced. Measure is
            // invalidated only when a new ScrollViewer is found, since its width may change the
            // mode.
            if (!ReferenceEquals(_cachedScrollViewer, scrollViewer))
            {
                if (_cachedScrollViewer != null)
                    _cachedScrollViewer.SizeChanged -= OnScrollViewerSizeChanged;

                _cachedScrollViewer = scrollViewer;

                if (_cachedScrollViewer != null)
                {
                    _cachedScrollViewer.SizeChanged += OnScrollViewerSizeChanged;
                    InvalidateMeasure();
                }
            }
        }

        private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width feeds the breakpoint test, so height-only changes are ignored.
            if (e.WidthChanged)
                InvalidateMeasure();
        }

        private double GetEffectiveAvailableWidth(Size availableSize)
        {
            // A finite, positive offered width is used directly. The fallbacks below apply only
            // when the parent offers infinity or no width.
            if (!double.IsPositiveInfinity(availableSize.Width) && availableSize.Width > 0)
                return availableSize.Width;

            // ViewportWidth is the visible content area of the ScrollViewer. ActualWidth is used
            // when the viewport has no width yet.
            var scrollViewer = _cachedScrollViewer ?? FindVisualOrLogicalAncestor<ScrollViewer>(this);
            if (scrollViewer != null)
            {
                if (scrollViewer.ViewportWidth > 0)
                    return scrollViewer.ViewportWidth;

                if (scrollViewer.ActualWidth > 0)
                    return scrollViewer.ActualWidth;
            }

            var window = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (window != null)
            {
                // ActualWidth is 0 before the window's first layout, so the set Width is used
                // then. Width can be NaN when unset, hence the NaN check.
                double windowWidth = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                if (windowWidth > 0 && !double.IsNaN(windowWidth))
                {
                    // The scale comes from the window when it implements IThemeContext, otherwise
                    // from ScaleManager.CurrentScale. A window 1100 wide at scale 1.25 yields 880.
                    // A scale within 0.001 of 1, or one that is not positive, leaves the width
                    // unchanged.
                    double scale = (window as Galdemex.Windows.DynamicUI.IThemeContext)?.UiScale ?? Galdemex.Windows.ScaleManager.CurrentScale;
                    return scale > 0 && Math.Abs(scale - 1.0) > 0.001
                        ? windowWidth / scale
                        : windowWidth;
                }
            }

            // Nothing better was found, so the offered value is returned as is. An infinite result
            // keeps MeasureOverride horizontal.
            return availableSize.Width;
        }

        /// <summary>
        /// Walks up from current, which is itself tested first. It prefers the visual parent, then
        /// the logical parent, then FrameworkElement.Parent, and returns null when no ancestor of
        /// type T exists.
        /// </summary>
        private static T FindVisualOrLogicalAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T typed)
                    return typed;

                DependencyObject parent = null;

                try
                {
                    // VisualTreeHelper.GetParent throws for objects that are neither Visual nor
                    // Visual3D. The catch lets the walk fall back to the logical tree.
                    parent = VisualTreeHelper.GetParent(current);
                }
                catch
                {
                    // ignore visual-tree limitations
                }

                if (parent == null)
                {
                    try
                    {
                        parent = LogicalTreeHelper.GetParent(current);
                    }
                    catch
                    {
                        // ignore logical-tree limitations
                    }
                }

                if (parent == null && current is FrameworkElement fe)
                    parent = fe.Parent;

                current = parent;
            }

            return null;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Refreshing on every measure also picks up a ScrollViewer that appears after Loaded.
            RefreshWidthSource();
            double effectiveWidth = GetEffectiveAvailableWidth(availableSize);
            // An infinite width counts as horizontal; otherwise the width is compared with
            // Breakpoint. IsVertical is written only when the mode changes.
            bool isVertical = !double.IsPositiveInfinity(effectiveWidth) && effectiveWidth < Breakpoint;
            if (IsVertical != isVertical)
                SetValue(IsVerticalPropertyKey, isVertical);

            if (isVertical)
            {
                double totalHeight = 0;
                double maxWidth = 0;
                // Children are offered the effective width when it is usable, so their content can
                // fit that width. Otherwise they get the raw offered width, either infinite or
                // clamped at 0.
                double constrainedWidth = !double.IsPositiveInfinity(effectiveWidth) && effectiveWidth > 0
                    ? effectiveWidth
                    : double.IsPositiveInfinity(availableSize.Width)
                        ? double.PositiveInfinity
                        : Math.Max(0, availableSize.Width);

                foreach (UIElement child in InternalChildren)
                {
                    if (child is null || child.Visibility == Visibility.Collapsed) continue;
                    // Infinite height lets each child take its full height, and the panel's height
                    // is their sum.
                    child.Measure(new Size(constrainedWidth, double.PositiveInfinity));
                    totalHeight += child.DesiredSize.Height;
                    maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                }
                
                // Width is at least the effective width so the stack fills it, but grows to the
                // widest child.
                return new Size(
                    !double.IsPositiveInfinity(effectiveWidth) && effectiveWidth > 0
                        ? Math.Max(effectiveWidth, maxWidth)
                        : double.IsPositiveInfinity(availableSize.Width)
                            ? maxWidth
                            : Math.Max(availableSize.Width, maxWidth),
                    totalHeight);
            }

            // Yatay Mod
            double constraintWidth = !double.IsPositiveInfinity(effectiveWidth) && effectiveWidth > 0
                ? effectiveWidth
                : availableSize.Width;

            // Sınır yoksa ResponsivePanel çocukların istenen genişlikleri toplamı kadar uzar
            if (double.IsPositiveInfinity(constraintWidth))
            {
                // With no width limit, every child gets its desired width, and weights and
                // IsFillWidth are ignored.
                double sum = 0, maxH = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child is null || child.Visibility == Visibility.Collapsed) continue;
                    child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                    sum += child.DesiredSize.Width;
                    maxH = Math.Max(maxH, child.DesiredSize.Height);
                }
                return new Size(sum, maxH);
            }

            // Sınır varsa Weight oranlarına göre sığdır, MinWidth'leri kontrol et
            double totalMinWidth = 0;
            double totalDesiredWidth = 0;
            double totalWeight = 0;

            // In the first pass, fixed children are measured at the full constraint to learn their
            // width, and fill children only add their weight. Every child's positive MinWidth is
            // summed.
            foreach (UIElement child in InternalChildren)
            {
                if (child is null || child.Visibility == Visibility.Collapsed) continue;
                
                if (!GetIsFillWidth(child))
                {
                    child.Measure(new Size(constraintWidth, availableSize.Height));
                    totalDesiredWidth += child.DesiredSize.Width;
                }
                else
                {
                    double weight = GetWeight(child);
                    totalWeight += weight > 0 ? weight : 1;
                }

                if (child is FrameworkElement fe && fe.MinWidth > 0)
                    totalMinWidth += fe.MinWidth;
            }

            // Fill children share what the fixed children leave, never less than 0. Example: a
            // constraint of 600, one fixed child of 100 and fill weights 1 and 2 split the
            // remaining 500 into about 166.7 and 333.3.
            double remainingWidth = Math.Max(0, constraintWidth - totalDesiredWidth);
            double maxHeight = 0;
            double totalActualWidth = totalDesiredWidth;

            foreach (UIElement child in InternalChildren)
            {
                if (child is null || child.Visibility == Visibility.Collapsed) continue;
                
                if (GetIsFillWidth(child))
                {
                    double weight = GetWeight(child);
                    double childWidth = totalWeight > 0 ? remainingWidth * ((weight > 0 ? weight : 1) / totalWeight) : 0;

                    // A share below the child's MinWidth is raised to it, so the row can end up
                    // wider than the constraint.
                    if (child is FrameworkElement fe && fe.MinWidth > 0 && childWidth < fe.MinWidth)
                        childWidth = fe.MinWidth;

                    child.Measure(new Size(Math.Max(0, childWidth), availableSize.Height));
                    totalActualWidth += child.DesiredSize.Width;
                }
                
                // Height covers every visible child, including fixed children measured in the
                // first pass.
                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
            }

            // Reports at least the constraint, the widths actually measured, and the sum of
            // MinWidths.
            return new Size(Math.Max(constraintWidth, Math.Max(totalActualWidth, totalMinWidth)), maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The width is worked out again here rather than stored, while the mode comes from
            // IsVertical as set by the last measure.
            double effectiveWidth = GetEffectiveAvailableWidth(finalSize);
            double actualWidth = !double.IsPositiveInfinity(effectiveWidth) && effectiveWidth > 0
                ? Math.Max(finalSize.Width, effectiveWidth)
                : finalSize.Width;

            if (IsVertical)
            {
                double y = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child is null || child.Visibility == Visibility.Collapsed) continue;

                    // Stretch is written onto the child itself and stays set after the panel
                    // returns to horizontal mode.
                    if (child is FrameworkElement fe)
                        fe.HorizontalAlignment = HorizontalAlignment.Stretch;

                    // Each child spans the panel width or its own desired width, whichever is
                    // greater, at its measured height.
                    double width = Math.Max(actualWidth, child.DesiredSize.Width);
                    double height = child.DesiredSize.Height;
                    child.Arrange(new Rect(0, y, width, height));
                    y += height;
                }
                return new Size(actualWidth, y);
            }
            else
            {
                // The weighted split is worked out again from the DesiredSize values, this time
                // over the arranged width.
                double totalDesiredWidth = 0;
                double totalWeight = 0;

                foreach (UIElement child in InternalChildren)
                {
                    if (child is null || child.Visibility == Visibility.Collapsed) continue;
                    if (!GetIsFillWidth(child))
                    {
                        totalDesiredWidth += child.DesiredSize.Width;
                    }
                    else
                    {
                        double weight = GetWeight(child);
                        totalWeight += weight > 0 ? weight : 1;
                    }
                }

                double remainingWidth = Math.Max(0, actualWidth - totalDesiredWidth);

                double x = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child is null || child.Visibility == Visibility.Collapsed) continue;
                    double childWidth;
                    if (!GetIsFillWidth(child))
                    {
                        childWidth = child.DesiredSize.Width;
                    }
                    else
                    {
                        double weight = GetWeight(child);
                        childWidth = totalWeight > 0 ? remainingWidth * ((weight > 0 ? weight : 1) / totalWeight) : 0;
                    }

                    // The MinWidth floor applies to every visible child here, fixed or fill.
                    if (child is FrameworkElement fe && fe.MinWidth > 0 && childWidth < fe.MinWidth)
                        childWidth = fe.MinWidth;

                    child.Arrange(new Rect(x, 0, Math.Max(0, childWidth), finalSize.Height));
                    // x advances by the floored width, so a child raised to its MinWidth pushes
                    // the following ones right. The returned width then grows to x.
                    x += childWidth;
                }
                return new Size(Math.Max(actualWidth, x), finalSize.Height);
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshWidthSource();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_cachedScrollViewer != null)
            {
                // Detaching lets the ScrollViewer's event drop its reference to this panel.
                // OnLoaded attaches it again if the panel returns.
                _cachedScrollViewer.SizeChanged -= OnScrollViewerSizeChanged;
                _cachedScrollViewer = null;
            }
        }
    }
}
