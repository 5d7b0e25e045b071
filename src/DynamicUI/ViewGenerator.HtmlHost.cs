/*
 * Manages an embedded web browser host. When a page loads or the UI scale changes, it repaints the
 * browser window background and writes properties on the loaded document through late-bound
 * reflection. It then applies zoom, sizes the host to the page and updates the clip region.
 * OnLoaded subscribes to scale changes (from themeContext when present, else ScaleManager) and to
 * the parent window's size and location events; OnUnloaded removes those same handlers, stops both
 * timers and unhooks hooked scroll viewers. After navigation, SettleTimerState's tick re-fits the
 * host height until the height is small or six ticks have passed, then shows the browser. Small
 * helper classes set a child window class value, cap a scroll viewer's height and report Enter
 * presses from a rich box input.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Galdemex.Windows.DynamicUI;
public partial class ViewGenerator {
    private sealed partial class HtmlHostState {
        /// <summary>
        /// Stops revealTimer, then writes backgroundColorText into document members whose names
        /// come from a.dq. The catch-all only covers these member writes, so one failing late-bound
        /// call skips the remaining writes while zoom, height fitting, clipping and the settle
        /// timer still run.
        /// </summary>
        internal void OnBrowserNavigated(object sender, NavigationEventArgs e) {
            revealTimer.Stop();
            PaintWindowBackground(GetInternalBrowserHwnd(), backgroundColor);
            try {
                object document = browser.Document;
                // Both null and DBNull are treated as no document, since a COM property can return
                // either.
                if (document != null && document is not DBNull) {
                    SetMember(document, a.dq.byw(), backgroundColorText);
                    // When skipPrimaryElement is set, the primary element's own settings are left
                    // alone and only the secondary element below is adjusted.
                    if (!skipPrimaryElement) {
                        object? primary = GetMember(document, a.dq.byt());
                        if (primary != null && primary is not DBNull) {
                            SetMember(primary, a.dq.byw(), backgroundColorText);
                            // A missing sub-element is skipped, so the secondary element below is
                            // still adjusted.
                            if (GetMember(primary, a.dq.byy()) is { } primaryStyle and not DBNull)
                                SetMember(primaryStyle, a.dq.byx(), backgroundColorText);
                        }
                    }
                    // The secondary element is adjusted whether or not skipPrimaryElement is set.
                    object? secondary = GetMember(document, a.dq.byq());
                    if (secondary != null && secondary is not DBNull) {
                        if (GetMember(secondary, a.dq.byy()) is { } secondaryStyle and not DBNull)
                            SetMember(secondaryStyle, a.dq.byx(), backgroundColorText);
                    }
                }
            } catch { }
            TrySetWebBrowserZoom(GetUiScale());
            FitHeightToPage();
            UpdateClipRegion();
            // The settle timer starts only after one immediate fit, so it repeats work already
            // done once here.
            StartSettleTimer();
        }
        /// <summary>
        /// Follows the same steps as navigation, minus the document writes and the settle timer.
        /// The passed scale drives the zoom, but FitHeightToPage still reads GetUiScale itself.
        /// </summary>
        internal void OnScaleChanged(double scale) {
            PaintWindowBackground(GetInternalBrowserHwnd(), backgroundColor);
            TrySetWebBrowserZoom(scale);
            FitHeightToPage();
            UpdateClipRegion();
        }
        internal void OnLoaded(object sender, RoutedEventArgs e) {
            // Removing before adding keeps exactly one subscription when Loaded fires more than
            // once.
            if (themeContext != null) {
                themeContext.ScaleChanged -= scaleChangedHandler;
                themeContext.ScaleChanged += scaleChangedHandler;
            } else {
                ScaleManager.ScaleChanged -= scaleChangedHandler;
                ScaleManager.ScaleChanged += scaleChangedHandler;
            }
            PaintWindowBackground(GetInternalBrowserHwnd(), backgroundColor);
            TrySetWebBrowserZoom(GetUiScale());
            FitHeightToPage();
            UpdateClipRegion();
            // Window handlers are attached only when no parent window is recorded. OnUnloaded
            // clears parentWindow, so the next load looks the window up again.
            if (parentWindow == null) {
                parentWindow = Window.GetWindow(host);
                if (parentWindow != null) {
                    if (sizeChangedHandler == null) {
                        // The handler delegates are cached in cachedSizeChangedHandler and
                        // cachedLocationChangedHandler, so each reload adds the same instances that
                        // OnUnloaded removes.
                        sizeChangedHandler = cachedSizeChangedHandler ??= OnWindowSizeChanged;
                        parentWindow.SizeChanged += sizeChangedHandler;
                    }
                    if (locationChangedHandler == null) {
                        locationChangedHandler = cachedLocationChangedHandler ??= OnWindowLocationChanged;
                        parentWindow.LocationChanged += locationChangedHandler;
                    }
                }
            }
        }
        internal void OnWindowSizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateClipRegion();
        }
        internal void OnWindowLocationChanged(object sender, EventArgs e) {
            UpdateClipRegion();
        }
        /// <summary>
        /// Reverses OnLoaded. settleTimer is set to null so a later tick's null-conditional Stop
        /// does nothing. The scroll viewer list is cleared only when a scroll handler exists.
        /// </summary>
        internal void OnUnloaded(object sender, RoutedEventArgs e) {
            if (themeContext != null) {
                themeContext.ScaleChanged -= scaleChangedHandler;
            } else {
                ScaleManager.ScaleChanged -= scaleChangedHandler;
            }
            settleTimer?.Stop();
            settleTimer = null;
            revealTimer.Stop();
            if (scrollChangedHandler != null) {
                foreach (var h in hookedScrollers) {
                    h.ScrollChanged -= scrollChangedHandler;
                }
                hookedScrollers.Clear();
            }
            if (parentWindow != null) {
                if (sizeChangedHandler != null) {
                    parentWindow.SizeChanged -= sizeChangedHandler;
                    sizeChangedHandler = null;
                }
                if (locationChangedHandler != null) {
                    parentWindow.LocationChanged -= locationChangedHandler;
                    locationChangedHandler = null;
                }
                parentWindow = null;
            }
        }
        internal void OnHostSizeChanged(object sender, SizeChangedEventArgs e) {
            // Only width changes on hosts that are not docked to fill trigger FitHeightToPage;
            // UpdateClipRegion runs on every size change.
            if (e.WidthChanged && htmlControl.Dock != DockType.Fill) {
                FitHeightToPage();
            }
            UpdateClipRegion();
        }
        internal void FitHeightToPage() {
            // A host docked Fill takes the height the layout gives it; any other host is made as
            // tall as the page, which is zoomed by the UI scale.
            if (htmlControl.Dock == DockType.Fill) {
                return;
            }
            try {
                // Any failure reading the document, body or scrollHeight is swallowed and leaves
                // the height as it was.
                object document = browser.Document;
                if (document == null || document is DBNull) {
                    return;
                }
                object? body = GetMember(document, "body");
                if (body == null || body is DBNull) {
                    return;
                }
                // Example: scrollHeight 301 at scale 1.25 gives 376.25, rounded up to 377; a
                // border of 1+1 and padding of 4+4 make the host 387.
                double pageHeight = Convert.ToDouble(GetMember(body, "scrollHeight"));
                // A zero or negative page height leaves the host height unchanged.
                if (pageHeight > 0d) {
                    host.Height = Math.Ceiling(pageHeight * GetUiScale()) + host.BorderThickness.Top + host.BorderThickness.Bottom + host.Padding.Top + host.Padding.Bottom;
                }
            } catch { }
        }
        /// <summary>
        /// Uses a late-bound property get through Type.InvokeMember, so members can be read by name
        /// on COM objects that have no compile-time type here.
        /// </summary>
        private static object? GetMember(object target, string name) {
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);
        }
        private static void SetMember(object target, string name, object? value) {
            target.GetType().InvokeMember(name, BindingFlags.SetProperty, null, target, new[] { value });
        }
    }
    private sealed class SettleTimerState {
        public int tickCount;
        public HtmlHostState page;
        /// <summary>
        /// Each tick fits and clips again. Because &amp;&amp; binds tighter than ||, it stops when
        /// the host height is strictly between 0 and 120, or on the sixth tick. A height of 80
        /// stops on the first tick; a steady 500 stops on the sixth.
        /// </summary>
        internal void OnTick(object sender, EventArgs e) {
            tickCount++;
            page.FitHeightToPage();
            page.UpdateClipRegion();
            if (page.host.Height > 0d && page.host.Height < 120d || tickCount >= 6) {
                page.settleTimer?.Stop();
                page.settleTimer = null;
                // The clip is updated again only when the browser was actually hidden, since its
                // visibility has just changed.
                if (page.browser.Visibility != Visibility.Visible) {
                    page.browser.Visibility = Visibility.Visible;
                    page.UpdateClipRegion();
                }
            }
        }
    }
    private sealed class ChildWindowState {
        public nint handle;
        /// <summary>
        /// Writes handle into class slot -10 of the given child window. Returning true lets a
        /// child-window enumeration go on to the next child.
        /// </summary>
        internal bool ApplyToChild(nint child, nint parameter) {
            SetClassLongPtr(child, -10, handle);
            return true;
        }
    }
    private sealed class ScrollLimitState {
        public ScrollViewer scrollViewer;
        public double maxHeight;
        /// <summary>
        /// Passing false removes the cap by setting MaxHeight to positive infinity.
        /// </summary>
        internal void SetLimited(bool limited) {
            scrollViewer.MaxHeight = limited ? maxHeight : double.PositiveInfinity;
        }
    }
    private sealed partial class RichBoxInputBinding {
        public ViewGenerator generator;
        public RichBox richBox;
        public TextBox textBox;
        public bool suppressInvalid;
        public TextBlock placeholder;
        public Action resetAction;
        /// <summary>
        /// Only Enter is handled: it reports textBox.Text to actionListener when one is set. The
        /// key is marked handled even when no listener exists.
        /// </summary>
        internal void OnSourceKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                generator.actionListener?.OnRichBoxChanged(richBox, textBox.Text);
                e.Handled = true;
            }
        }
    }
}
