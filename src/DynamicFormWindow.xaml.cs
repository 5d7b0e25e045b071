/*
 * Runs one server-driven session window. It sends each user event to the server as DataTables,
 * then parses the form text the server returns and renders it into FormContainer through a
 * ViewGenerator. Control callbacks, function keys, barcode scans, Escape and window closing all go
 * through LoadNextFormAsync. That method gathers the current control values, builds the event and
 * control tables, and calls ExecuteRequestAsync, which runs the request on a worker thread and
 * passes the response to ProcessResponse. The Event_Counter from each response is stored and sent
 * back with the next request. Theme mode, seed colour, density, scale and window bounds live in
 * fields, are reapplied when they change, and are saved per profile and database to the
 * configuration. A close is cancelled and turned into an F2 event unless a log-off or
 * forced-shutdown flag was set first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Noris.Clients.ServiceGate;
using Noris.WS.ServiceGate;
using Galdemex.Windows.DynamicUI;
using Control = Galdemex.Windows.DynamicUI.Control;

namespace Galdemex.Windows;

public partial class DynamicFormWindow : Window, IFormActionListener, IThemeContext
{
    /// <summary>
    /// Sends every request of this window through req.Process on a worker thread, and is handed to
    /// a background LogOff call when the session ends.
    /// </summary>
    private ServiceGateConnector _connector;
    /// <summary>
    /// Replaced in the constructor and after each save by the profile object read from the
    /// configuration, so it refers to the copy last written to disk rather than the one passed in.
    /// </summary>
    private ConnectionProfile _profile;
    /// <summary>
    /// Key into the profile's per-database settings. It also decides whether the test-database
    /// colour default applies.
    /// </summary>
    private string _database;
    private string _username;

    /// <summary>
    /// The members down to UiScale form the theme context that generated controls and the theme
    /// switcher read. They are computed from this window's own fields, not from global state.
    /// </summary>
    public string ProfileName => _profile?.ProfileName ?? "";
    /// <summary>
    /// Falls back to the fixed default seed colour when _themeColor cannot be parsed.
    /// </summary>
    public Color SeedColor => AppTheme.ParseColor(_themeColor, (Color)ColorConverter.ConvertFromString("#FF6750A4"));
    public string SeedHex => _themeColor;
    /// <summary>
    /// In System mode the operating-system theme is queried on every read, so a later
    /// ApplyThemeResources call (for example on Activated) picks up a change made since the last
    /// one.
    /// </summary>
    public bool IsDark => _themeMode == AppThemeMode.Dark || (_themeMode == AppThemeMode.System && ThemeManager.IsSystemDarkTheme());
    public bool IsCompact => _isCompact;
    /// <summary>
    /// Looks in the window's resources first, which is where ApplyThemeResources writes the theme
    /// brushes, then in the application resources. A resource that is not a Brush yields null.
    /// </summary>
    public Brush FindThemeBrush(string resourceKey)
    {
        if (Resources.Contains(resourceKey)) return Resources[resourceKey] as Brush;
        return System.Windows.Application.Current?.Resources[resourceKey] as Brush;
    }
    public double UiScale => _uiScale;

    /// <summary>
    /// Raised by ApplyScaleValue with the value after rounding and clamping, not with the requested
    /// value.
    /// </summary>
    public event Action<double> ScaleChanged;

    /// <summary>
    /// Steps by 0.1, and ApplyScaleValue clamps the result. At 2.5 another zoom-in leaves the scale
    /// at 2.5, but the switcher is still synced and the state still saved.
    /// </summary>
    public void ZoomIn()
    {
        ApplyScaleValue(_uiScale + 0.1);
        ThemeSwitcher.UpdateLocalState(_themeMode, _themeColor, _isCompact, _uiScale);
        SaveSessionAndProfileState();
    }

    /// <summary>
    /// Mirrors ZoomIn. At 0.75 the result 0.65 is clamped back to 0.75.
    /// </summary>
    public void ZoomOut()
    {
        ApplyScaleValue(_uiScale - 0.1);
        ThemeSwitcher.UpdateLocalState(_themeMode, _themeColor, _isCompact, _uiScale);
        SaveSessionAndProfileState();
    }

    /// <summary>
    /// Returns to 1.0, then syncs the switcher and saves, just as the step methods do.
    /// </summary>
    public void ResetZoom()
    {
        ApplyScaleValue(1.0);
        ThemeSwitcher.UpdateLocalState(_themeMode, _themeColor, _isCompact, _uiScale);
        SaveSessionAndProfileState();
    }
    /// <summary>
    /// Function id used for every follow-up request. It comes from the profile, or from the fixed
    /// fallback when the profile holds zero.
    /// </summary>
    private int _functionId;
    /// <summary>
    /// Event_Counter from the last response, echoed in every later request. A value of zero makes
    /// ProcessResponse treat the response as lacking a form.
    /// </summary>
    private int _originalCounter;
    /// <summary>
    /// OnClosing lets the window close only when at least one of these two flags is set. Otherwise
    /// it cancels the close and sends an F2 event instead.
    /// </summary>
    private bool _isLogOff = false;
    private bool _forceShutdown = false;
    /// <summary>
    /// Settings for this profile and database. They are read at startup and replaced by the object
    /// written on each save.
    /// </summary>
    private DbProfileSettings _currentDbSettings;

    // Persistent Theme State
    private AppThemeMode _themeMode;
    /// <summary>
    /// Placeholder values that the constructor replaces with the stored settings or their
    /// fallbacks.
    /// </summary>
    private string _themeColor = "#FF6750A4";
    private bool _isCompact = true;
    private double _uiScale = 1.0;
    /// <summary>
    /// Set once from the database name in the constructor. It affects the default seed colour and
    /// the switcher's configuration.
    /// </summary>
    private bool _isTestDatabase;

    /// <summary>
    /// Maps control id to its value as text. A checkbox is stored as "-1" or "0". The map is
    /// cleared and refilled from the visual tree before each request, and cleared again when a new
    /// form is rendered.
    /// </summary>
    private readonly Dictionary<string, string> _formState = new();
    /// <summary>
    /// Last element that got focus outside the menu, the menu button and the scan button. Key
    /// actions and scans fall back to it when focus sits in the menu.
    /// </summary>
    private DependencyObject _lastFocusedBeforeMenu;
    /// <summary>
    /// Null until the first form is shown. While it is null, errors send the user back to the main
    /// window rather than leaving an empty session open.
    /// </summary>
    private Form _currentForm;
    /// <summary>
    /// Response handed over from login. OnLoaded uses it once and then clears it.
    /// </summary>
    private RunFunctionResponse _initialResponse = null;

    private KeyboardWedgeScanner _wedgeScanner;
    /// <summary>
    /// Move and resize events set _trackedBounds only after _sizeInitialized is true, so the
    /// window's own initial placement is not mistaken for a user move. _trackedBounds decides
    /// whether normal-state bounds are saved.
    /// </summary>
    private bool _sizeInitialized = false;
    private bool _trackedBounds = false;

    /// <summary>
    /// Timers for the screenshot feedback. A new one is created on each capture after the previous
    /// one is stopped.
    /// </summary>
    private DispatcherTimer _cameraPulseTimer;
    private DispatcherTimer _statusRevertTimer;

    /// <summary>
    /// The database and user name fall back to the profile's last-used values. The profile is then
    /// replaced by the configuration's copy, matched by name case-insensitively, and the passed
    /// profile is kept only when no match exists.
    /// </summary>
    public DynamicFormWindow(ServiceGateConnector connector, ConnectionProfile profile, string database, string username, RunFunctionResponse initialResponse = null)
    {
        InitializeComponent();
        _connector = connector;
        _profile = profile;
        _database = database ?? profile.LastDatabase ?? "";
        _username = username ?? profile.LastUsername ?? "";
        // A profile FunctionId of zero means the fixed fallback id is used.
        _functionId = profile.FunctionId != 0 ? profile.FunctionId : 23161;
        _initialResponse = initialResponse;
        _isTestDatabase = AppTheme.IsTestDatabase(_database);

        // Loaded afresh, so the settings reflect what is on disk rather than what the caller's
        // profile object holds.
        var config = ConfigManager.Load();
        var currentProfile = config.Connections.Find(p => string.Equals(p.ProfileName, _profile.ProfileName, StringComparison.OrdinalIgnoreCase))
                             ?? _profile;
        _profile = currentProfile;
        _currentDbSettings = _profile.GetDbSettings(_database, config);

        // A missing or unparseable ThemeMode leaves _themeMode at the enum's default value.
        if (Enum.TryParse<AppThemeMode>(_currentDbSettings.ThemeMode, true, out var mode))
            _themeMode = mode;

        // A stored colour wins. Without one, test and normal databases get different fixed
        // defaults.
        _themeColor = _currentDbSettings.ThemeColor ?? (_isTestDatabase ? "#FF0D47A1" : "#FF6750A4");
        // Per-database values override the global configuration values, which act as defaults.
        _isCompact = _currentDbSettings.CompactMode ?? config.CompactMode;
        _uiScale = _currentDbSettings.UiScale ?? config.UiScale;
        // A stored scale of zero or below, for example 0, becomes 1.0 here. Other out-of-range
        // values are clamped later in ApplyScaleValue.
        if (_uiScale <= 0) _uiScale = 1.0;

        // Example title: profile "Main", database "DB1" and user "op" give "Main - [DB1] - (op)".
        this.Title = $"{ProfileName} - [{_database}] - ({_username})";

        // Theme resources and window size are applied before the window is shown. The scale
        // transform and theme switcher follow in OnLoaded.
        ApplyThemeResources();
        ApplyInitialSize();

        // Initialize Keyboard Wedge Scanner
        if (config.Scanner?.EnableKeyboardWedge ?? true)
        {
            _wedgeScanner = new KeyboardWedgeScanner();
            _wedgeScanner.Attach(this);
            _wedgeScanner.ScanReceived += OnScannerEvent;
        }
        // Ensure hook is always released when the window is truly destroyed.
        // This fires AFTER OnClosing (which may cancel), so it only runs on
        // actual close (e.g. LogOff path sets _isLogOff = true first).
        Closed += (s, e) =>
        {
            _wedgeScanner?.Dispose();
            _wedgeScanner = null;
        };

        // OnLoaded shows the first form. OnClosing decides whether a close request becomes an F2
        // event or a real close.
        Loaded += OnLoaded;
        Closing += OnClosing;

        // Keyboard navigation
        KeyDown += OnKeyDown;

        // Track last focused element OUTSIDE of context menus
        PreviewKeyDown += OnPreviewKeyDown;
        PreviewGotKeyboardFocus += OnPreviewGotKeyboardFocus;

        // Remember that the user moved or resized the window
        SizeChanged += (s, e) =>
        {
            if (_sizeInitialized && WindowState == WindowState.Normal)
                _trackedBounds = true;
        };
        LocationChanged += (s, e) =>
        {
            if (_sizeInitialized && WindowState == WindowState.Normal)
                _trackedBounds = true;
        };

        // Re-apply theme resources whenever the window gains focus
        Activated += (s, e) => ApplyThemeResources();

        // Zoom adjustments
        PreviewMouseWheel += (s, e) =>
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
                if (e.Delta > 0) ZoomIn();
                else if (e.Delta < 0) ZoomOut();
            }
        };
    }

    /// <summary>
    /// UiDimensions is set through the type itself, so this call overwrites shared state with this
    /// window's dark mode and density before the brushes and window chrome are updated.
    /// </summary>
    private void ApplyThemeResources()
    {
        bool isDark = IsDark;
        UiDimensions.IsDarkMode = isDark;
        AppTheme.UpdateResources(this.Resources, isDark, _themeColor);
        ThemeManager.ApplyWindowChrome(this, isDark);
        UiDimensions.SetCompactMode(_isCompact);
    }

    /// <summary>
    /// Handlers are added with +=, so each call adds another set of subscriptions. OnLoaded is the
    /// only caller here.
    /// </summary>
    private void SetupThemeSwitcher()
    {
        ThemeSwitcher.Configure(_isTestDatabase, _themeMode, _themeColor, _isCompact, _uiScale);
        ThemeSwitcher.ThemeModeSelected += ThemeSwitcher_ThemeModeSelected;
        ThemeSwitcher.SeedColorSelected += ThemeSwitcher_SeedColorSelected;
        ThemeSwitcher.DensitySelected += ThemeSwitcher_DensitySelected;
        ThemeSwitcher.ScaleSelected += ThemeSwitcher_ScaleSelected;
    }

    /// <summary>
    /// Rounds to two decimals, then clamps to 0.75 through 2.5. For example, 2.45 + 0.1 becomes 2.5
    /// and 0.8 - 0.1 becomes 0.75. One ScaleTransform is shared by the header and the form. As a
    /// LayoutTransform it makes the layout reflow at the new size instead of only scaling the
    /// rendered output.
    /// </summary>
    private void ApplyScaleValue(double scale)
    {
        scale = Math.Clamp(Math.Round(scale, 2), 0.75, 2.5);
        _uiScale = scale;

        var transform = new ScaleTransform(scale, scale);
        HeaderGrid.LayoutTransform = transform;
        FormContainer.LayoutTransform = transform;

        ScaleChanged?.Invoke(_uiScale);
    }

    /// <summary>
    /// Picks one of three placements from the saved settings: maximized with stored restore bounds,
    /// normal at stored bounds, or centred in the work area at the default size.
    /// </summary>
    private void ApplyInitialSize()
    {
        var config = ConfigManager.Load();
        
        // Robust defaults from previous/current stable sizing
        double defaultWidth = config.LoginWindowWidth ?? 480;
        // Without stored login-window sizes the defaults are 480 by 720.
        double defaultHeight = config.LoginWindowHeight ?? 720;

        double w = _currentDbSettings.WindowWidth ?? defaultWidth;
        double h = _currentDbSettings.WindowHeight ?? defaultHeight;

        // Secondary safety clamping
        if (w < 380) w = 480;
        // An undersized value is replaced by the default, not raised to the minimum. For example,
        // a width of 300 becomes 480, not 380.
        if (h < 550) h = 720;

        // _trackedBounds is set even when no valid bounds are stored, so later saves keep
        // recording. Valid stored bounds are applied before maximizing so that restoring returns
        // to them.
        if (_currentDbSettings.WindowState == "Maximized")
        {
            _trackedBounds = true;
            if (_currentDbSettings.WindowLeft.HasValue && _currentDbSettings.WindowTop.HasValue &&
                _currentDbSettings.WindowWidth.HasValue && _currentDbSettings.WindowHeight.HasValue)
            {
                double savedLeft = _currentDbSettings.WindowLeft.Value;
                double savedTop = _currentDbSettings.WindowTop.Value;
                double savedW = _currentDbSettings.WindowWidth.Value;
                double savedH = _currentDbSettings.WindowHeight.Value;

                if (IsValidLocation(savedLeft, savedTop, savedW, savedH))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = savedLeft;
                    Top = savedTop;
                    Width = savedW;
                    Height = savedH;
                }
            }
            WindowState = WindowState.Maximized;
            return;
        }
        else if (_currentDbSettings.WindowState == "Normal")
        {
            if (_currentDbSettings.WindowLeft.HasValue && _currentDbSettings.WindowTop.HasValue &&
                _currentDbSettings.WindowWidth.HasValue && _currentDbSettings.WindowHeight.HasValue)
            {
                double savedLeft = _currentDbSettings.WindowLeft.Value;
                double savedTop = _currentDbSettings.WindowTop.Value;
                double savedW = _currentDbSettings.WindowWidth.Value;
                double savedH = _currentDbSettings.WindowHeight.Value;

                if (IsValidLocation(savedLeft, savedTop, savedW, savedH))
                {
                    _trackedBounds = true;

                    // Clamp: if another window is already at this exact location, offset
                    ClampWindowPosition(ref savedLeft, ref savedTop);

                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = savedLeft;
                    Top = savedTop;
                    Width = savedW;
                    Height = savedH;
                    WindowState = WindowState.Normal;
                    return;
                }
            }
        }

        // Centring example: a work area 1920 wide starting at x 0 with w 480 gives left (1920 -
        // 480) / 2 = 720.
        _trackedBounds = false;
        double left = (SystemParameters.WorkArea.Width - w) / 2 + SystemParameters.WorkArea.Left;
        double top = (SystemParameters.WorkArea.Height - h) / 2 + SystemParameters.WorkArea.Top;
        ClampWindowPosition(ref left, ref top);

        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = left;
        Top = top;
        Width = w;
        Height = h;
        WindowState = WindowState.Normal;
    }

    /// <summary>
    /// While another window's top-left corner lies within 15 px, the position moves 30 px right and
    /// down, up to 10 times. If it comes within 200 px of the right or bottom edge of the virtual
    /// screen, it wraps to the virtual screen's origin plus 40. Example: 720,180 occupied becomes
    /// 750,210.
    /// </summary>
    private void ClampWindowPosition(ref double left, ref double top)
    {
        int attempts = 0;
        while (IsPositionOccupied(left, top, this) && attempts < 10)
        {
             left += 30;
             top += 30;
             attempts++;

             // Boundary wrap
             if (left + 200 > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth ||
                 top + 200 > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
             {
                 left = SystemParameters.VirtualScreenLeft + 40;
                 top = SystemParameters.VirtualScreenTop + 40;
             }
        }
    }

    /// <summary>
    /// Compares only top-left corners, within 15 px on each axis. This window, hidden windows and
    /// minimized windows do not count. Without an Application instance nothing is occupied.
    /// </summary>
    private static bool IsPositionOccupied(double left, double top, Window self)
    {
        if (Application.Current == null) return false;
        double tolerance = 15.0;
        foreach (Window w in Application.Current.Windows)
        {
            if (w == self || !w.IsVisible || w.WindowState == WindowState.Minimized) continue;
            if (Math.Abs(w.Left - left) < tolerance && Math.Abs(w.Top - top) < tolerance)
                return true;
        }
        return false;
    }

    /// <summary>
    /// On a single 1920 by 1080 virtual screen, top must lie between 0 and 1040, and left + width
    /// must be at least 100 while left is at most 1820. This keeps part of the window reachable.
    /// </summary>
    private static bool IsValidLocation(double left, double top, double width, double height)
    {
        double vLeft = SystemParameters.VirtualScreenLeft;
        double vTop = SystemParameters.VirtualScreenTop;
        double vWidth = SystemParameters.VirtualScreenWidth;
        double vHeight = SystemParameters.VirtualScreenHeight;

        // Window must be within horizontal bounds and fully below the top edge (y >= vTop)
        if (top < vTop || top > vTop + vHeight - 40) return false;
        if (left + width < vLeft + 100 || left > vLeft + vWidth - 100) return false;

        return true;
    }

    /// <summary>
    /// Reloads the configuration and finds this profile in it. The theme fields are always written.
    /// The bounds are written in one of three ways: cleared when forceDefault is set, taken from
    /// RestoreBounds when maximized, or taken from the live window when _trackedBounds is set. If
    /// none applies, the stored bounds stay as they were. Any exception is logged as a warning and
    /// nothing is rethrown.
    /// </summary>
    private void SaveSessionAndProfileState(bool forceDefault = false)
    {
        try
        {
            var config = ConfigManager.Load();
            var currentProfile = config.Connections.Find(IsCurrentProfile) ?? _profile;

            var dbSetting = currentProfile.GetDbSettings(_database, config);
            dbSetting.ThemeMode = _themeMode.ToString();
            dbSetting.ThemeColor = _themeColor;
            dbSetting.CompactMode = _isCompact;
            dbSetting.UiScale = _uiScale;

            if (forceDefault)
            {
                dbSetting.WindowState = "Default";
                dbSetting.WindowLeft = null;
                dbSetting.WindowTop = null;
                dbSetting.WindowWidth = null;
                dbSetting.WindowHeight = null;
            }
            else if (WindowState == WindowState.Maximized)
            {
                // RestoreBounds holds the normal-state rectangle, so un-maximizing after a restart
                // returns to it rather than to the full screen size.
                dbSetting.WindowState = "Maximized";
                dbSetting.WindowLeft = RestoreBounds.Left;
                dbSetting.WindowTop = RestoreBounds.Top;
                dbSetting.WindowWidth = RestoreBounds.Width;
                dbSetting.WindowHeight = RestoreBounds.Height;
            }
            else if (_trackedBounds)
            {
                dbSetting.WindowState = "Normal";
                dbSetting.WindowLeft = Left;
                dbSetting.WindowTop = Top;
                // ActualWidth is zero before the first layout pass. In that case the requested
                // Width is saved instead.
                dbSetting.WindowWidth = ActualWidth > 0 ? ActualWidth : Width;
                dbSetting.WindowHeight = ActualHeight > 0 ? ActualHeight : Height;
            }

            // The settings are stored under the database key so they are part of the configuration
            // that is saved, and the fields then point at the objects just written.
            currentProfile.DbProfilesSettings[_database] = dbSetting;
            _profile = currentProfile;
            _currentDbSettings = dbSetting;
            ConfigManager.Save(config);
        }
        catch (Exception ex)
        {
            AppLogger.Warn($"Failed to persist state for {_profile.ProfileName} [{_database}]: {ex.Message}");
        }
    }

    /// <summary>
    /// _sizeInitialized is false while repositioning, so the move and resize handlers do not set
    /// _trackedBounds when they run during that time. The save with forceDefault clears the stored
    /// bounds, so the next start uses the centred default.
    /// </summary>
    private void BtnResetLayout_Click(object sender, RoutedEventArgs e)
    {
        _sizeInitialized = false;
        _trackedBounds = false;

        var config = ConfigManager.Load();
        double w = config.LoginWindowWidth ?? 480;
        double h = config.LoginWindowHeight ?? 720;
        if (w < 380) w = 480;
        if (h < 550) h = 720;

        double left = (SystemParameters.WorkArea.Width - w) / 2 + SystemParameters.WorkArea.Left;
        double top = (SystemParameters.WorkArea.Height - h) / 2 + SystemParameters.WorkArea.Top;
        ClampWindowPosition(ref left, ref top);

        WindowState = WindowState.Normal;
        Left = left;
        Top = top;
        Width = w;
        Height = h;

        SaveSessionAndProfileState(true);
        _sizeInitialized = true;
    }

    /// <summary>
    /// Registers the window with ThemeManager, applies the stored scale and wires up the theme
    /// switcher. It then shows the first form, either from the login response (no server call) or
    /// from a fresh initial request.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ThemeManager.RegisterWindow(this);
        ApplyScaleValue(_uiScale);
        SetupThemeSwitcher();

        // Show initial form from login response (avoid second server call)
        if (_initialResponse != null)
        {
            // The field is cleared before processing, so this response can never be processed a
            // second time.
            var resp = _initialResponse;
            _initialResponse = null;
            // From this point on, user moves and resizes are tracked.
            _sizeInitialized = true;
            try
            {
                ProcessResponse(resp);
            }
            finally
            {
                // ExecuteRequestAsync is not used on this path, so the overlay and scan button are
                // reset here, even if ProcessResponse throws.
                LoadingOverlay.Visibility = Visibility.Collapsed;
                BtnScan.IsEnabled = true;
            }
        }
        else
        {
            var req = CreateInitialRequest(_functionId, _profile);
            _sizeInitialized = true;
            await ExecuteRequestAsync(req);
        }
    }

    /// <summary>
    /// A visible LoadingOverlay also works as the busy flag that key actions, the scan button and
    /// wedge scans check before starting a request. The request runs on the thread pool, and
    /// ProcessResponse resumes on the UI thread after the await.
    /// </summary>
    private async Task ExecuteRequestAsync(RunFunctionRequest req)
    {
        LoadingOverlay.Visibility = Visibility.Visible;
        BtnScan.IsEnabled = false;
        try
        {
            var response = await Task.Run(() => req.Process(_connector));
            ProcessResponse(response);
        }
        catch (Exception ex)
        {
            // This catch also receives exceptions thrown by ProcessResponse. If no form has been
            // shown yet, the session is logged off and the main window returns.
            AppLogger.Error("Communication Error: " + ex.Message, ex);
            ShowMessage("Communication Error: " + ex.Message, ex.ToString(), MessageType.Error);
            if (_currentForm == null) ReturnToMainWindow();
        }
        finally
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
            BtnScan.IsEnabled = true;
        }
    }

    /// <summary>
    /// The function id is taken from the argument, then the profile, then the fixed fallback. The
    /// request carries one DT$Event_Params row with Event_Counter 0, the last user name and the
    /// machine name as Device. A Domain column is added only when the profile has a domain.
    /// </summary>
    public static RunFunctionRequest CreateInitialRequest(int functionId, ConnectionProfile profile)
    {
        var fId = functionId != 0 ? functionId : (profile.FunctionId != 0 ? profile.FunctionId : 23161);
        var req = new RunFunctionRequest
        {
            Function = new FunctionIdentification(fId),
            UserData = new FunctionUserData(),
            ReturnAuditlogDetail = ReturnAuditlogDetailType.ExceptionOnly
        };

        var initTable = new DataTable("DT$Event_Params");
        initTable.Columns.Add("Event_Counter", typeof(int));
        var initRow = initTable.NewRow();
        initRow["Event_Counter"] = 0;
        initTable.Columns.Add("Username", typeof(string));
        initTable.Columns.Add("Device", typeof(string));
        initRow["Device"] = Environment.MachineName;

        if (!string.IsNullOrEmpty(profile.Domain))
        {
            initTable.Columns.Add("Domain", typeof(string));
            initRow["Username"] = profile.LastUsername ?? "";
            initRow["Domain"] = profile.Domain;
        }
        else
        {
            initRow["Username"] = profile.LastUsername ?? "";
        }

        initTable.Rows.Add(initRow);

        req.UserData.SetDatastores(new List<DataTable> { initTable });
        return req;
    }

    /// <summary>
    /// Checks a response without touching this window. It fails on a null response, on the
    /// exception state, on an Event_Counter that is zero, missing or unparseable, or on a blank
    /// OUT_Form. It also fails when the form text does not parse to a Form. Example: Event_Counter
    /// "0" fails with the incomplete-data message.
    /// </summary>
    public static bool IsValidFormResponse(RunFunctionResponse response, out string errorMessage)
    {
        errorMessage = null;
        if (response == null) { errorMessage = "no response"; return false; }
        if (response.State == ResponseState.Exception) { errorMessage = response.Error?.Message ?? "exception"; return false; }

        string formString = null;
        int outResult = 0;
        if (response.OutputParams != null && response.OutputParams.Table != null && response.OutputParams.Table.Rows.Count > 0)
        {
            var outTable = response.OutputParams.Table;
            var row = outTable.Rows[0];
            if (outTable.Columns.Contains("Event_Counter")) int.TryParse(row["Event_Counter"]?.ToString(), out outResult);
            if (outTable.Columns.Contains("OUT_Form")) formString = row["OUT_Form"]?.ToString();
        }

        if (outResult == 0 || string.IsNullOrWhiteSpace(formString))
        {
            errorMessage = "Server returned incomplete data (OUT_Result=0 or empty form).";
            return false;
        }

        try
        {
            var parser = new FormParser();
            var validCtrl = parser.Parse(formString);
            if (validCtrl == null || !(validCtrl is Form))
            {
                errorMessage = "Failed to parse server response into a valid form.";
                return false;
            }
        }
        catch (Exception exc) { errorMessage = "Parsing Error: " + exc.Message; return false; }

        return true;
    }

    /// <summary>
    /// State is saved on every close attempt. Unless a log-off or forced shutdown is under way, the
    /// close is cancelled and an F2 event is sent, so the server decides what comes next.
    /// </summary>
    private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        SaveSessionAndProfileState();

        if (!_isLogOff && !_forceShutdown)
        {
            e.Cancel = true;
            _ = LoadNextFormAsync("F2", "");
        }
        else
        {
            // Queued on the dispatcher, so the session count is refreshed after this closing
            // handler has returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainWin = System.Windows.Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault();
                mainWin?.UpdateActiveSessionsCount();
            }));
        }
    }

    // === Dynamic Form Key Navigation ===
    private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // As a tunnelling preview event it sees every focus change in the window. Focus moving
        // into the menu, the menu button or the scan button is ignored, so the element the user
        // was working in is remembered.
        if (e.NewFocus is DependencyObject depObj)
        {
            if (!ViewGenerator.IsDescendantOf(depObj, MainMenu) &&
                !ViewGenerator.IsDescendantOf(depObj, BtnMenu) && !ViewGenerator.IsDescendantOf(depObj, BtnScan))
            {
                _lastFocusedBeforeMenu = depObj;
            }
        }
    }

    /// <summary>
    /// Escape reaches this bubbling handler because OnPreviewKeyDown lets it through. It sends the
    /// same F2 event as the back button, unless a child control has already handled it.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            _ = LoadNextFormAsync("F2", "");
        }
    }

    /// <summary>
    /// Order matters here. Ctrl+Shift+S is checked before the plain Ctrl shortcuts. Ctrl+0 resets
    /// the zoom and returns, so it never reaches GetActionForKey, where Ctrl+D0 would otherwise map
    /// to an action.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Screenshot (Ctrl+Shift+S)
        if (e.Key == Key.S && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
        {
            e.Handled = true;
            CaptureFormScreenshot();
            return;
        }

        // Ctrl+L - Open Logs Folder
        if (e.Key == Key.L && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            e.Handled = true;
            AppLogger.OpenLogsFolder();
            return;
        }
        // Ctrl+N - Show main window
        if (e.Key == Key.N && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            e.Handled = true;
            MenuMainWindow_Click(sender, e);
            return;
        }

        // Dynamic Form Zoom controls (Ctrl + =/+/-)
        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            if (e.Key == Key.OemPlus || e.Key == Key.Add)
            {
                e.Handled = true;
                ZoomIn();
                return;
            }
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                e.Handled = true;
                ZoomOut();
                return;
            }
            if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                e.Handled = true;
                ResetZoom();
                return;
            }
        }

        // With Alt held, and for F10, WPF reports Key.System and puts the real key in SystemKey.
        // Without this step F10 would never be recognised.
        var actualKey = e.Key == Key.System ? e.SystemKey : e.Key;
        if (actualKey == Key.Enter || actualKey == Key.Escape) return;

        // Keys with no mapping, such as Alt+F4, are left unhandled, so the system close still
        // happens and reaches OnClosing.
        string action = GetActionForKey(e);
        if (action != null)
        {
            e.Handled = true;
            _ = SendKeyActionAsync(action);
        }
    }

    // Mapping from WPF Key to command action id
    private string GetActionForKey(KeyEventArgs e)
    {
        // Shift is not checked, so Shift+F1 maps like F1. Any combination of Ctrl and Alt together
        // maps to nothing.
        var actualKey = e.Key == Key.System ? e.SystemKey : e.Key;

        // Enter and ESC should not be treated as command actions here
        if (actualKey == Key.Enter || actualKey == Key.Escape) return null;

        var mods = Keyboard.Modifiers;
        bool alt = (mods & ModifierKeys.Alt) != 0;
        bool ctrl = (mods & ModifierKeys.Control) != 0;

        // Function keys without modifiers
        if (!alt && !ctrl)
        {
            switch (actualKey)
            {
                case Key.F1: return "b";
                case Key.F2: return "c";
                case Key.F3: return "d";
                case Key.F4: return "e";
                case Key.F5: return "f";
                case Key.F6: return "g";
                case Key.F7: return "h";
                case Key.F8: return "i";
                case Key.F9: return "j";
                case Key.F10: return "k";
                case Key.F11: return "l";
                case Key.F12: return "m";
                case Key.F13: return "n";
                case Key.F14: return "o";
            }
        }

        // Ctrl + digit keys
        if (ctrl && !alt)
        {
            switch (actualKey)
            {
                case Key.D0:
                case Key.NumPad0: return "p";
                case Key.D1:
                case Key.NumPad1: return "q";
                case Key.D2:
                case Key.NumPad2: return "r";
                case Key.D3:
                case Key.NumPad3: return "s";
                case Key.D4:
                case Key.NumPad4: return "t";
                case Key.D5:
                case Key.NumPad5: return "u";
                case Key.D6:
                case Key.NumPad6: return "v";
                case Key.D7:
                case Key.NumPad7: return "w";
                case Key.D8:
                case Key.NumPad8: return "x";
                case Key.D9:
                case Key.NumPad9: return "y";
            }
        }

        return null;
    }

    private async Task SendKeyActionAsync(string actionKey)
    {
        // Ignored while a request is in flight, so repeated key presses cannot stack server calls.
        if (LoadingOverlay.Visibility == Visibility.Visible) return;

        // Determine focused object id
        DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
        // When focus is missing or sits in the menu or its button, the element remembered before
        // the menu opened is used as the target.
        if (focusedElement is null || ViewGenerator.IsDescendantOf(focusedElement, MainMenu) || ViewGenerator.IsDescendantOf(focusedElement, BtnMenu))
        {
            focusedElement = _lastFocusedBeforeMenu;
        }
        string focusedObjectId = GetElementTag(focusedElement);

        var extraParams = new Dictionary<string, string> { { "Event_KeyAction", actionKey } };
        // Inside a browse control, its selected values are added as Event_SelectedValues, but only
        // when they are not empty.
        var browseControl = GetParentBrowseControl(focusedElement);
        if (browseControl != null)
        {
            string selectedValues = browseControl.GetSelectedValues();
            if (!string.IsNullOrEmpty(selectedValues))
                extraParams["Event_SelectedValues"] = selectedValues;
        }

        await LoadNextFormAsync("EventKeyPress", "", null, null, extraParams, focusedObjectId);
    }

    /// <summary>
    /// Walks up from the element and returns the first non-empty string Tag. Example: a TextBlock
    /// inside a tagged Border returns the Border's tag. The visual parent is tried first. The
    /// logical parent is the fallback, because VisualTreeHelper.GetParent throws for elements that
    /// are not visuals. Returns "" when no ancestor has a tag.
    /// </summary>
    private static string GetElementTag(DependencyObject element)
    {
        while (element is not null)
        {
            if (element is FrameworkElement fe && fe.Tag is string tag && !string.IsNullOrEmpty(tag))
            {
                return tag;
            }
            
            // Traverse parent bypassing Visual3D errors by moving to logical parent for non-visuals
            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                try { parent = VisualTreeHelper.GetParent(element); } catch { }
            }
            
            if (parent is null && element is FrameworkElement fe2)
            {
                parent = fe2.Parent;
            }
            
            if (parent is null && element is FrameworkContentElement fce)
            {
                parent = fce.Parent;
            }
            
            element = parent;
        }
        return "";
    }

    /// <summary>
    /// Uses the same visual-then-logical parent walk as GetElementTag to find the nearest enclosing
    /// IBrowseControl, or null.
    /// </summary>
    private static IBrowseControl GetParentBrowseControl(DependencyObject element)
    {
        while (element is not null)
        {
            if (element is IBrowseControl ibc)
            {
                return ibc;
            }

            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                try { parent = VisualTreeHelper.GetParent(element); } catch { }
            }

            if (parent is null && element is FrameworkElement fe2)
            {
                parent = fe2.Parent;
            }

            if (parent is null && element is FrameworkContentElement fce)
            {
                parent = fce.Parent;
            }

            element = parent;
        }
        return null;
    }

    private async void BtnScan_Click(object sender, RoutedEventArgs e)
    {
        if (LoadingOverlay.Visibility != Visibility.Visible)
        {
            // Determine focused object id
            string focusedObjectId = null;
            DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
            // BtnScan is excluded as well, because clicking it can give it focus.
            if (focusedElement is null || ViewGenerator.IsDescendantOf(focusedElement, MainMenu) || ViewGenerator.IsDescendantOf(focusedElement, BtnMenu) || ViewGenerator.IsDescendantOf(focusedElement, BtnScan))
            {
                focusedElement = _lastFocusedBeforeMenu;
            }
            focusedObjectId = GetElementTag(focusedElement);

            var scanner = new BarcodeScannerWindow(this, ProfileName);
            // Values are sent only when the modal scanner closes with success. Several codes are
            // serialised as a JSON list of value and type, with the type "MULTISCAN". A single
            // code is sent with its own type.
            if (scanner.ShowOwnerModal(this) == true)
            {
                // Scan success: send values to server with multiscan support
                if (scanner.IsMultiscan && scanner.ScannedCodesList.Count > 0)
                {
                    var multiscanDtos = scanner.ScannedCodesList.Select(item => new MultiscanBarcodeDto
                    {
                        Value = item.Code,
                        Type = BarcodeScannerWindow.GetCleanSymbologyType(item.Symbology, item.RawSymbology)
                    }).ToList();

                    string jsonCodes = JsonSerializer.Serialize(multiscanDtos);
                    await LoadNextFormAsync("EventKey", "", jsonCodes, "MULTISCAN", null, focusedObjectId);
                }
                else
                {
                    string scannedCode = scanner.ScannedCode;
                    string scannedType = scanner.ScannedType;
                    await LoadNextFormAsync("EventKey", "", scannedCode, scannedType, null, focusedObjectId);
                }
            }
        }
    }

    private async void OnScannerEvent(KeyboardWedgeScanResult result)
    {
        // Scans are dropped during a forced shutdown and while a request is running.
        if (_forceShutdown || LoadingOverlay.Visibility == Visibility.Visible) return;
        
        // Suppress new scans if any modal dialog is already open
        if (this.OwnedWindows.OfType<Window>().Any(w => w.IsVisible)) return;

        // Determine focused object id
        string focusedObjectId = null;
        DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
        if (focusedElement is null || ViewGenerator.IsDescendantOf(focusedElement, MainMenu) || ViewGenerator.IsDescendantOf(focusedElement, BtnMenu) || ViewGenerator.IsDescendantOf(focusedElement, BtnScan))
        {
            focusedElement = _lastFocusedBeforeMenu;
        }
        focusedObjectId = GetElementTag(focusedElement);

        AppLogger.Info($"Keyboard Wedge Hook intercepted physical scan: {result.Code} ({result.Symbology}). Focused Object: {focusedObjectId}");

        // Send scan to server with barcode value and type
        await LoadNextFormAsync("EventKey", "", result.Code, result.Symbology, null, focusedObjectId);
    }

    /// <summary>
    /// Records the focused element before the context menu opens and takes focus, so a menu key
    /// action still targets that element.
    /// </summary>
    private void BtnMenu_Click(object sender, RoutedEventArgs e)
    {
        DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
        if (focusedElement is not null && !ViewGenerator.IsDescendantOf(focusedElement, MainMenu) &&
            !ViewGenerator.IsDescendantOf(focusedElement, BtnMenu) && !ViewGenerator.IsDescendantOf(focusedElement, BtnScan))
        {
            _lastFocusedBeforeMenu = focusedElement;
        }

        if (BtnMenu.ContextMenu != null)
        {
            BtnMenu.ContextMenu.PlacementTarget = BtnMenu;
            BtnMenu.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            BtnMenu.ContextMenu.IsOpen = true;
        }
    }

    private void MenuKeyAction_Click(object sender, RoutedEventArgs e)
    {
        // Menu command that sends a fixed key action through the same path as the function keys.
        _ = SendKeyActionAsync("z");
    }

    private void MenuLoggerLog_Click(object sender, RoutedEventArgs e)
    {
        AppLogger.OpenLogsFolder();
    }

    private void MenuMainWindow_Click(object sender, RoutedEventArgs e)
    {
        // Reuses an existing main window if there is one, and creates one only when none is open.
        var mainWin = System.Windows.Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault();
        if (mainWin != null)
        {
            mainWin.RestoreAndActivate();
            return;
        }
        new MainWindow().Show();
    }

    private void MenuLogOff_Click(object sender, RoutedEventArgs e)
    {
        HideAndLogOff(true, false);
    }

    private void MenuExit_Click(object sender, RoutedEventArgs e)
    {
        // Confirmation is asked only when other session windows exist. Each of those is forced
        // off, and a failure in one is ignored so the rest still close before this window exits.
        var otherSessions = System.Windows.Application.Current?.Windows.OfType<DynamicFormWindow>().Where(IsDifferentWindow).ToList();
        if (otherSessions != null && otherSessions.Count > 0)
        {
            string title = "Exit application";
            string message = $"There are {otherSessions.Count} other open session(s). They will be logged off and closed before the application exits. Do you want to continue?";
            if (!MessageDialogWindow.Confirm(this, title, message, "Yes", "No"))
                return;

            foreach (var session in otherSessions)
            {
                try
                {
                    session.ForceLogOff();
                }
                catch { }
            }
        }

        HideAndLogOff(false, true);
    }

    /// <summary>
    /// The flags are set before Close so that OnClosing lets the close through. The server log-off
    /// runs fire-and-forget on the thread pool through a local copy of the connector, and its
    /// exceptions are swallowed.
    /// </summary>
    public void ForceLogOff()
    {
        _forceShutdown = true;
        _isLogOff = true;
        try
        {
            var connector = _connector;
            if (connector != null)
            {
                Task.Run(() =>
                {
                    try { connector.LogOff(); } catch { }
                });
            }
        }
        catch { }

        try
        {
            SaveSessionAndProfileState();
        }
        catch { }

        this.Close();
    }

    /// <summary>
    /// Starts the server log-off in the background, saves state, and sets _isLogOff before Close so
    /// the close is not cancelled. It shows the main window when asked, and shuts the application
    /// down after closing when isExit is set.
    /// </summary>
    private void HideAndLogOff(bool activateMainWindow, bool isExit = false)
    {
        try
        {
            var connector = _connector;
            if (connector != null)
            {
                Task.Run(() =>
                {
                    try { connector.LogOff(); } catch { }
                });
            }
        }
        catch { }

        SaveSessionAndProfileState();
        _isLogOff = true; // Prevent OnClosing from cancelling the close

        if (activateMainWindow)
        {
            var mainWin = System.Windows.Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWin != null)
            {
                mainWin.RestoreAndActivate();
            }
            else
            {
                var newMain = new MainWindow();
                newMain.Show();
            }
        }

        this.Close();

        if (isExit)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }

    private void ReturnToMainWindow()
    {
        HideAndLogOff(true, false);
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        _ = LoadNextFormAsync("F2", "");
    }

    /// <summary>
    /// Works in order: shows audit-log user messages, handles the exception state, reads the
    /// counter and form text, saves the raw form, parses it, then either renders a Form or falls
    /// back. A failure before a form exists sends the user back to the main window.
    /// </summary>
    private void ProcessResponse(RunFunctionResponse response)
    {
        // Collect warning and error entries from the audit log and show them in one dialog.
        try
        {
            // Read through dynamic, so any missing member throws at runtime. The catch below then
            // skips the message dialog without stopping form processing.
            dynamic respObj = response;
            if (respObj.AuditLog != null && respObj.AuditLog.Entries != null)
            {
                var warnings = new StringBuilder();
                bool hasError = false;

                foreach (var entry in respObj.AuditLog.Entries)
                {
                    string kind = entry.Kind?.ToString() ?? "";
                    if (!kind.Equals("UserMessage", StringComparison.OrdinalIgnoreCase)) continue;

                    string txt = entry.Message?.ToString() ?? "";
                    string severity = entry.Severity?.ToString() ?? "";

                    // Prefixed messages are collected with the prefix removed, whatever their
                    // severity. Only unprefixed entries with Error severity set hasError. So a
                    // lone "[ERROR] Stock low" appears as "Stock low" in a warning-type dialog.
                    if (txt.StartsWith("[WARNING]", StringComparison.OrdinalIgnoreCase) ||
                        txt.StartsWith("[ERROR]", StringComparison.OrdinalIgnoreCase))
                    {
                        // Strip the [WARNING]/[ERROR] prefix
                        txt = Regex.Replace(txt, @"^\s*\[(WARNING|ERROR)\]\s*", "", RegexOptions.IgnoreCase);
                        warnings.AppendLine(txt);
                    }
                    else if (severity.Equals("Error", StringComparison.OrdinalIgnoreCase))
                    {
                        warnings.AppendLine(txt);
                        hasError = true;
                    }
                }

                if (warnings.Length > 0)
                {
                    MessageType dialogType = hasError ? MessageType.Error : MessageType.Warning;
                    var title = dialogType == MessageType.Warning ? "Atención" : "Error / Aviso";

                    MessageDialogWindow.Show(this, dialogType, title, warnings.ToString().Trim(), null);
                }
            }
        }
        catch { }

        if (response.State == ResponseState.Exception)
        {
            string message = response.Error?.Message ?? "Unknown server error.";
            string detail = null;
            try
            {
                dynamic errObj = response.Error;
                string extracted = errObj?.ToString();
                // Detail is shown only when the error's ToString adds something beyond its
                // Message.
                if (extracted != null && extracted != message) detail = extracted;
            }
            catch { }

            ShowMessage(message, detail, MessageType.Error);
            if (_currentForm == null) ReturnToMainWindow();
            return;
        }

        string formString = null;
        if (response.OutputParams != null && response.OutputParams.Table != null && response.OutputParams.Table.Rows.Count > 0)
        {
            var outTable = response.OutputParams.Table;
            var row = outTable.Rows[0];
            // Writes straight into _originalCounter. An unparseable value sets it to zero, and a
            // missing column leaves the previous counter in place.
            if (outTable.Columns.Contains("Event_Counter")) int.TryParse(row["Event_Counter"]?.ToString(), out _originalCounter);
            if (outTable.Columns.Contains("OUT_Form")) formString = row["OUT_Form"]?.ToString();
        }

        // The error text is shown only when no form exists yet, but the session returns to the
        // main window in both cases.
        if (string.IsNullOrEmpty(formString) || _originalCounter == 0)
        {
            LoadingOverlay.Visibility = Visibility.Visible;
            if (_currentForm == null) ShowMessage("Server returned no form data.", null, MessageType.Error);
            ReturnToMainWindow();
            return;
        }

        // Save server response for debugging
        var responseFileName = $"ServiceGate.response.{SanitizeFileName(_profile.ProfileName)}.{SanitizeFileName(_database)}.json";
        try
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, responseFileName), formString);
        }
        catch { }

        var parser = new FormParser();
        var control = parser.Parse(formString);
        if (control == null)
        {
            ShowMessage("Server returned invalid form data.", null, MessageType.Error);
            if (_currentForm == null) ReturnToMainWindow();
            return;
        }

        // The background, title and scan-button visibility come from the form. The old values in
        // _formState are dropped because the new form's values come from the server. Focus is then
        // moved to the control the server named.
        if (control is Form form)
        {
            _currentForm = form;
            ApplyBackgroundColor(form);
            TitleLabel.Text = form.Title;
            BtnScan.Visibility = form.TriggerCodeScanned ? Visibility.Visible : Visibility.Collapsed;
            ApplyThemeResources();

            var viewGen = new ViewGenerator(this);
            var uiElement = viewGen.Generate(form, false);

            _formState.Clear();
            FormContainer.Children.Clear();
            FormContainer.Children.Add(uiElement);

            FocusElement(form.FocusedObjectId);
            return;
        }

        // A parsed control that is not a Form is ignored when a form is already shown. Only a
        // first response without a usable form ends the session.
        if (_currentForm == null)
        {
            ShowMessage("Failed to generate valid view.", null, MessageType.Error);
            ReturnToMainWindow();
        }
    }

    /// <summary>
    /// Copies the values the user has typed from the live controls into the form model, then
    /// regenerates the view, so a theme change does not lose input. _formState is not cleared
    /// first, so the collected values are merged over existing entries.
    /// </summary>
    private void RebuildCurrentForm()
    {
        if (_currentForm != null && FormContainer.Children.Count > 0)
        {
            ApplyThemeResources();
            ApplyBackgroundColor(_currentForm);
            CollectFormValues(FormContainer);
            RestoreFormValues(_currentForm, _formState);

            var viewGen = new ViewGenerator(this);
            var uiElement = viewGen.Generate(_currentForm, false);
            FormContainer.Children.Clear();
            FormContainer.Children.Add(uiElement);
        }
    }

    private void ApplyBackgroundColor(Form form)
    {
        // Blank colours and the specific value excluded here fall through to the theme background.
        if (form != null && !string.IsNullOrWhiteSpace(form.BgColor) && !string.Equals(form.BgColor.Trim(), "#FF00", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var isDark = IsDark;
                var baseBg = (Color)ColorConverter.ConvertFromString(ViewGenerator.FormatColor(form.BgColor));
                if (baseBg.A > 0)
                {
                    // In dark mode the server colour is blended with black at factor 0.6. A fully
                    // transparent colour uses the theme background instead. The frozen brush is
                    // shared by the container and the window.
                    var bg = new SolidColorBrush(isDark ? AppTheme.BlendARGB(baseBg, Colors.Black, 0.6f) : baseBg);
                    bg.Freeze();
                    FormContainer.Background = bg;
                    this.Background = bg;
                    return;
                }
            }
            catch { }
        }

        // Reset to standard dynamic application background if not specified or failed to parse
        FormContainer.Background = Brushes.Transparent;
        // A resource reference, not a fixed brush, so the window background follows later theme
        // resource updates.
        this.SetResourceReference(Window.BackgroundProperty, "AppSurfaceBrush");
    }

    /// <summary>
    /// Walks the whole model recursively and writes stored values into controls whose id matches. A
    /// checkbox is checked only for "-1", and any other stored value unchecks it.
    /// </summary>
    private static void RestoreFormValues(Control control, Dictionary<string, string> values)
    {
        if (control == null) return;

        if (!string.IsNullOrEmpty(control.Id) && values.TryGetValue(control.Id, out var value))
        {
            if (control is DynamicUI.InputBox inputBox) inputBox.Text = value;
            else if (control is DynamicUI.CheckBox checkBox) checkBox.Checked = value == "-1";
            else if (control is DynamicUI.ListBox listBox) listBox.SelectedValue = value;
            else if (control is DynamicUI.RichBox richBox) richBox.Text = value;
        }

        if (control.Children != null)
        {
            foreach (var child in control.Children)
                RestoreFormValues(child, values);
        }
    }

    private void FocusElement(string focusedObjectId)
    {
        if (string.IsNullOrEmpty(focusedObjectId)) return;

        // Deferred to Loaded priority so the freshly generated elements are in the visual tree
        // before searching. For a Grid that contains a DataGrid, the DataGrid gets focus. Text and
        // password boxes also get all their text selected.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            var target = FindElementByTag(FormContainer, focusedObjectId) as UIElement;
            if (target is null) return;

            if (target is Grid grid)
            {
                var dg = ViewGenerator.GetVisualChild<DataGrid>(grid);
                if (dg != null)
                {
                    dg.Focus();
                    return;
                }
            }

            target.Focus();
            if (target is TextBox textBox) textBox.SelectAll();
            else if (target is PasswordBox passwordBox) passwordBox.SelectAll();
        }), DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Depth-first over the visual tree, so the first match in child order wins. It compares the
    /// Tag's string form, and an element with no Tag never matches.
    /// </summary>
    private DependencyObject FindElementByTag(DependencyObject parent, string tag)
    {
        if (parent is null) return null;

        FrameworkElement fe = parent as FrameworkElement;
        if (fe is not null)
        {
            string feTag = fe.Tag?.ToString();
            if (feTag == tag) return parent;
        }

        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            var found = FindElementByTag(child, tag);
            if (found is not null) return found;
        }
        return null;
    }

    private void ShowMessage(string message, string detailMessage = null, MessageType type = MessageType.Error)
    {
        // Error messages get the title "Error". Other types get an empty title.
        MessageDialogWindow.Show(this, type, type == MessageType.Error ? "Error" : "", message, detailMessage);
    }

    // === IFormActionListener implementation ===

    public async void OnControlAction(Control control, string actionId)
    {
        // async void handlers cannot report failures to their caller. ExecuteRequestAsync catches
        // communication and processing errors itself.
        await LoadNextFormAsync("EventActionCliced", actionId);
    }

    public async void OnInputChanged(Control control, string value)
    {
        // Stores the value under the control id before the request. LoadNextFormAsync then
        // rebuilds _formState from the live controls.
        _formState[control.Id] = value;
        await LoadNextFormAsync("EventOnChange", control.Id);
    }
    public async void OnCheckBoxChanged(Control control, bool isChecked)
    {
        // Ignored when the control is missing or has no id, since the id is the event target. A
        // checked state is stored as "-1" and an unchecked one as "0".
        if (control is null || string.IsNullOrEmpty(control.Id)) return;
        _formState[control.Id] = isChecked ? "-1" : "0";
        await LoadNextFormAsync("EventChkChange", control.Id);
    }
    public async void OnListBoxChanged(Control control, string value)
    {
        if (control is null || string.IsNullOrEmpty(control.Id)) return;
        _formState[control.Id] = value;
        await LoadNextFormAsync("EventLSTChange", control.Id);
    }
    public async void OnRichBoxChanged(Control control, string value)
    {
        if (control is null || string.IsNullOrEmpty(control.Id)) return;
        _formState[control.Id] = value;
        await LoadNextFormAsync("EventOnRichChange", control.Id);
    }
    public async void OnRichBoxPinChanged(Control control)
    {
        if (control is null || string.IsNullOrEmpty(control.Id)) return;
        await LoadNextFormAsync("EventActionPin", control.Id);
    }
    public async void OnBrowseAction(Control control, string eventType, Dictionary<string, string> eventParams)
    {
        // An F2 browse event is sent with an empty target, like the back action. Other browse
        // events target the control id, or "" when the control is null. The event parameters
        // become extra columns of the event row.
        string targetId = eventType == "F2" ? "" : control?.Id ?? "";
        await LoadNextFormAsync(eventType, targetId, null, null, eventParams, null);
    }
    public async void OnTabSelected(Control control, int tabIndex)
    {
        // The tab index is sent as text in the target id, for example index 2 is sent as "2".
        await LoadNextFormAsync("EventTAB", tabIndex.ToString());
    }

    // === Core Server Call ===

    private async Task LoadNextFormAsync(string eventKey, string eventTargetId, string scanValue = null, string scanType = null, Dictionary<string, string> extraParams = null, string focusedObjectId = null)
    {
        // Builds DT$Event_Params with one row: event key, target, the echoed counter, and
        // Event_Repeat 0. The barcode, barcode type and focused-object columns are added only when
        // their argument is non-null, so "" still adds the column. Every extra parameter becomes a
        // string column, and a null value is sent as "".
        var req = new RunFunctionRequest
        {
            Function = new FunctionIdentification(_functionId),
            UserData = new FunctionUserData()
        };
        req.ReturnAuditlogDetail = ReturnAuditlogDetailType.ExceptionOnly;
        var eventTable = new DataTable("DT$Event_Params");
        eventTable.Columns.Add("Event_Key", typeof(string));
        eventTable.Columns.Add("Event_TargetId", typeof(string));
        eventTable.Columns.Add("Event_Counter", typeof(int));
        eventTable.Columns.Add("Event_Repeat", typeof(int));

        if (scanValue != null)
            eventTable.Columns.Add("Event_Barcode", typeof(string));
        if (scanType != null)
            eventTable.Columns.Add("Event_BarcodeType", typeof(string));
        if (focusedObjectId != null)
            eventTable.Columns.Add("Event_FocusedObjectId", typeof(string));

        if (extraParams != null)
        {
            foreach (var kvp in extraParams)
            {
                // An extra key that equals an existing column, such as Event_Key, adds no
                // duplicate column. Its value then overwrites the fixed one, because the extras
                // are assigned last.
                if (!eventTable.Columns.Contains(kvp.Key))
                    eventTable.Columns.Add(kvp.Key, typeof(string));
            }
        }

        var eventRow = eventTable.NewRow();
        eventRow["Event_Key"] = eventKey;
        eventRow["Event_TargetId"] = eventTargetId;
        eventRow["Event_Counter"] = _originalCounter;
        eventRow["Event_Repeat"] = 0;

        if (scanValue != null)
            eventRow["Event_Barcode"] = scanValue;
        if (scanType != null)
            eventRow["Event_BarcodeType"] = scanType;
        if (focusedObjectId != null)
            eventRow["Event_FocusedObjectId"] = focusedObjectId;
        if (extraParams != null)
        {
            foreach (var kvp in extraParams)
                eventRow[kvp.Key] = kvp.Value ?? "";
        }

        eventTable.Rows.Add(eventRow);

        // 2. Form Controls DataStore
        var formTable = new DataTable("DT$Form_Controls");
        formTable.Columns.Add("Control_Id", typeof(string));
        formTable.Columns.Add("Control_Value", typeof(string));

        // Clear the dictionary and re-collect ALL controls every time. 
        // This supports HideOnInit/VisibleOnClick by capturing values of hidden controls too.
        _formState.Clear();
        CollectFormValues(FormContainer);

        foreach (var kvp in _formState)
        {
            var row = formTable.NewRow();
            row["Control_Id"] = kvp.Key;
            row["Control_Value"] = kvp.Value;
            formTable.Rows.Add(row);
        }

        req.UserData.SetDatastores(new List<DataTable> { eventTable, formTable });

        await ExecuteRequestAsync(req);
    }

    /// <summary>
    /// Reads all Tag values from WPF elements in the form container.
    /// Gets text, checked state, or selected value depending on control type.
    /// </summary>
    private void CollectFormValues(DependencyObject parent)
    {
        // Recurses into every child, including tagged ones, so tagged controls nested inside other
        // tagged elements are also collected. A later control with the same tag overwrites the
        // earlier entry. Tagged elements of any other type are passed over.
        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement fe && !string.IsNullOrEmpty(fe.Tag?.ToString()))
            {
                string id = fe.Tag.ToString();
                if (child is TextBox textBox)
                {
                    _formState[id] = textBox.Text;
                }
                else if (child is PasswordBox passwordBox)
                {
                    _formState[id] = passwordBox.Password;
                }
                else if (child is System.Windows.Controls.CheckBox checkBox)
                {
                    _formState[id] = checkBox.IsChecked == true ? "-1" : "0";
                }
                else if (child is ComboBox comboBox)
                {
                    string selected = "";
                    // The selected item's Tag is preferred to SelectedValue. With nothing selected
                    // the value is "".
                    if (comboBox.SelectedItem is ComboBoxItem item && item.Tag != null)
                        selected = item.Tag.ToString() ?? "";
                    else if (comboBox.SelectedValue != null)
                        selected = comboBox.SelectedValue.ToString() ?? "";
                    _formState[id] = selected;
                }
            }

            CollectFormValues(child);
        }
    }

    private static string SanitizeFileName(string name)
    {
        // A null or empty name becomes "default". Each character that is invalid in file names
        // becomes '_'.
        if (string.IsNullOrEmpty(name)) return "default";
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name;
    }

    /// <summary>
    /// Win32 device-context and bitmap functions used to copy a rectangle of the screen into a
    /// bitmap for the screenshot.
    /// </summary>
    [DllImport("user32.dll")] private static extern IntPtr GetDC(IntPtr hWnd);
    [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleDC(IntPtr hDC);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
    [DllImport("gdi32.dll")] private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
    [DllImport("gdi32.dll")] private static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
    [DllImport("gdi32.dll")] private static extern bool DeleteDC(IntPtr hdc);
    [DllImport("gdi32.dll")] private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Standard raster-operation flags: SRCCOPY copies the source pixels unchanged, and CAPTUREBLT
    /// also includes layered windows in the copy.
    /// </summary>
    private const int SRCCOPY = 0x00cc0020;
    private const int CAPTUREBLT = 0x40000000;

    private void CmdStatusBarMenu_Click(object sender, RoutedEventArgs e)
    {
        CaptureFormScreenshot();
    }

    /// <summary>
    /// Captures the screen rectangle from FormBorder's top-left corner across its width, down to
    /// the top of the status bar when it is laid out, otherwise down to the bottom of
    /// FormContainer. It puts the image on the clipboard as PNG and as a bitmap, then plays the
    /// capture feedback.
    /// </summary>
    public void CaptureFormScreenshot()
    {
        try
        {
            if (!IsLoaded || FormBorder == null || FormContainer == null || FormBorder.ActualHeight <= 0 || FormContainer.ActualHeight <= 0) return;

            // Capture the complete FormBorder (card-style surface containing title and content).
            var topLeft = FormBorder.PointToScreen(new Point(0, 0));
            var topRight = FormBorder.PointToScreen(new Point(FormBorder.ActualWidth, 0));
            var bottomRight = StatusBar != null && StatusBar.IsLoaded && StatusBar.ActualHeight > 0 
                ? StatusBar.PointToScreen(new Point(0, 0))
                : FormContainer.PointToScreen(new Point(0, FormContainer.ActualHeight));

            // PointToScreen returns device pixels, which match the screen device context. Example:
            // a top-left of (100.4, 50.6) gives x 100 and y 51.
            int x = (int)Math.Round(topLeft.X);
            int y = (int)Math.Round(topLeft.Y);
            int width = (int)Math.Round(topRight.X - topLeft.X);
            int height = (int)Math.Round(bottomRight.Y - topLeft.Y);

            if (width <= 0 || height <= 0) return;

            IntPtr screenDC = GetDC(IntPtr.Zero);
            if (screenDC == IntPtr.Zero) return;

            IntPtr memoryDC = CreateCompatibleDC(screenDC);
            IntPtr bitmapPtr = CreateCompatibleBitmap(screenDC, width, height);
            IntPtr oldBitmap = SelectObject(memoryDC, bitmapPtr);

            BitmapSource bitmapSource;
            try
            {
                BitBlt(memoryDC, 0, 0, width, height, screenDC, x, y, SRCCOPY | CAPTUREBLT);

                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    bitmapPtr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                bitmapSource.Freeze();
            }
            finally
            {
                // The original bitmap is selected back before the new one is deleted, and the
                // memory and screen contexts are released, even if BitBlt or the conversion
                // throws.
                SelectObject(memoryDC, oldBitmap);
                DeleteObject(bitmapPtr);
                DeleteDC(memoryDC);
                ReleaseDC(IntPtr.Zero, screenDC);
            }

            DataObject dataObj = new DataObject();

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            MemoryStream memoryStream = new MemoryStream();
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            dataObj.SetData("PNG", memoryStream, false);
            dataObj.SetData(DataFormats.Bitmap, bitmapSource, true);

            // The clipboard can be briefly held by another process. Up to five attempts are made,
            // 50 ms apart, and the fifth failure is rethrown to the outer catch, which logs it and
            // shows an error in the status bar.
            bool success = false;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetDataObject(dataObj, true);
                    success = true;
                    break;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    if (i == 4) throw;
                    Thread.Sleep(50);
                }
            }

            if (!success) return;

            FlashFormCapture(width, height);
        }
        catch (Exception exc)
        {
            AppLogger.Error("Failed to copy form image to clipboard", exc);
            if (StatusMessage != null) StatusMessage.Text = "Error copying image";
        }
    }

    /// <summary>
    /// Runs three independent effects, each skipped when its element is missing: a quick fade on
    /// the form overlay, a camera pulse on the top bar, and a temporary status text with its size.
    /// </summary>
    private void FlashFormCapture(int width, int height)
    {
        // 1. Surface flash on FormContainer content
        if (ScreenFlashOverlay != null)
        {
            // FillBehavior.Stop drops the animated value when it ends. The Completed handler sets
            // the base opacity to 0, so the overlay does not jump back to a visible value.
            var fadeAnim = new DoubleAnimation
            {
                From = 0.4,
                To = 0.0,
                Duration = TimeSpan.FromMilliseconds(200),
                FillBehavior = FillBehavior.Stop
            };
            fadeAnim.Completed += (_, __) => { ScreenFlashOverlay.Opacity = 0.0; };
            ScreenFlashOverlay.BeginAnimation(UIElement.OpacityProperty, fadeAnim);
        }

        // 2. Top camera-lens pulse on the dark top bar panel
        if (CameraPulseOverlay != null)
        {
            // A repeated capture stops the pending fade-out timer and starts the pulse from the
            // current opacity, so the pulse stays lit without flicker.
            _cameraPulseTimer?.Stop();
            CameraPulseOverlay.Visibility = Visibility.Visible;

            var pulseAnim = new DoubleAnimation
            {
                From = CameraPulseOverlay.Opacity,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(150)
            };
            CameraPulseOverlay.BeginAnimation(UIElement.OpacityProperty, pulseAnim);

            _cameraPulseTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1400)
            };
            _cameraPulseTimer.Tick += CameraPulseTimer_Tick;
            _cameraPulseTimer.Start();
        }

        // 3. Update Status Message text and schedule a 2.8s revert timer
        if (StatusMessage != null)
        {
            // A repeated capture restarts the 2.8 second countdown, so the text reverts 2.8
            // seconds after the latest capture.
            _statusRevertTimer?.Stop();
            StatusMessage.Text = $"Captured {width} x {height} px to clipboard";
            _statusRevertTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2.8)
            };
            _statusRevertTimer.Tick += StatusRevertTimer_Tick;
            _statusRevertTimer.Start();
        }
    }

    /// <summary>
    /// Used as a one-shot timer. After fading to 0 the overlay is collapsed so it takes no part in
    /// layout or hit testing.
    /// </summary>
    private void CameraPulseTimer_Tick(object sender, EventArgs e)
    {
        _cameraPulseTimer.Stop();
        var fadeOut = new DoubleAnimation
        {
            From = 1.0,
            To = 0.0,
            Duration = TimeSpan.FromMilliseconds(250)
        };
        fadeOut.Completed += (_, __) =>
        {
            CameraPulseOverlay.Visibility = Visibility.Collapsed;
        };
        CameraPulseOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOut);
    }

    private void StatusRevertTimer_Tick(object sender, EventArgs e)
    {
        _statusRevertTimer.Stop();
        // Puts back the default status text after the capture message.
        StatusMessage.Text = "Screenshot";
    }

    /// <summary>
    /// The handlers for mode, colour and density each apply the theme, save, and regenerate the
    /// current form, because generated controls take values from the theme context when they are
    /// built.
    /// </summary>
    private void ThemeSwitcher_ThemeModeSelected(AppThemeMode mode)
    {
        _themeMode = mode;
        ApplyThemeResources();
        SaveSessionAndProfileState();
        RebuildCurrentForm();
    }

    private void ThemeSwitcher_SeedColorSelected(string color)
    {
        _themeColor = color;
        ApplyThemeResources();
        SaveSessionAndProfileState();
        RebuildCurrentForm();
    }

    private void ThemeSwitcher_DensitySelected(bool isCompact)
    {
        _isCompact = isCompact;
        ApplyThemeResources();
        SaveSessionAndProfileState();
        RebuildCurrentForm();
    }

    /// <summary>
    /// Scale needs no form rebuild. Replacing the layout transform is enough.
    /// </summary>
    private void ThemeSwitcher_ScaleSelected(double scale)
    {
        ApplyScaleValue(scale);
        SaveSessionAndProfileState();
    }

    /// <summary>
    /// Matches by profile name, case-insensitively, against the current _profile when searching the
    /// reloaded configuration.
    /// </summary>
    private bool IsCurrentProfile(ConnectionProfile p)
    {
        return string.Equals(p.ProfileName, _profile.ProfileName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reference comparison, used to leave this window out when counting other sessions.
    /// </summary>
    private bool IsDifferentWindow(DynamicFormWindow w)
    {
        return w != this;
    }
}
