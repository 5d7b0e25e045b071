/*
 * Clips a hosted native browser window so that it shows only inside the visible part of its WPF
 * host. The clip starts as the browser's screen rectangle and is narrowed by the form header, the
 * status bar, each enclosing scroll viewport and any clipping ancestor, then applied as a window
 * region. Scroll, reveal and load-completed events all call UpdateClipRegion again. The methods
 * share the host, the cached parent window, the set of hooked scroll viewers and the reveal and
 * settle timers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Galdemex.Windows;

namespace Galdemex.Windows.DynamicUI;

public partial class ViewGenerator
{
    private sealed partial class HtmlHostState
    {
        internal void UpdateClipRegion()
        {
            try
            {
                IntPtr windowHandle = GetInternalBrowserHwnd();
                // If there is no native handle or the host has no size yet, the call returns early
                // and the region set last time stays in place.
                if (windowHandle == IntPtr.Zero || !host.IsLoaded || host.ActualWidth <= 0.0 || host.ActualHeight <= 0.0)
                {
                    return;
                }
                // PointToScreen throws for a visual with no presentation source, so an unconnected
                // host is skipped before any screen conversion.
                if (PresentationSource.FromVisual(host) == null)
                {
                    return;
                }
                RECT windowRect;
                if (!GetWindowRect(windowHandle, out windowRect) || windowRect.Width <= 0 || windowRect.Height <= 0)
                {
                    return;
                }
                // These four screen-space edges start at the browser's own rectangle and can only
                // shrink from here, through Math.Max on left and top and Math.Min on right and
                // bottom.
                int left = windowRect.Left;
                int top = windowRect.Top;
                int right = windowRect.Right;
                int bottom = windowRect.Bottom;
                // The parent window is looked up only once and then cached for later calls.
                if (parentWindow == null)
                {
                    parentWindow = Window.GetWindow(host);
                }
                DynamicFormWindow formWindow = parentWindow as DynamicFormWindow;
                DependencyObject ancestor;
                int regionLeft;
                int regionTop;
                int regionRight;
                int regionBottom;
                IntPtr region;
                if (formWindow != null && formWindow.IsLoaded)
                {
                    if (formWindow.HeaderGrid != null && formWindow.HeaderGrid.IsLoaded && formWindow.HeaderGrid.ActualHeight > 0.0)
                    {
                        try
                        {
                            Point headerBottom = formWindow.HeaderGrid.PointToScreen(new Point(formWindow.HeaderGrid.ActualWidth, formWindow.HeaderGrid.ActualHeight));
                            // The top edge is rounded up and the bottom edge below is rounded
                            // down, so a partly covered pixel row is clipped away rather than
                            // drawn over the header or status bar.
                            top = Math.Max(top, (int)Math.Ceiling(headerBottom.Y));
                        }
                        catch
                        {
                        }
                    }
                    if (formWindow.StatusBar != null && formWindow.StatusBar.IsLoaded && formWindow.StatusBar.ActualHeight > 0.0)
                    {
                        try
                        {
                            Point footerTop = formWindow.StatusBar.PointToScreen(new Point(0.0, 0.0));
                            bottom = Math.Min(bottom, (int)Math.Floor(footerTop.Y));
                        }
                        catch
                        {
                        }
                    }
                }
                else if (parentWindow != null && parentWindow.IsLoaded)
                {
                    // Windows other than DynamicFormWindow have no named status bar, so the first
                    // StatusBar found in the visual tree is used instead.
                    StatusBar statusBar = ViewGenerator.GetVisualChild<StatusBar>(parentWindow);
                    if (statusBar != null && statusBar.IsLoaded && statusBar.ActualHeight > 0.0)
                    {
                        try
                        {
                            Point statusBarTop = statusBar.PointToScreen(new Point(0.0, 0.0));
                            bottom = Math.Min(bottom, (int)Math.Floor(statusBarTop.Y));
                        }
                        catch
                        {
                        }
                    }
                }
                for (ancestor = VisualTreeHelper.GetParent(host); ancestor != null; ancestor = VisualTreeHelper.GetParent(ancestor))
                {
                    ScrollViewer scrollViewer = ancestor as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        // Each ScrollViewer is subscribed only when Add reports it as new, so
                        // calling this method repeatedly never attaches the scroll handler twice.
                        if (scrollChangedHandler != null && hookedScrollers.Add(scrollViewer))
                        {
                            scrollViewer.ScrollChanged += scrollChangedHandler;
                        }
                        if (scrollViewer.IsLoaded && scrollViewer.ActualWidth > 0.0 && scrollViewer.ActualHeight > 0.0)
                        {
                            try
                            {
                                // The viewport size leaves out the scroll bars. ActualWidth and
                                // ActualHeight are used only while the viewport has not been
                                // measured yet.
                                double viewportWidth = ((scrollViewer.ViewportWidth > 0.0) ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth);
                                double viewportHeight = ((scrollViewer.ViewportHeight > 0.0) ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight);
                                Point pt = scrollViewer.PointToScreen(new Point(0.0, 0.0));
                                Point pt2 = scrollViewer.PointToScreen(new Point(viewportWidth, viewportHeight));
                                // Scroll and clip bounds are rounded outward: floor on left and
                                // top, ceiling on right and bottom.
                                left = Math.Max(left, (int)Math.Floor(pt.X));
                                top = Math.Max(top, (int)Math.Floor(pt.Y));
                                right = Math.Min(right, (int)Math.Ceiling(pt2.X));
                                bottom = Math.Min(bottom, (int)Math.Ceiling(pt2.Y));
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        FrameworkElement element = ancestor as FrameworkElement;
                        // An ancestor limits the clip if it clips to its bounds or carries the
                        // name "InternalView", even when that element does not clip.
                        if (element != null && (element.ClipToBounds || element.Name == "InternalView"))
                        {
                            if (element.IsLoaded && element.ActualWidth > 0.0 && element.ActualHeight > 0.0)
                            {
                                try
                                {
                                    Point pt3 = element.PointToScreen(new Point(0.0, 0.0));
                                    Point pt4 = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
                                    left = Math.Max(left, (int)Math.Floor(pt3.X));
                                    top = Math.Max(top, (int)Math.Floor(pt3.Y));
                                    right = Math.Min(right, (int)Math.Ceiling(pt4.X));
                                    bottom = Math.Min(bottom, (int)Math.Ceiling(pt4.Y));
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // The walk ends at the Window, so nothing outside the window narrows the
                    // region.
                    if (ancestor is Window)
                    {
                        break;
                    }
                }
                // Screen edges become window-relative and are clamped to the window. Example: a
                // browser at screen left 100 with width 400 and a viewport from 150 to 450 gives
                // regionLeft 50 and regionRight min(400, 350) = 350.
                regionLeft = Math.Max(0, left - windowRect.Left);
                regionTop = Math.Max(0, top - windowRect.Top);
                regionRight = Math.Min(windowRect.Width, right - windowRect.Left);
                regionBottom = Math.Min(windowRect.Height, bottom - windowRect.Top);
                // An empty intersection sets a zero-size region, which hides the browser
                // completely instead of letting it draw over surrounding content.
                if (regionRight <= regionLeft || regionBottom <= regionTop)
                {
                    IntPtr emptyRegion = CreateRectRgn(0, 0, 0, 0);
                    SetWindowRgn(windowHandle, emptyRegion, true);
                }
                else
                {
                    region = CreateRectRgn(regionLeft, regionTop, regionRight, regionBottom);
                    // The true argument makes the window redraw at once. Once the region is
                    // applied, the system owns the region handle.
                    SetWindowRgn(windowHandle, region, true);
                }
            }
            catch
            {
            }
        }

        internal void OnScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // The clip runs once right away and once more at Render priority, after layout has
            // moved elements to their scrolled positions.
            UpdateClipRegion();
            host.Dispatcher.BeginInvoke(new Action(UpdateClipRegion), DispatcherPriority.Render);
        }

        internal void StartSettleTimer()
        {
            // A fresh state object with its tick count reset to zero goes with each new timer, and
            // the previous timer is stopped first.
            SettleTimerState state = new SettleTimerState();
            state.page = this;
            settleTimer?.Stop();
            state.tickCount = 0;
            settleTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(40.0)
            };
            settleTimer.Tick += state.OnTick;
            settleTimer.Start();
        }

        internal void OnRevealTimerTick(object sender, EventArgs args)
        {
            // The reveal timer fires only once.
            revealTimer.Stop();
            // Height fitting and clipping run only on the tick that first makes the browser
            // visible.
            if (browser.Visibility != Visibility.Visible)
            {
                browser.Visibility = Visibility.Visible;
                FitHeightToPage();
                UpdateClipRegion();
            }
        }

        internal void OnLoadCompleted(object sender, NavigationEventArgs args)
        {
            // The native background is painted and the zoom is set to the UI scale before the clip
            // is recomputed for the loaded page.
            PaintWindowBackground(GetInternalBrowserHwnd(), backgroundColor);
            TrySetWebBrowserZoom(GetUiScale());
            UpdateClipRegion();
        }
    }
}
