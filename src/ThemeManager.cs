/*
 * Keeps the app-wide theme state in static fields: the mode, the seed color, the compact flag and
 * the seed lock. It pushes that state into UiDimensions, the application resources, each window's
 * native title bar and the config file. Initialize and every public setter lead into ApplyTheme.
 * ApplyTheme works out dark or light, refreshes the resources and open windows, may save the
 * config, and then raises ThemeChanged. RegisterWindow ties each window to the theme once its
 * native handle exists and hooks its message loop, so a system theme change re-runs ApplyTheme
 * while in System mode. Owned windows take their colors from an owner that implements
 * IThemeContext, and otherwise from the global state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using Galdemex.Windows.DynamicUI;

namespace Galdemex.Windows;

public static class ThemeManager
{
    /// <summary>
    /// Until Initialize runs, these defaults apply: System mode, light, the default seed and no
    /// lock.
    /// </summary>
    private static AppThemeMode _currentMode = AppThemeMode.System;
    private static bool _isDark = false;
    private static string _currentSeedHex = AppTheme.DefaultSeedHex;
    private static bool _isSeedLocked = false;

    /// <summary>
    /// Raised at the end of every ApplyTheme call with the resolved dark flag, even when nothing
    /// actually changed.
    /// </summary>
    public static event Action<bool>? ThemeChanged;

    public static AppThemeMode CurrentMode
    {
        get => _currentMode;
        private set => _currentMode = value;
    }

    public static bool IsDark
    {
        get => _isDark;
        private set => _isDark = value;
    }

    public static string CurrentSeedHex
    {
        get => _currentSeedHex;
        private set => _currentSeedHex = value;
    }

    public static System.Windows.Media.Color CurrentSeedColor
    {
        // Worked out again from the hex string on every read, with the default seed passed to
        // ParseColor as the second argument after converting it through ColorConverter.
        get => AppTheme.ParseColor(CurrentSeedHex, (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(AppTheme.DefaultSeedHex));
    }

    public static bool IsCompactMode
    {
        // Not stored here, so it reflects whatever value ApplyTheme last handed to
        // UiDimensions.SetCompactMode.
        get => UiDimensions.IsCompactMode;
    }

    /// <summary>
    /// 테스트 자동화 환경 등에서 사용자의 우선 커스터마이징 색상을 무시하고 강제 표준을 유지하기 위한 테마 캐시 잠금 여부입니다.
    /// </summary>
    public static bool IsSeedLocked
    {
        get => _isSeedLocked;
        private set => _isSeedLocked = value;
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int value, int cbAttr);

    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int WM_SETTINGCHANGE = 0x001A;
    /// <summary>
    /// The mode is parsed without regard to case, so "dark" gives Dark, while an empty or unknown
    /// value stays System. An empty color falls back to the default seed, and saveToConfig is false
    /// so startup never rewrites the file.
    /// </summary>
    public static void Initialize()
    {
        var config = ConfigManager.Load();

        AppThemeMode mode = AppThemeMode.System;
        if (!string.IsNullOrEmpty(config.ThemeMode) && Enum.TryParse(config.ThemeMode, true, out AppThemeMode parsedMode))
        {
            mode = parsedMode;
        }

        string seedHex = !string.IsNullOrEmpty(config.ThemeColor) ? config.ThemeColor : AppTheme.DefaultSeedHex;
        bool compact = config.CompactMode;

        ApplyTheme(mode, seedHex, compact, false);
    }

    /// <summary>
    /// The lock is set before applying. On leaving test mode the seed is read back from the config
    /// rather than from CurrentSeedHex, because CurrentSeedHex still holds the test seed. Mode and
    /// compact stay as they currently are.
    /// </summary>
    public static void SetTestMode(bool isTest)
    {
        IsSeedLocked = isTest;
        if (isTest)
        {
            ApplyTheme(CurrentMode, AppTheme.TestSeedHex, IsCompactMode, false);
        }
        else
        {
            var config = ConfigManager.Load();
            string seedHex = !string.IsNullOrEmpty(config.ThemeColor) ? config.ThemeColor : AppTheme.DefaultSeedHex;
            ApplyTheme(CurrentMode, seedHex, IsCompactMode, false);
        }
    }

    public static void SetThemeMode(AppThemeMode mode)
    {
        ApplyTheme(mode, CurrentSeedHex, IsCompactMode, true);
    }

    public static void SetSeedColor(string hex)
    {
        // While the lock is on, seed changes are dropped completely, so the test seed stays in
        // effect.
        if (IsSeedLocked) return;
        ApplyTheme(CurrentMode, hex, IsCompactMode, true);
    }

    public static void SetCompactMode(bool compact)
    {
        ApplyTheme(CurrentMode, CurrentSeedHex, compact, true);
    }

    /// <summary>
    /// Returns true only when AppsUseLightTheme exists as an int equal to 0. A missing key, a
    /// non-int value or any exception gives false, which means light.
    /// </summary>
    public static bool IsSystemDarkTheme()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            if (key?.GetValue("AppsUseLightTheme") is int value)
            {
                return value == 0;
            }
        }
        catch
        {
        }

        // Fallback
        return false;
    }

    /// <summary>
    /// The state fields are set first so that GetEffectiveIsDark and the later steps read the new
    /// values. For example, System mode with a registry value of 0 gives isDark true. ThemeChanged
    /// fires last, after the resources and the config are done.
    /// </summary>
    public static void ApplyTheme(AppThemeMode mode, string seedHex, bool compact, bool saveToConfig)
    {
        CurrentMode = mode;
        CurrentSeedHex = seedHex;

        bool isDark = mode == AppThemeMode.Dark || (mode == AppThemeMode.System && IsSystemDarkTheme());
        IsDark = isDark;

        // 1. Update Dynamic Window Dimensions Scale
        UiDimensions.SetCompactMode(compact);

        // 2. Update Dark Mode setting for controls
        UiDimensions.IsDarkMode = isDark;
        UiDimensions.PlaceholderBrush = isDark 
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(150, 150, 150))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 140, 140));

        // 3. Update Material 3 semantic colors in global Application resources
        AppTheme.UpdateResources(isDark, seedHex);

        // 4. Apply Windows Title Bar Dark Mode to all active windows
        if (Application.Current != null)
        {
            // A window that implements IThemeContext, or whose owner does, keeps its own dark flag
            // for the title bar instead of the global one.
            foreach (Window w in Application.Current.Windows)
            {
                bool windowDark = GetEffectiveIsDark(w);
                ApplyWindowChrome(w, windowDark);
            }
        }


        if (saveToConfig)
        {
            // Save errors are swallowed, so the theme still applies and the event still fires.
            // While locked, the mode and compact flag are saved but the stored color is left
            // alone, so the test seed never replaces the user's color.
            try
            {
                var config = ConfigManager.Load();
                config.ThemeMode = mode.ToString();
                if (!IsSeedLocked)
                {
                    config.ThemeColor = seedHex;
                }
                config.CompactMode = compact;
                ConfigManager.Save(config);
            }
            catch
            {
            }
        }

        // Notify subscribers
        ThemeChanged?.Invoke(isDark);
    }

    /// <summary>
    /// Checks in this order: the window's own context, then its owner's context, then the global
    /// IsDark. A null window gets the global value.
    /// </summary>
    public static bool GetEffectiveIsDark(Window? window)
    {
        if (window == null) return IsDark;
        if (window is IThemeContext context) return context.IsDark;
        if (window.Owner is IThemeContext ownerContext) return ownerContext.IsDark;
        return IsDark;
    }

    /// <summary>
    /// With no owner given, it uses the child's existing Owner or the first other window that is
    /// active and visible, and if none is found it does nothing. Ownership is only assigned when
    /// the child has no owner, the owner is loaded and the two differ, and any error from that
    /// assignment is ignored.
    /// </summary>
    public static void ApplyOwnerContext(Window child, Window? owner = null)
    {
        if (child == null) return;
        if (owner == null)
        {
            owner = child.Owner ?? Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w != child && w.IsActive && w.IsVisible);
        }
        if (owner == null) return;

        // Attach the owner if it is already loaded.
        if (child.Owner == null && owner.IsLoaded && child != owner)
        {
            try
            {
                child.Owner = owner;
            }
            catch
            {
            }
        }

        bool isDark;
        string seedHex;
        if (owner is IThemeContext ownerContext)
        {
            isDark = ownerContext.IsDark;
            seedHex = ownerContext.SeedHex;
        }
        else
        {
            isDark = IsDark;
            seedHex = CurrentSeedHex;
        }

        AppTheme.UpdateResources(child.Resources, isDark, seedHex);

        // Since child's resource lookup does NOT chain to owner's resources, explicitly copy remaining owner's non-theme custom resources
        foreach (object key in owner.Resources.Keys)
        {
            // Keys already present in the child are skipped, so whatever UpdateResources just
            // placed there wins over the owner's copy.
            if (key != null && !child.Resources.Contains(key))
            {
                child.Resources[key] = owner.Resources[key];
            }
        }

        ApplyWindowChrome(child, isDark);
    }

    /// <summary>
    /// A window with no native handle yet, before SourceInitialized, is skipped without error. The
    /// attribute is sent as a four-byte int that is 1 for dark and 0 for light.
    /// </summary>
    public static void ApplyWindowChrome(Window window, bool isDark)
    {
        if (window == null) return;
        try
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle != IntPtr.Zero)
            {
                int darkValue = isDark ? 1 : 0;
                DwmSetWindowAttribute(handle, DwmwaUseImmersiveDarkMode, ref darkValue, sizeof(int));
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// When the handle already exists, the theme is applied and the hook added at once, and
    /// otherwise both wait for SourceInitialized. The Loaded handler applies the owner context
    /// again, because an owner may only be set or loaded later.
    /// </summary>
    public static void RegisterWindow(Window window)
    {
        if (window == null) return;

        var helper = new WindowInteropHelper(window);
        if (helper.Handle != IntPtr.Zero)
        {
            ApplyWindowThemeContext();

            // Always hook WindowProc to monitor WM_SETTINGCHANGE (System Theme)
            var source = HwndSource.FromHwnd(helper.Handle);
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }
        else
        {
            window.SourceInitialized += (s, e) =>
            {
                ApplyWindowThemeContext();

                var hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd != IntPtr.Zero)
                {
                    var source = HwndSource.FromHwnd(hwnd);
                    if (source != null)
                    {
                        source.AddHook(WndProc);
                    }
                }
            };
        }
        
        window.Loaded += (s, e) =>
        {
            if (window.Owner != null)
            {
                ApplyOwnerContext(window, window.Owner);
            }
        };

        // Owned windows get the owner's resources and title bar, while unowned ones only get their
        // title bar set.
        void ApplyWindowThemeContext()
        {
            if (window.Owner != null)
            {
                ApplyOwnerContext(window, window.Owner);
            }
            else
            {
                ApplyWindowChrome(window, GetEffectiveIsDark(window));
            }
        }
    }

    /// <summary>
    /// Only System mode reacts, and only when the registry result differs from IsDark. Because
    /// every hooked window receives the broadcast, this check lets the first one reapply and the
    /// rest find nothing to change. The message is never marked handled, and zero is returned so
    /// normal processing continues.
    /// </summary>
    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // WM_SETTINGCHANGE is broadcast to all top-level windows when Windows system theme/colors change.
        // If the application is dynamically tracking the system theme, reapply the theme.
        if (msg == WM_SETTINGCHANGE && CurrentMode == AppThemeMode.System)
        {
            bool currentSettingIsDark = IsSystemDarkTheme();
            if (currentSettingIsDark != IsDark)
            {
                ApplyTheme(AppThemeMode.System, CurrentSeedHex, IsCompactMode, false);
            }
        }
        return IntPtr.Zero;
    }
}
