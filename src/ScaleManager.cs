/*
 * Keeps one application-wide UI scale factor, rounded and clamped, saved in configuration and
 * broadcast through ScaleChanged. RegisterScalableContent attaches a ScaleTransform to a root
 * element and subscribes it either to that global event or to a theme context found on the
 * window's owner or the window itself. It re-points the subscription to the owner's context once
 * the window is initialized and loaded. It also hooks Ctrl+wheel and Ctrl+plus, minus and zero
 * once per window, sending zoom requests to the context when there is one and to the global
 * methods otherwise.
 */
namespace Galdemex.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
    using System.Collections.Generic;

    /// <summary>Centrální manažer pro dynamické měřítko (Scaling) UI aplikace.</summary>
    public static class ScaleManager
    {
        public const double MinScale = 0.75;
        public const double MaxScale = 2.50;
        public const double DefaultScale = 1.00;
        public const double Step = 0.10;

        private static double _currentScale = 1.00;
        /// <summary>
        /// Windows whose input handlers are already attached. Entries are removed on Closed.
        /// </summary>
        private static readonly HashSet<Window> _hookedWindows = new HashSet<Window>();

        /// <summary>Aktuální měřítko aplikace (např. 1.00 = 100%).</summary>
        public static double CurrentScale
        {
            get => _currentScale;
            private set => _currentScale = value;
        }

        /// <summary>Event informující ScaleTransformy o změně měřítka.</summary>
        public static event Action<double> ScaleChanged;

        /// <summary>Inicializuje ScaleManager z konfigurace.</summary>
        public static void Initialize()
        {
            try
            {
                AppConfig config = ConfigManager.Load();
                // A missing or non-positive saved scale falls back to 1.0. Passing false avoids
                // writing back the value just read.
                double savedScale = config.UiScale > 0 ? config.UiScale : 1.0;
                SetScale(savedScale, false);
            }
            catch
            {
                // Even when loading fails, SetScale raises ScaleChanged with 1.0.
                SetScale(1.0, false);
            }
        }

        /// <summary>Nastaví nové škálování displeje s volitelným uložením do konfigurace.</summary>
        public static void SetScale(double scale, bool saveToConfig = true)
        {
            // Rounds to two decimals, then clamps. 1.0 plus two steps is 1.2000000000000002, which
            // becomes 1.2, and 0.7 becomes 0.75.
            scale = Math.Clamp(Math.Round(scale, 2), MinScale, MaxScale);
            CurrentScale = scale;

            if (saveToConfig)
            {
                // A failed save is swallowed. The new scale still applies and the event still
                // fires.
                try
                {
                    AppConfig config = ConfigManager.Load();
                    config.UiScale = CurrentScale;
                    ConfigManager.Save(config);
                }
                catch { }
            }

            // Fires even when the value did not change, for example ZoomIn at 2.50 clamps 2.60
            // back to 2.50.
            ScaleChanged?.Invoke(CurrentScale);
        }

        public static void ZoomIn() => SetScale(CurrentScale + Step);
        public static void ZoomOut() => SetScale(CurrentScale - Step);
        public static void ResetZoom() => SetScale(DefaultScale);

        /// <summary>
        /// Centralizovaný wrapper pro připojení ScaleTransformu a
        /// globálního zpracování Ctrl + Scroll / Ctrl + +/- i Ctrl + 0 pro libovolné okno.
        /// </summary>
        /// <param name="content">FrameworkElement kořene UI.</param>
        /// <param name="window">Nadřazené okno (volitelně pro hotkeys).</param>
        /// <param name="allowCtrlZero">Má Ctrl+0 nulovat zoom (true pro hl. okna, false pro popupy / modaly).</param>
        /// <param name="enableAnimation">Má se změna měřítka animovat.</param>
        /// <param name="windowSizeToContent">Má se okno přizpůsobit velikosti obsahu.</param>
        public static void RegisterScalableContent(FrameworkElement content, Window window = null, bool allowCtrlZero = true, bool enableAnimation = false, bool windowSizeToContent = false)
        {
            // A null content registers nothing, not even the hotkeys.
            if (content == null) return;
            if (windowSizeToContent && window != null) window.SizeToContent = SizeToContent.WidthAndHeight;

            // Zjisti lokálního "Managera" (rodiče nebo svého)
            var themeContext = window?.Owner as Galdemex.Windows.DynamicUI.IThemeContext 
                               ?? window as Galdemex.Windows.DynamicUI.IThemeContext;

            // The owner's context takes precedence over the window's own. Without either, the
            // global scale is used.
            double initialScale = themeContext?.UiScale ?? CurrentScale;

            var scaleTransform = new ScaleTransform(initialScale, initialScale);
            // As a LayoutTransform the scale takes part in measuring, so a window sized to content
            // grows and shrinks with it.
            content.LayoutTransform = scaleTransform;

            Action<double> onGlobalScaleChanged = (newScale) =>
            {
                if (enableAnimation)
                {
                    // The animation runs from the current value to the new one over 150 ms on both
                    // axes.
                    var animation = new DoubleAnimation(newScale, TimeSpan.FromMilliseconds(150));
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                    return;
                }
                scaleTransform.ScaleX = newScale;
                scaleTransform.ScaleY = newScale;
            };

            // The handler listens to exactly one source at a time.
            if (themeContext != null)
            {
                themeContext.ScaleChanged += onGlobalScaleChanged;
            }
            else
            {
                ScaleChanged += onGlobalScaleChanged;
            }

            if (window != null)
            {
                // Dynamicky pověsíme ScaleTransform na matku našich oken/popupů,
                // pokud je aktualizována lokální škála, musíme pushnout zpětně od rodiče! 
                if (window.Owner != null) ApplySpecificWindow(window.Owner);

                // The handler detaches from both the global event and the current context before
                // subscribing to the parent. Repeated calls with the same parent therefore never
                // add it twice. The parent's scale is applied at once.
                void ApplySpecificWindow(Window targetParent)
                {
                    if (targetParent is Galdemex.Windows.DynamicUI.IThemeContext parentManager)
                    {
                        ScaleChanged -= onGlobalScaleChanged;
                        if (themeContext != null) themeContext.ScaleChanged -= onGlobalScaleChanged;

                        themeContext = parentManager;
                        
                        scaleTransform.ScaleX = parentManager.UiScale;
                        scaleTransform.ScaleY = parentManager.UiScale;
                        parentManager.ScaleChanged += onGlobalScaleChanged;
                    }
                }

                // Owner may be assigned after registration, so the owner is checked again once the
                // window is initialized and again once it is loaded.
                window.SourceInitialized += (s, e) =>
                {
                    if (window.Owner != null) ApplySpecificWindow(window.Owner);
                };
                window.Loaded += (s, e) =>
                {
                    if (window.Owner != null) ApplySpecificWindow(window.Owner);
                };

                // Removes the handler from whichever source is current at close, so the static
                // event does not keep a closed window's transform.
                window.Closed += (s, e) =>
                {
                    ScaleChanged -= onGlobalScaleChanged;
                    if (themeContext != null) themeContext.ScaleChanged -= onGlobalScaleChanged;
                };

                // Global Hotkeys a Mouse Scroll — hooked only ONCE per dialog
                if (_hookedWindows.Add(window))
                {
                    // HashSet.Add returns false for a window already hooked, so registering it
                    // again does not stack input handlers.
                    window.Closed += (s, e) => _hookedWindows.Remove(window);

                    window.PreviewMouseWheel += (s, e) =>
                    {
                        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                        {
                            // Marking the event handled stops Ctrl+wheel from also scrolling. The
                            // context is looked up when the event fires, so an owner set later is
                            // taken into account. A zero Delta does nothing.
                            e.Handled = true;
                            var ctx = window.Owner as Galdemex.Windows.DynamicUI.IThemeContext 
                                      ?? window as Galdemex.Windows.DynamicUI.IThemeContext;

                            if (ctx != null)
                            {
                                if (e.Delta > 0) ctx.ZoomIn();
                                else if (e.Delta < 0) ctx.ZoomOut();
                            }
                            else
                            {
                                if (e.Delta > 0) ZoomIn();
                                else if (e.Delta < 0) ZoomOut();
                            }
                        }
                    };

                    window.PreviewKeyDown += (s, e) =>
                    {
                        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;

                        // While Alt is held, WPF reports Key.System and puts the real key in
                        // SystemKey.
                        Key effectiveKey = e.Key == Key.System ? e.SystemKey : e.Key;
                        var ctx = window.Owner as Galdemex.Windows.DynamicUI.IThemeContext 
                                  ?? window as Galdemex.Windows.DynamicUI.IThemeContext;

                        // Both the main-keyboard and numeric-keypad plus and minus keys are
                        // accepted.
                        if (effectiveKey == Key.Add || effectiveKey == Key.OemPlus)
                        {
                            e.Handled = true;
                            if (ctx != null) ctx.ZoomIn(); else ZoomIn();
                        }
                        else if (effectiveKey == Key.Subtract || effectiveKey == Key.OemMinus)
                        {
                            e.Handled = true;
                            if (ctx != null) ctx.ZoomOut(); else ZoomOut();
                        }
                        else if (allowCtrlZero && (effectiveKey == Key.D0 || effectiveKey == Key.NumPad0))
                        {
                            // When allowCtrlZero is false, Ctrl+0 is left unhandled and passes on
                            // to the window's content.
                            e.Handled = true;
                            if (ctx != null) ctx.ResetZoom(); else ResetZoom();
                        }
                    };
                }
            }
        }
    }
}
