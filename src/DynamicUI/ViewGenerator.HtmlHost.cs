using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Galdemex.Windows.DynamicUI;
public partial class ViewGenerator {
    private sealed partial class dg {
        internal void OnBrowserNavigated(object sender, NavigationEventArgs e) {
            aty.Stop();
            PaintWindowBackground(GetInternalBrowserHwnd(), atz);
            try {
                object document = atr.Document;
                // An empty document can come back as DBNull rather than null, so both cases are
                // skipped.
                if (document != null && document is not DBNull) {
                    SetMember(document, a.dq.byw(), aua);
                    // When aub is set, the primary element's own settings are left alone and only
                    // the secondary element below is adjusted.
                    if (!aub) {
                        object? primary = GetMember(document, a.dq.byt());
                        if (primary != null && primary is not DBNull) {
                            SetMember(primary, a.dq.byw(), aua);
                            // A missing sub-element is skipped, so the secondary element below is
                            // still adjusted.
                            if (GetMember(primary, a.dq.byy()) is { } primaryStyle and not DBNull)
                                SetMember(primaryStyle, a.dq.byx(), aua);
                        }
                    }
                    object? secondary = GetMember(document, a.dq.byq());
                    if (secondary != null && secondary is not DBNull) {
                        if (GetMember(secondary, a.dq.byy()) is { } secondaryStyle and not DBNull)
                            SetMember(secondaryStyle, a.dq.byx(), aua);
                    }
                }
            } catch { }
            // The current scale is passed back in so that sizing runs again against the newly
            // loaded content.
            TrySetWebBrowserZoom(GetUiScale());
            auj();
            auk();
            aul();
        }
        internal void OnScaleChanged(double scale) {
            PaintWindowBackground(GetInternalBrowserHwnd(), atz);
            TrySetWebBrowserZoom(scale);
            auj();
            auk();
        }
        internal void OnLoaded(object sender, RoutedEventArgs e) {
            if (atq != null) {
                // Removing before adding keeps a repeated Loaded event from subscribing twice.
                atq.ScaleChanged -= auc;
                atq.ScaleChanged += auc;
            } else {
                ScaleManager.ScaleChanged -= auc;
                ScaleManager.ScaleChanged += auc;
            }
            PaintWindowBackground(GetInternalBrowserHwnd(), atz);
            TrySetWebBrowserZoom(GetUiScale());
            auj();
            auk();
            if (atu == null) {
                atu = Window.GetWindow(att);
                if (atu != null) {
                    if (aud == null) {
                        // The handler delegates are cached in auf and aug, so each reload adds the
                        // same instances that OnUnloaded removes.
                        aud = auf ??= OnWindowSizeChanged;
                        atu.SizeChanged += aud;
                    }
                    if (aue == null) {
                        aue = aug ??= OnWindowLocationChanged;
                        atu.LocationChanged += aue;
                    }
                }
            }
        }
        internal void OnWindowSizeChanged(object sender, SizeChangedEventArgs e) {
            auk();
        }
        internal void OnWindowLocationChanged(object sender, EventArgs e) {
            auk();
        }
        internal void OnUnloaded(object sender, RoutedEventArgs e) {
            if (atq != null) {
                atq.ScaleChanged -= auc;
            } else {
                ScaleManager.ScaleChanged -= auc;
            }
            atx?.Stop();
            atx = null;
            aty.Stop();
            // The scroll handlers are only detached when a handler was created, and the list is
            // cleared so a later load starts from an empty list.
            if (atv != null) {
                foreach (var h in atw) {
                    h.ScrollChanged -= atv;
                }
                atw.Clear();
            }
            if (atu != null) {
                if (aud != null) {
                    atu.SizeChanged -= aud;
                    aud = null;
                }
                if (aue != null) {
                    atu.LocationChanged -= aue;
                    aue = null;
                }
                // The window is cleared so the next Loaded looks it up again and subscribes anew.
                atu = null;
            }
        }
        internal void OnHostSizeChanged(object sender, SizeChangedEventArgs e) {
            // Only width changes on hosts that are not docked to fill trigger auj; auk runs on
            // every size change.
            if (e.WidthChanged && ats.Dock != DockType.Fill) {
                auj();
            }
            auk();
        }
        internal void auj() {
            // A host docked Fill takes the height the layout gives it; any other host is made as
            // tall as the page, which is zoomed by the UI scale.
            if (ats.Dock == DockType.Fill) {
                return;
            }
            try {
                object document = atr.Document;
                if (document == null || document is DBNull) {
                    return;
                }
                object? body = GetMember(document, "body");
                if (body == null || body is DBNull) {
                    return;
                }
                double pageHeight = Convert.ToDouble(GetMember(body, "scrollHeight"));
                if (pageHeight > 0d) {
                    att.Height = Math.Ceiling(pageHeight * GetUiScale()) + att.BorderThickness.Top + att.BorderThickness.Bottom + att.Padding.Top + att.Padding.Bottom;
                }
            } catch { }
        }
        private static object? GetMember(object target, string name) {
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);
        }
        private static void SetMember(object target, string name, object? value) {
            target.GetType().InvokeMember(name, BindingFlags.SetProperty, null, target, new[] { value });
        }
    }
    private sealed class SettleTimerState {
        public int tickCount;
        public dg page;
        internal void OnTick(object sender, EventArgs e) {
            tickCount++;
            page.auj();
            page.auk();
            // Stops once the host height is positive and below 120 or after the sixth tick,
            // whichever comes first; stopping after the sixth tick keeps the timer from running
            // indefinitely.
            if (page.att.Height > 0d && page.att.Height < 120d || tickCount >= 6) {
                page.atx?.Stop();
                page.atx = null;
                // The browser is only made visible once the settling ends, and is sized again
                // right after it appears.
                if (page.atr.Visibility != Visibility.Visible) {
                    page.atr.Visibility = Visibility.Visible;
                    page.auk();
                }
            }
        }
    }
    private sealed class ChildWindowState {
        public nint handle;
        internal bool ApplyToChild(nint child, nint parameter) {
            SetClassLongPtr(child, -10, handle);
            // Returning true continues the enumeration over the remaining child windows.
            return true;
        }
    }
    private sealed class ScrollLimitState {
        public ScrollViewer scrollViewer;
        public double maxHeight;
        internal void SetLimited(bool limited) {
            scrollViewer.MaxHeight = limited ? maxHeight : double.PositiveInfinity;
        }
    }
    private sealed partial class RichBoxInputBinding {
        public ViewGenerator auu;
        public RichBox auv;
        public TextBox auw;
        public bool aux;
        public TextBlock auy;
        public Action auz;
        internal void OnSourceKeyDown(object sender, KeyEventArgs e) {
            // Enter commits the source text and is marked handled, so no line break is inserted
            // into the box.
            if (e.Key == Key.Enter) {
                auu.actionListener?.OnRichBoxChanged(auv, auw.Text);
                e.Handled = true;
            }
        }
    }
}
