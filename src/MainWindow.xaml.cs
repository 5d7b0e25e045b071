using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Noris.WS.ServiceGate;
using Noris.Clients.ServiceGate;
using WindowStartupLocation = System.Windows.WindowStartupLocation;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using Galdemex.Windows.DynamicUI;

namespace Galdemex.Windows;

/// <summary>
/// The main Login page of the Galdemex client.
/// </summary>
public partial class MainWindow : Window, IThemeContext
{
   // ── Cancellation Management ────────────────────────────────────────────
   private CancellationTokenSource? _dbCts;
   private CancellationTokenSource? _loginCts;
   private bool _isPasswordCleared = false;
   private string? _decryptedTempPassword;

   // ── State Persistence Flags ──────────────────────────────────────
   private bool _isInitialized = false;
   private bool _hasManuallyResized = false;

   // ── Keyboard Wedge Scanner ─────────────────────────────────────────────
   // Captures keystrokes from attached scanner hardware and routes the
   // assembled barcode text through HandleScanResult.
   private KeyboardWedgeScanner? _wedgeScanner;

   /// <summary>
   /// Gets the active backdrop accent brush for the login screen.
   /// </summary>
   public Color SeedColor => ThemeManager.CurrentSeedColor;

   /// <summary>
   /// Gets the active backdrop hex color string for the login screen.
   /// </summary>
   public string SeedHex => ThemeManager.CurrentSeedHex;

   /// <summary>
   /// Gets whether the active theme is Dark Mode for the login screen.
   /// </summary>
   public bool IsDark => ThemeManager.IsDark;

   /// <summary>
   /// Gets whether the interface is in Compact Mode for the login screen.
   /// </summary>
   public bool IsCompact => ThemeManager.IsCompactMode;

   /// <summary>
   /// Finds a brush in the window resources first, falling back to the global application resources.
   /// </summary>
   public Brush? FindThemeBrush(string resourceKey)
   {
      if (this.Resources.Contains(resourceKey))
      {
         return this.Resources[resourceKey] as Brush;
      }
      return Application.Current?.Resources[resourceKey] as Brush;
   }

   /// <summary>
   /// Gets the active custom UI scale multiplier (e.g. 1.0 = Standard, 1.1, 1.15, 1.2).
   /// </summary>
   public double UiScale => ScaleManager.CurrentScale;

   /// <summary>
   /// Fires when the interface scale zoom has changed.
   /// </summary>
   public event Action<double>? ScaleChanged
   {
      add => ScaleManager.ScaleChanged += value;
      remove => ScaleManager.ScaleChanged -= value;
   }

   /// <summary>
   /// Enlarge interface width and heights by one step.
   /// </summary>
   public void ZoomIn() => ScaleManager.ZoomIn();

   /// <summary>
   /// Shrink interface widths and heights by one step.
   /// </summary>
   public void ZoomOut() => ScaleManager.ZoomOut();

   /// <summary>
   /// Reset interface scaling back to standard ratio.
   /// </summary>
   public void ResetZoom() => ScaleManager.ResetZoom();

   // ── Internal Configuration State ───────────────────────────────────────
   private AppConfig _config = new();

   public MainWindow()
   {
      InitializeComponent();
      LoadWindowPosition();

      // Attach events to persist state and position on close/location update
      this.Loaded += MainWindow_Loaded;
      this.Closing += MainWindow_Closing;
      this.Closed += MainWindow_Closed;
      this.LocationChanged += MainWindow_LocationChanged;
   }

   /// <summary>
   /// Dynamically apply theme backdrops and setup responsive scaling on window initialization.
   /// </summary>
   private void MainWindow_Loaded(object sender, RoutedEventArgs e)
   {
      // 1. Register the window with ThemeManager for automatic theme refresh
      ThemeManager.RegisterWindow(this);

      // 2. Register layout elements with ScaleManager for responsive scaling
      ScaleManager.RegisterScalableContent(RootGrid, this, enableAnimation: true);
      ScaleManager.RegisterScalableContent(FormStackPanel, this, enableAnimation: true);

      // 3. Set dynamic version label
      var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      VersionLabel.Text = version != null
         ? $"v{version.Major}.{version.Minor}.{version.Build}"
         : "Premium Windows Workstation Gateway";

      // 3.5 Initial diagnostic readout
      DiagnosticsLabel.Text = $"[Diagnostics: Canvas {Math.Round(ActualWidth)}x{Math.Round(ActualHeight)}]";

      // 4. Attach elegant focus/select-all on login text fields
      AttachElegantFocus(TxtUsername);
      AttachElegantFocus(TxtPassword);
      AttachElegantFocus(TxtShownPassword);
      AttachComboBoxImmediateHighlight(CmbProfiles);
      AttachComboBoxImmediateHighlight(CmbDatabase);
      AttachComboBoxImmediateHighlight(CmbLanguage);

      // 6. Attach arrow key navigation shortcuts to matching fields
      BtnManageConnections.PreviewKeyDown += BtnManageConnections_PreviewKeyDown;
      BtnLogin.PreviewKeyDown += BtnLogin_PreviewKeyDown;

      // 7. Load connection profiles and highlight the last-used one
      SelectAndFocusDefaultProfile();

      // 8. Attach the keyboard-wedge scanner and forward the captured barcode to HandleScanResult.
      if (_config.Scanner?.EnableKeyboardWedge ?? true)
      {
         _wedgeScanner = new KeyboardWedgeScanner();
         _wedgeScanner.Attach(this);
         _wedgeScanner.ScanReceived += OnWedgeScanReceived;
      }

      // Initialization guard so resize events during startup don't persist
      _isInitialized = true;

      FocusCurrentStepDeferred();
   }

   /// <summary>
   /// Handle window resize events dynamically, updating diagnostics, and persisting state.
   /// </summary>
   private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
   {
      if (DiagnosticsLabel != null)
      {
         DiagnosticsLabel.Text = $"[Diagnostics: Canvas {Math.Round(ActualWidth)}x{Math.Round(ActualHeight)}]";
      }

      // Mark as manually resized if user actively changes size dimensions while non-maximized
      if (_isInitialized && WindowState == WindowState.Normal)
      {
         // Only size changes in the normal state count. Maximize and minimize do not mark the
         // geometry as user-chosen.
         _hasManuallyResized = true;
      }
   }

   /// <summary>
   /// Track window relocation on explicit location updates as well.
   /// </summary>
   private void MainWindow_LocationChanged(object? sender, EventArgs e)
   {
      if (_isInitialized && WindowState == WindowState.Normal)
      {
         _hasManuallyResized = true;
      }
   }

   /// <summary>
   /// Persist window bounds on window close.
   /// </summary>
   private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
   {
      // The position is saved before the confirmation. It is therefore written even when the user
      // cancels the exit.
      SaveWindowPosition();

      // Check for active sessions — open DynamicFormWindows would all be killed by closing.
      var sessions = Application.Current?.Windows.OfType<DynamicFormWindow>().ToList();
      if (sessions != null && sessions.Count > 0)
      {
         if (!MessageDialogWindow.Confirm(
             this,
             "Confirm Exit",
             $"There are {sessions.Count} active session(s) open.\n\nClosing will log off all sessions and exit the application. Do you want to continue?",
             "Exit",
             "Cancel"))
         {
             e.Cancel = true;
             return;
         }

         // User confirmed — force-close all session windows and shut down
         foreach (var session in sessions)
         {
             try { session.ForceLogOff(); } catch { }
         }
         // Shutdown is called explicitly because closing the login window alone may not end the
         // application while other windows remain open.
         Application.Current?.Shutdown();
      }
   }

   /// <summary>
   /// Restores and activates the login window from the system tray.
   /// </summary>
   public void RestoreAndActivate()
   {
      this.WindowState = WindowState.Normal;
      this.Activate();

      UpdateActiveSessionsCount();

      // Reload the profiles and re-highlight the last used connection profile
      SelectAndFocusDefaultProfile();

      FocusCurrentStepDeferred();
   }

   /// <summary>
   /// Updates the display showing number of active sessions.
   /// </summary>
   public void UpdateActiveSessionsCount()
   {
      if (ActiveSessionsCountText == null) return;

      // Every open DynamicFormWindow counts as one session.
      var sessionCount = Application.Current?.Windows.OfType<DynamicFormWindow>().Count() ?? 0;
      if (sessionCount > 0)
      {
         ActiveSessionsCountText.Text = $"◇ Sessions Active: {sessionCount}";
         ActiveSessionsCountText.Visibility = Visibility.Visible;
      }
      else
      {
         ActiveSessionsCountText.Text = string.Empty;
         ActiveSessionsCountText.Visibility = Visibility.Collapsed;
      }
   }

   /// <summary>
   /// Releases the keyboard-wedge scanner when the window is closed.
   /// </summary>
   private void MainWindow_Closed(object? sender, EventArgs e)
   {
      _wedgeScanner?.Dispose();
      _wedgeScanner = null;
   }

   /// <summary>
   /// Resets the window to its default compact size, centers it and persists the reset state.
   /// </summary>
   private void BtnResetWindow_Click(object sender, RoutedEventArgs e)
   {
      // _isInitialized is cleared so that the size and location events raised by the reset do not
      // set _hasManuallyResized again before the reset state is saved.
      _isInitialized = false;
      _hasManuallyResized = false;

      WindowState = WindowState.Normal;
      
      // Default compact resolution = 480x720
      Width = 480;
      Height = 720;
      
      // Center on the display monitor bounds
      Left = (SystemParameters.WorkArea.Width - 480) / 2 + SystemParameters.WorkArea.Left;
      Top = (SystemParameters.WorkArea.Height - 720) / 2 + SystemParameters.WorkArea.Top;

      SaveWindowPosition(isReset: true);
      _isInitialized = true;
   }

   /// <summary>
   /// Load window state configs to size and display coordinates dynamically.
   /// </summary>
   private void LoadWindowPosition()
   {
      try
      {
         var config = ConfigManager.Load();
         if (config.LoginWindowState == "Maximized")
         {
            // A maximized start counts as a manual layout, so closing later saves real bounds
            // instead of falling back to the "Reset" defaults.
            _hasManuallyResized = true;

            // If a customized geometry was saved alongside the maximized state, apply those custom dimensions
            // as the "restored" bounds.
            if (config.LoginWindowLeft.HasValue &&
                config.LoginWindowTop.HasValue &&
                config.LoginWindowWidth.HasValue &&
                config.LoginWindowHeight.HasValue)
            {
               var l = config.LoginWindowLeft.Value;
               var t = config.LoginWindowTop.Value;
               var w = config.LoginWindowWidth.Value;
               var h = config.LoginWindowHeight.Value;

               if (IsValidWindowRect(l, t, w, h))
               {
                  WindowStartupLocation = WindowStartupLocation.Manual;
                  Left = l;
                  Top = t;
                  Width = w;
                  Height = h;
               }
            }
            // The restored bounds are applied before maximizing so that they become the window's
            // RestoreBounds.
            WindowState = WindowState.Maximized;
            return;
         }
         else if (config.LoginWindowState == "Normal")
         {
            if (config.LoginWindowLeft.HasValue && config.LoginWindowTop.HasValue &&
                config.LoginWindowWidth.HasValue && config.LoginWindowHeight.HasValue)
            {
               var l = config.LoginWindowLeft.Value;
               var t = config.LoginWindowTop.Value;
               var w = config.LoginWindowWidth.Value;
               var h = config.LoginWindowHeight.Value;

               if (IsValidWindowRect(l, t, w, h))
               {
                  _hasManuallyResized = true;
                  WindowStartupLocation = WindowStartupLocation.Manual;
                  Left = l;
                  Top = t;
                  Width = w;
                  Height = h;
                  WindowState = WindowState.Normal;
                  return;
               }
            }
         }
      }
      catch (Exception ex)
      {
         AppLogger.Warn($"Could not load window state: {ex.Message}");
      }

      // Fallback default compact properties & OS center alignment
      _hasManuallyResized = false;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      Width = 480;
      Height = 720;
      WindowState = WindowState.Normal;
   }

   /// <summary>
   /// Validates if window bounds are visible across a connected monitor.
   /// </summary>
   private static bool IsValidWindowRect(double left, double top, double width, double height)
   {
      // Check against Virtual Screen bounds (covers multi-monitor configurations)
      double vsLeft = SystemParameters.VirtualScreenLeft;
      double vsTop = SystemParameters.VirtualScreenTop;
      double vsWidth = SystemParameters.VirtualScreenWidth;
      double vsHeight = SystemParameters.VirtualScreenHeight;

      // Verify Top visible (at least 40px of header bar header can be clicked/grabbed)
      if (top < vsTop || top > (vsTop + vsHeight - 40)) return false;
      
      // Verify Left visible (at least 100px of window left boundary is on screen)
      if (left + width < vsLeft + 100 || left > (vsLeft + vsWidth - 100)) return false;

      return true;
   }

   /// <summary>
   /// Save window bounds and state to app.config dynamically.
   /// </summary>
   private void SaveWindowPosition(bool? isReset = null)
   {
      // While minimized the window keeps the layout it saved before it was minimized.
      if (isReset != true && WindowState == WindowState.Minimized) return;
      try
      {
         var config = ConfigManager.Load();
         if (isReset == true)
         {
            config.LoginWindowState = "Reset";
            config.LoginWindowLeft = null;
            config.LoginWindowTop = null;
            config.LoginWindowWidth = 480;
            config.LoginWindowHeight = 720;
         }
         else if (WindowState == WindowState.Maximized)
         {
            config.LoginWindowState = "Maximized";
            // While maximized, RestoreBounds holds the normal-state geometry. That is what gets
            // saved, so un-maximizing after the next start returns to the user's last normal size.
            config.LoginWindowLeft = RestoreBounds.Left;
            config.LoginWindowTop = RestoreBounds.Top;
            config.LoginWindowWidth = RestoreBounds.Width;
            config.LoginWindowHeight = RestoreBounds.Height;
         }
         else if (_hasManuallyResized)
         {
            config.LoginWindowState = "Normal";
            config.LoginWindowLeft = Left;
            config.LoginWindowTop = Top;
            // ActualWidth and ActualHeight stay 0 until layout has run, so the requested Width and
            // Height are used as a fallback.
            config.LoginWindowWidth = ActualWidth > 0 ? ActualWidth : Width;
            config.LoginWindowHeight = ActualHeight > 0 ? ActualHeight : Height;
         }
         else
         {
            // Reset/Default compact settings
            config.LoginWindowState = "Reset";
            config.LoginWindowLeft = null;
            config.LoginWindowTop = null;
            config.LoginWindowWidth = 480;
            config.LoginWindowHeight = 720;
         }

         ConfigManager.Save(config);
      }
      catch (Exception ex)
      {
         AppLogger.Warn($"Could not save window state: {ex.Message}");
      }
   }

   // ── Focus Management Helpers ────────────────────────────────────────────

   /// <summary>
   /// Attaches focus-based select-all highlighting that fires on focus acquired by keyboard
   /// (Tab) or mouse.
   /// </summary>
   private static void AttachElegantFocus(TextBox textBox)
   {
      textBox.GotKeyboardFocus += (_, _) =>
      {
         textBox.SelectAll();
         // The second SelectAll runs after pending input, because a mouse click or caret placement
         // that follows focus would otherwise drop the selection made at once.
         textBox.Dispatcher.BeginInvoke(new Action(() =>
         {
            if (textBox.IsKeyboardFocused && !string.IsNullOrEmpty(textBox.Text))
            {
               textBox.SelectAll();
            }
         }), System.Windows.Threading.DispatcherPriority.Input);
      };

      textBox.PreviewMouseLeftButtonDown += (_, e) =>
      {
         if (!textBox.IsKeyboardFocusWithin)
         {
            // A click on an unfocused box is consumed so that it does not place the caret and undo
            // the select-all. A later click inside a focused box behaves as usual.
            e.Handled = true;
            textBox.Focus();
            textBox.SelectAll();
            textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
               if (textBox.IsKeyboardFocused && !string.IsNullOrEmpty(textBox.Text))
               {
                  textBox.SelectAll();
               }
            }), System.Windows.Threading.DispatcherPriority.Input);
         }
      };
   }

   /// <summary>
   /// Attaches focus-based select-all highlighting to a PasswordBox.
   /// </summary>
   private static void AttachElegantFocus(PasswordBox passwordBox)
   {
      passwordBox.GotKeyboardFocus += (_, _) =>
      {
         passwordBox.SelectAll();
         passwordBox.Dispatcher.BeginInvoke(new Action(() =>
         {
            if (passwordBox.IsKeyboardFocused && !string.IsNullOrEmpty(passwordBox.Password))
            {
               passwordBox.SelectAll();
            }
         }), System.Windows.Threading.DispatcherPriority.Input);
      };

      passwordBox.PreviewMouseLeftButtonDown += (_, e) =>
      {
         if (!passwordBox.IsKeyboardFocusWithin)
         {
            // This works the same as the TextBox version. The click is consumed so that the
            // select-all on first focus survives.
            e.Handled = true;
            passwordBox.Focus();
            passwordBox.SelectAll();
            passwordBox.Dispatcher.BeginInvoke(new Action(() =>
            {
               if (passwordBox.IsKeyboardFocused && !string.IsNullOrEmpty(passwordBox.Password))
               {
                  passwordBox.SelectAll();
               }
            }), System.Windows.Threading.DispatcherPriority.Input);
         }
      };
   }

   /// <summary>
   /// Moves focus to the next incomplete login step once pending input has been processed.
   /// </summary>
   private void FocusCurrentStepDeferred()
   {
      // Input priority lets pending keyboard and mouse input run first, so this focus change is
      // not overridden by them.
      Dispatcher.BeginInvoke(new Action(TransferFocusToCurrentStep), System.Windows.Threading.DispatcherPriority.Input);
   }

   /// <summary>
   /// Handles window-level shortcuts:
   /// - Ctrl+L opens the application log folder.
   /// - F2 opens the barcode scanner console.
   /// </summary>
   private void MainWindow_PreviewKeyDown(object? sender, KeyEventArgs e)
   {
      // Ctrl+L opens log folder
      if (e.Key == Key.L && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
      {
         e.Handled = true;
         AppLogger.OpenLogsFolder();
         return;
      }

      // F2 opens the barcode scanner console
      if (e.Key == Key.F2)
      {
         e.Handled = true;
         OpenAdminConsole();
      }
   }

   /// <summary>
   /// Opens the log folder.
   /// </summary>
   private void BtnOpenLogs_Click(object sender, RoutedEventArgs e)
   {
      AppLogger.OpenLogsFolder();
   }

   /// <summary>
   /// Opens the barcode scanner console (BarcodeScannerWindow).
   /// </summary>
   private void BtnAdminToolbox_Click(object sender, RoutedEventArgs e)
   {
      OpenAdminConsole();
   }

   /// <summary>
   /// Routes assembled keyboard-wedge barcodes through the same UI handling as typed console commands.
   /// </summary>
   private void OnWedgeScanReceived(KeyboardWedgeScanResult result)
   {
      // Scans are ignored while a fetch or login is running, or while any owned dialog is visible.
      // Otherwise a barcode could start a second login or fill fields behind a modal window.
      if (ConnectingPanel.Visibility == Visibility.Visible || OwnedWindows.OfType<Window>().Any(window => window.IsVisible))
      {
         return;
      }

      AppLogger.Info($"Scanner HID received barcode ({result.Symbology}, {result.Code?.Length ?? 0} characters)");
      HandleScanResult(result.Code);
   }

   /// <summary>
   /// Opens the barcode scanner console and processes the code it returns.
   /// </summary>
   private void OpenAdminConsole()
   {
      var console = new BarcodeScannerWindow(this, "Barcode Scanner (Keyboard Wedge)");
      if (console.ShowOwnerModal(this) == true && !string.IsNullOrWhiteSpace(console.ScannedCode))
      {
         HandleScanResult(console.ScannedCode);
      }
   }

   /// <summary>
   /// Handles a scanned barcode: a Username\tPassword pair, or a single value routed
   /// to the username or password field.
   /// </summary>
   public void HandleScanResult(string data)
   {
      if (string.IsNullOrWhiteSpace(data)) return;

      // Tabs and line breaks all act as separators, and empty or blank pieces are dropped. For
      // example "alice\t\r\nsecret\r\n" gives ["alice", "secret"]. Exactly two pieces are read as
      // username and password. Any other count falls through to single-value handling of the full
      // trimmed text.
      var parts = data.Split(new[] { '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                      .Select(p => p.Trim())
                      .Where(p => !string.IsNullOrEmpty(p))
                      .ToArray();

      // Case A: Username\tPassword scan
      if (parts.Length == 2)
      {
         TxtUsername.Text = parts[0];
         ProcessAutoLoginPasswordScan(parts[1]);
         TriggerLoginIfReady(true);
         return;
      }

      // With a single value, where it goes depends on which field has keyboard focus.
      var focusedElement = Keyboard.FocusedElement;

      // Case B: Username scan
      if (focusedElement == TxtUsername)
      {
         TxtUsername.Text = data.Trim();
         TxtPassword.Focus();
         TriggerLoginIfReady(false);
      }
      else if (focusedElement == TxtPassword || focusedElement == TxtShownPassword)
      {
         // Password scan: trigger login immediately
         ProcessAutoLoginPasswordScan(data.Trim());
         TriggerLoginIfReady(true);
      }
      else
      {
         // Fallback: Populate username if empty and focus password
         if (string.IsNullOrEmpty(TxtUsername.Text))
         {
            TxtUsername.Text = data.Trim();
            TxtPassword.Focus();
            TriggerLoginIfReady(false);
         }
         else
         {
            // Fallback 2: use the scan as the password
            ProcessAutoLoginPasswordScan(data.Trim());
            TriggerLoginIfReady(true);
         }
      }
   }

   /// <summary>
   /// Populates the password fields with a scanned password, replacing any saved password.
   /// </summary>
   private void ProcessAutoLoginPasswordScan(string password)
   {
      // Clear any saved decrypted passwords auto-filled during dropdown load
      _decryptedTempPassword = null;
      InfoSavedPasswordLabel.Visibility = Visibility.Collapsed;
      ChkShowPassword.IsEnabled = true;
      ChkShowPassword.ToolTip = "Show/Hide password";

      // The guard flag stops the two change handlers from echoing the value. The saved-password
      // state was already cleared above, so SyncPasswordLockState is not needed.
      _isPasswordCleared = true;
      TxtPassword.Password = password;
      TxtShownPassword.Text = password;
      _isPasswordCleared = false;
   }

   /// <summary>
   /// Triggers the login button if all connection parameters are filled out. Otherwise, focuses the next missing field.
   /// </summary>
   private void TriggerLoginIfReady(bool clickAutomatically)
   {
      // Without a selected profile nothing is filled and focus is not moved.
      if (CmbProfiles.SelectedItem is not ConnectionProfile)
      {
         return;
      }

      var (user, pass) = GetSubmittedCredentials();
      // The username is trimmed inside GetSubmittedCredentials, but the password is not. A
      // password made only of spaces counts as entered.
      if (string.IsNullOrWhiteSpace(user) || string.IsNullOrEmpty(pass))
      {
         if (string.IsNullOrWhiteSpace(user))
            TxtUsername.Focus();
         else
            TxtPassword.Focus();
         return;
      }

      var db = CmbDatabase.SelectedItem as string;
      var lang = CmbLanguage.SelectedItem as string;

      // Only when every field is set does a scan or Enter press the login button. With
      // clickAutomatically false, focus moves to the button and the user confirms.
      if (!string.IsNullOrWhiteSpace(db) && !string.IsNullOrWhiteSpace(lang))
      {
         if (clickAutomatically)
         {
            BtnLogin_Click(this, new RoutedEventArgs());
         }
         else
         {
            // Focus Login button
            BtnLogin.Focus();
         }
      }
      else
      {
         // Focus missing combo box
         if (string.IsNullOrWhiteSpace(db) && CmbDatabase.IsEnabled)
         {
            CmbDatabase.Focus();
         }
         else if (string.IsNullOrWhiteSpace(lang) && CmbLanguage.IsEnabled)
         {
            CmbLanguage.Focus();
         }
      }
   }

   /// <summary>
   /// Reloads the profiles and selects the current, the last active or the first available profile in the dropdown.
   /// </summary>
   private void SelectAndFocusDefaultProfile()
   {
      // The current selection is remembered before reloading, so a refresh keeps the same profile
      // when it still exists. The name is compared case-insensitively, and LastUsedProfile is used
      // only when nothing was selected.
      string? targetName = (CmbProfiles.SelectedItem as ConnectionProfile)?.ProfileName;
      _config = ConfigManager.Load();
      // Setting ItemsSource to null first forces the ComboBox to rebuild, even if Load returned
      // the same list instance.
      CmbProfiles.ItemsSource = null;
      CmbProfiles.ItemsSource = _config.Connections;
      if (_config.Connections.Count > 0)
      {
         var match = _config.Connections.FirstOrDefault(p => string.Equals(p.ProfileName, targetName ?? _config.LastUsedProfile, StringComparison.OrdinalIgnoreCase));
         // A name that no longer matches falls back to the first profile. An empty list leaves
         // nothing selected, and TransferFocusToCurrentStep then focuses Manage Connections.
         CmbProfiles.SelectedItem = match ?? _config.Connections[0];
      }
   }

   /// <summary>Handles profile selection changed; prefills username and password fields, and fetches gateway databases.</summary>
   private void CmbProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
   {
      if (CmbProfiles.SelectedItem is ConnectionProfile profile)
      {
         LblGatewayUrl.Text = profile.GatewayUrl;
         TxtUsername.Text = profile.LastUsername ?? string.Empty;

         if (profile.SavePassword && !string.IsNullOrEmpty(profile.SavedPassword))
         {
            // The saved password is decrypted into memory, and both boxes are cleared under the
            // guard flag. This keeps the secret out of the visible fields while
            // GetSubmittedCredentials can still submit it.
            _decryptedTempPassword = PasswordSecurity.Decrypt(profile.SavedPassword);
            _isPasswordCleared = true;
            TxtPassword.Password = string.Empty;
            TxtShownPassword.Text = string.Empty;
            _isPasswordCleared = false;

            InfoSavedPasswordLabel.Visibility = Visibility.Visible;
            ChkShowPassword.IsChecked = false;
            ChkShowPassword.IsEnabled = false;
            ChkShowPassword.ToolTip = "Cannot reveal, a password is already saved in settings";

            TxtPassword.Visibility = Visibility.Visible;
            TxtShownPassword.Visibility = Visibility.Collapsed;
         }
         else
         {
            _decryptedTempPassword = null;
            _isPasswordCleared = true;
            TxtPassword.Password = string.Empty;
            TxtShownPassword.Text = string.Empty;
            _isPasswordCleared = false;

            InfoSavedPasswordLabel.Visibility = Visibility.Collapsed;
            ChkShowPassword.IsChecked = false;
            ChkShowPassword.IsEnabled = true;
            ChkShowPassword.ToolTip = "Show/Hide password";

            TxtPassword.Visibility = Visibility.Visible;
            TxtShownPassword.Visibility = Visibility.Collapsed;
         }

         // The fetch is started without awaiting. Its errors are handled inside
         // LoadDatabasesAndLanguages itself.
         _ = LoadDatabasesAndLanguages(profile);
      }
   }

   /// <summary>Clicking the gateway address re-fetches databases and languages for the selected profile.</summary>
   private void LblGatewayUrl_MouseDown(object sender, MouseButtonEventArgs e)
   {
      if (CmbProfiles.SelectedItem is ConnectionProfile profile)
      {
         _ = LoadDatabasesAndLanguages(profile);
      }
   }

   /// <summary>Cancels the in-flight operation when the "Connecting…" panel is clicked.</summary>
   private void ConnectingPanel_MouseDown(object sender, MouseButtonEventArgs e)
   {
      _loginCts?.Cancel();
   }

   /// <summary>Tests gateway connection in the background and loads databases/languages.</summary>
   private async Task LoadDatabasesAndLanguages(ConnectionProfile profile)
   {
      // Any earlier fetch or login still running is cancelled first, so a slow reply from a
      // profile that was selected before cannot fill the combo boxes after a newer selection.
      _dbCts?.Cancel();
      _loginCts?.Cancel();

      _dbCts = new CancellationTokenSource();
      // The login token is linked to the database-load token, so cancelling either one stops this
      // fetch. Clicking the "Connecting…" panel cancels _loginCts, which is the token this load
      // awaits.
      _loginCts = CancellationTokenSource.CreateLinkedTokenSource(_dbCts.Token);
      // The 15 seconds here must match the text in the OperationCanceledException handler below.
      _loginCts.CancelAfter(TimeSpan.FromSeconds(15));
      var ct = _loginCts.Token;

      ConnectingTextLabel.Text = "Connecting to database...";
      ConnectingPanel.Visibility = Visibility.Visible;
      ErrorPanel.Visibility = Visibility.Collapsed;

      CmbDatabase.ItemsSource = null;
      CmbDatabase.IsEnabled = false;
      CmbLanguage.ItemsSource = null;
      CmbLanguage.IsEnabled = false;

      string gatewayUrl = profile.GatewayUrl;
      try
      {
         var result = await Task.Run(() =>
         {
            var connector = ServiceGateConnector.Create(new Uri(gatewayUrl));
            var databases = connector.DbProfiles.Select(d => d.ProfileName).ToList();
            var languages = connector.Languages.Select(l => l.Code).ToList();
            return (databases, languages, gatewayUrl);
         }, ct);

         // A newer selection, a panel click or the timeout may fire after the background work has
         // finished. Its results are dropped then, so only the latest request fills the database
         // and language lists; a timeout or a click still ends in the error below.
         ct.ThrowIfCancellationRequested();

         CmbDatabase.ItemsSource = result.databases;
         CmbDatabase.IsEnabled = true;
         CmbLanguage.ItemsSource = result.languages;
         CmbLanguage.IsEnabled = true;
         // Item3 is the gatewayUrl captured before the fetch, so the label shows the address these
         // results came from.
         LblGatewayUrl.Text = result.Item3;

         if (!string.IsNullOrEmpty(profile.LastDatabase) && result.databases.Contains(profile.LastDatabase))
            CmbDatabase.SelectedItem = profile.LastDatabase;
         else if (result.databases.Count > 0)
            CmbDatabase.SelectedIndex = 0;

         // The language order is: the profile's last language if the gateway still offers it, then
         // "en-US", then the first entry.
         if (!string.IsNullOrEmpty(profile.LastLanguage) && result.languages.Contains(profile.LastLanguage))
            CmbLanguage.SelectedItem = profile.LastLanguage;
         else if (result.languages.Contains("en-US"))
            CmbLanguage.SelectedItem = "en-US";
         else if (result.languages.Count > 0)
            CmbLanguage.SelectedIndex = 0;

         // Focus is moved only when the user is not already typing credentials, so a slow reply
         // cannot pull the caret out of a field.
         if (Keyboard.FocusedElement != TxtUsername && Keyboard.FocusedElement != TxtPassword && Keyboard.FocusedElement != TxtShownPassword)
         {
             FocusCurrentStepDeferred();
         }
      }
      catch (OperationCanceledException)
      {
         // A newer fetch or login owns the panel and the messages then.
         if (_loginCts?.Token != ct) return;
         LblGatewayUrl.Text = gatewayUrl;
         ShowError("Connection timed out after 15 seconds.");
      }
      catch (Exception ex)
      {
         // Errors raised after a cancellation are dropped quietly, because a newer request owns
         // the panel and the messages.
         if (ct.IsCancellationRequested) return;
         AppLogger.Error($"Profile connection error ({gatewayUrl}): {ex.Message}", ex);
         LblGatewayUrl.Text = gatewayUrl;
         ShowError($"Connection error: {ex.Message}");
      }
      finally
      {
         if (_loginCts?.Token == ct) ConnectingPanel.Visibility = Visibility.Collapsed;
      }
   }

   /// <summary>Opens the administrative Connection Manager window.</summary>
   private void BtnManageConnections_Click(object sender, RoutedEventArgs e)
   {
      var mgr = new ConnectionManagerWindow(this);
      mgr.ShowOwnerModal(this);

      // Refresh profiles dropdown after changing connections
      SelectAndFocusDefaultProfile();
      FocusCurrentStepDeferred();
   }

   /// <summary>Validates and logs into the ServiceGate, then opens the startup form.</summary>
   private async void BtnLogin_Click(object sender, RoutedEventArgs e)
   {
      var profile = CmbProfiles.SelectedItem as ConnectionProfile;
      var database = CmbDatabase.SelectedItem as string;
      var language = CmbLanguage.SelectedItem as string;

      if (profile == null)
      {
         ShowError("Please select a connection profile.");
         return;
      }
      if (string.IsNullOrWhiteSpace(database))
      {
         ShowError("Please select a gateway database.");
         return;
      }
      if (string.IsNullOrWhiteSpace(language))
      {
         ShowError("Please select a language.");
         return;
      }

      var (username, password) = GetSubmittedCredentials();
      if (string.IsNullOrWhiteSpace(username))
      {
         ShowError("Please enter your username.");
         return;
      }
      if (string.IsNullOrEmpty(password))
      {
         ShowError("Please enter your password.");
         return;
      }

      ErrorPanel.Visibility = Visibility.Collapsed;

      // A login replaces any running database load token and has its own 25-second limit. This
      // token is not linked to _dbCts.
      _loginCts?.Cancel();
      _loginCts = new CancellationTokenSource();
      _loginCts.CancelAfter(TimeSpan.FromSeconds(25));
      var ct = _loginCts.Token;

      ConnectingTextLabel.Text = "Logging in…";
      ConnectingPanel.Visibility = Visibility.Visible;

      string gatewayUrl = profile.GatewayUrl;
      string profileName = profile.ProfileName;
      ServiceGateConnector? connector = null;
      try
      {
         await Task.Run(() =>
         {
            connector = ServiceGateConnector.Create(new Uri(gatewayUrl));
            var li = new LogOnInfo(database, username, password)
            {
               Language = language
            };
            connector.LogOn(li);
         }, ct);

         // If a newer operation or the timeout cancels the token after LogOn has returned, this
         // attempt is abandoned here and its session is logged off.
         ct.ThrowIfCancellationRequested();

         ConnectingTextLabel.Text = "Running startup request handler…";
         profile.LastUsername = username;

         var initialRequest = DynamicFormWindow.CreateInitialRequest(profile.FunctionId, profile);
         RunFunctionResponse? response = null;
         Exception? requestError = null;

         // Errors from the startup request are captured inside the task rather than thrown, so
         // they can be reported apart from timeouts and connection failures.
         await Task.Run(() =>
         {
            try
            {
               response = initialRequest.Process(connector!);
            }
            catch (Exception ex)
            {
               requestError = ex;
            }
         }, ct);

         ct.ThrowIfCancellationRequested();

         if (requestError != null)
         {
            // LogOff runs in the background and every failure is swallowed, so closing a half-open
            // session never blocks the UI or hides the error shown next.
            Task.Run(() => { try { connector?.LogOff(); } catch { } });
            ConnectingPanel.Visibility = Visibility.Collapsed;
            string requestMessage = requestError.Message;
            AppLogger.Warn($"Startup request failed for user '{username}': {requestMessage}");
            ShowError($"Startup request failed: {requestMessage}", requestError.ToString());
            return;
         }

         string? parseError = null;
         // A reply counts as a failed login when it is missing, is in the Error state, or does not
         // parse as a form.
         if (response == null || response.State == ResponseState.Error || !DynamicFormWindow.IsValidFormResponse(response, out parseError))
         {
            Task.Run(() => { try { connector?.LogOff(); } catch { } });
            ConnectingPanel.Visibility = Visibility.Collapsed;

            string? logonParseError = response?.Error?.Message;
            string? logonErrorDetail = null;
            try
            {
               // Error is read through dynamic, and any failure in converting it is ignored. Extra
               // detail is kept only when its text differs from the message.
               dynamic? error = response?.Error;
               string? converted = error?.ToString();
               if (!string.IsNullOrEmpty(converted) && converted != logonParseError)
                  logonErrorDetail = converted;
            }
            catch { }

            // Without a server message, the parse error is shown, and after that a fixed text.
            if (string.IsNullOrEmpty(logonParseError))
               logonParseError = parseError ?? "Session gate handshake declined";

            AppLogger.Warn($"Auto-login failure for user '{username}': {logonParseError}");
            ShowError(logonParseError, logonErrorDetail);
            return;
         }

         // Reload config from disk so changes made in the settings panel are kept
         _config = ConfigManager.Load();

         var matchedProfile = _config.Connections.FirstOrDefault(p => string.Equals(p.ProfileName, profileName, StringComparison.OrdinalIgnoreCase)) ?? profile;
         profile = matchedProfile;

         _config.LastUsedProfile = profileName;
         profile.LastDatabase = database;
         profile.LastLanguage = language;
         profile.LastUsername = username;

         // The password is stored only in encrypted form, and only when the profile allows it.
         // Turning SavePassword off erases any stored value.
         if (profile.SavePassword)
         {
            profile.SavedPassword = PasswordSecurity.Encrypt(password);
         }
         else
         {
            profile.SavedPassword = null;
         }
         ConfigManager.Save(_config);

         AppLogger.Info($"User '{username}' logged in to database '{database}' via profile '{profileName}'.");

         // The geometry is saved before the window is minimized, so the stored state is the normal
         // or maximized layout and not the minimized one.
         SaveWindowPosition(null);

         var jumpForm = new DynamicFormWindow(
             connector: connector,
             profile: profile,
             database: database!,
             username: username,
             initialResponse: response
         );
         jumpForm.Show();
         // The login window is minimized, not closed. Closing it would end every session through
         // MainWindow_Closing.
         WindowState = WindowState.Minimized;
         UpdateActiveSessionsCount();
      }
      catch (OperationCanceledException)
      {
         Task.Run(() => { try { connector?.LogOff(); } catch { } });
         // A newer fetch or login owns the panel and the messages then.
         if (_loginCts?.Token != ct) return;
         ConnectingPanel.Visibility = Visibility.Collapsed;
         ShowError("Login timed out after 25 seconds. Please check network and gateway status.");
      }
      catch (Exception ex)
      {
         Task.Run(() => { try { connector?.LogOff(); } catch { } });
         if (_loginCts?.Token == ct) ConnectingPanel.Visibility = Visibility.Collapsed;
         // After a cancellation, only the connector is released and no error is shown.
         if (!ct.IsCancellationRequested)
         {
            AppLogger.Error($"Unexpected error during login for user '{username}' on gateway '{gatewayUrl}': {ex.Message}", ex);
            ShowError($"Login failed: {ex.Message}", ex.ToString());
         }
      }
      finally
      {
         if (_loginCts?.Token == ct) ConnectingPanel.Visibility = Visibility.Collapsed;
      }
   }

   // ── Keyboard Navigation & Validation ────────────────────────────────────

   private void TransferFocusToCurrentStep()
   {
      // The steps are checked in form order: profiles, username, password, database, language, and
      // finally the login button. A disabled combo box, one still loading, is skipped.
      if (_config == null || _config.Connections == null || _config.Connections.Count == 0)
      {
         BtnManageConnections.Focus();
         return;
      }

      if (string.IsNullOrWhiteSpace(TxtUsername.Text))
      {
         TxtUsername.Focus();
         TxtUsername.SelectAll();
         return;
      }

      var (_, pass) = GetSubmittedCredentials();
      if (string.IsNullOrEmpty(pass))
      {
         // Focus goes to whichever password box is visible, because the hidden one cannot take
         // focus.
         if (TxtShownPassword.Visibility == Visibility.Visible)
         {
            TxtShownPassword.Focus();
            TxtShownPassword.SelectAll();
         }
         else
         {
            TxtPassword.Focus();
            TxtPassword.SelectAll();
         }
         return;
      }

      if (CmbDatabase.IsEnabled && (CmbDatabase.SelectedItem == null || string.IsNullOrWhiteSpace(CmbDatabase.SelectedItem as string)))
      {
         CmbDatabase.Focus();
         return;
      }

      if (CmbLanguage.IsEnabled && (CmbLanguage.SelectedItem == null || string.IsNullOrWhiteSpace(CmbLanguage.SelectedItem as string)))
      {
         CmbLanguage.Focus();
         return;
      }

      BtnLogin.Focus();
   }

   private void AttachComboBoxImmediateHighlight(ComboBox cmb)
   {
      // These locals are captured by the closures below, so every combo box keeps its own dropdown
      // state. previousSelectedIndex is the selection to restore when the dropdown closes without
      // a commit.
      int previousSelectedIndex = -1;
      bool isSelectionCommitted = false;
      bool isSelectionCancelled = false;

      cmb.PreviewMouseWheel += (s, e) =>
      {
         // While closed, the mouse wheel is swallowed so that scrolling over the form cannot
         // silently change the profile, database or language.
         if (!cmb.IsDropDownOpen)
         {
            e.Handled = true;
         }
      };

      cmb.DropDownOpened += (s, e) =>
      {
         previousSelectedIndex = cmb.SelectedIndex;
         isSelectionCommitted = false;
         isSelectionCancelled = false;
      };

      cmb.SelectionChanged += (s, e) =>
      {
         // A selection change counts as committed only while the dropdown is open and not
         // cancelled. Changes made by code while it is closed, or the restore done on Escape,
         // leave the flag alone.
         if (cmb.IsDropDownOpen && !isSelectionCancelled)
         {
            isSelectionCommitted = true;
         }
      };

      cmb.PreviewKeyDown += (s, e) =>
      {
         if (!cmb.IsDropDownOpen)
         {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
               e.Handled = true;
               var direction = e.Key == Key.Up ? FocusNavigationDirection.Up :
                               e.Key == Key.Down ? FocusNavigationDirection.Down :
                               e.Key == Key.Left ? FocusNavigationDirection.Left :
                               FocusNavigationDirection.Right;

               // If no element lies in the spatial direction, focus falls back to tab order: Up
               // and Left go to Previous, Down and Right go to Next.
               var fallback = e.Key == Key.Up || e.Key == Key.Left ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;

               // Right on the profile box jumps straight to the Manage Connections button, which
               // sits beside it.
               if (cmb == CmbProfiles && e.Key == Key.Right)
               {
                  BtnManageConnections.Focus();
               }
               else
               {
                  if (!cmb.MoveFocus(new TraversalRequest(direction)))
                  {
                     cmb.MoveFocus(new TraversalRequest(fallback));
                  }
               }
            }
            else if (e.Key == Key.Space || e.Key == Key.F4 || (e.Key == Key.Down && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt))
            {
               e.Handled = true;
               previousSelectedIndex = cmb.SelectedIndex;
               isSelectionCommitted = false;
               isSelectionCancelled = false;
               cmb.IsDropDownOpen = true;
            }
            else if (e.Key == Key.Enter)
            {
               e.Handled = true;
               TriggerLoginIfReady(true);
            }
         }
         else
         {
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
               e.Handled = true;
               isSelectionCommitted = true;
               isSelectionCancelled = false;

               // The item under keyboard highlight is not selected yet while the dropdown is open.
               // The loop finds the highlighted container and selects it explicitly before
               // closing.
               for (int i = 0; i < cmb.Items.Count; i++)
               {
                  if (cmb.ItemContainerGenerator.ContainerFromIndex(i) is ComboBoxItem item && item.IsHighlighted)
                  {
                     cmb.SelectedIndex = i;
                     break;
                  }
               }
               cmb.IsDropDownOpen = false;

               if (e.Key == Key.Enter)
               {
                  TriggerLoginIfReady(true);
               }
            }
            else if (e.Key == Key.Escape || e.Key == Key.Tab)
            {
               e.Handled = true;
               isSelectionCancelled = true;
               isSelectionCommitted = false;

               // The bounds check guards against a list that was replaced or shortened while the
               // dropdown was open, for example by a database reload.
               if (previousSelectedIndex >= 0 && previousSelectedIndex < cmb.Items.Count)
               {
                  cmb.SelectedIndex = previousSelectedIndex;
               }
               cmb.IsDropDownOpen = false;
            }
         }
      };

      cmb.DropDownClosed += (s, e) =>
      {
         if (isSelectionCancelled)
         {
            if (previousSelectedIndex >= 0 && previousSelectedIndex < cmb.Items.Count)
            {
               cmb.SelectedIndex = previousSelectedIndex;
            }
         }
         else if (!isSelectionCommitted)
         {
            if (previousSelectedIndex >= 0 && previousSelectedIndex < cmb.Items.Count)
            {
               cmb.SelectedIndex = previousSelectedIndex;
            }
         }

         isSelectionCommitted = false;
         isSelectionCancelled = false;
      };
   }

   /// <summary>Handles keyboard shortcuts and sequential navigation for the username input field (Arrow keys & Enter).</summary>
   private void TxtUsername_PreviewKeyDown(object sender, KeyEventArgs e)
   {
      if (e.Key == Key.Enter)
      {
         e.Handled = true;
         TriggerLoginIfReady(true);
      }
      else
      {
         HandleCommonTextBoxKeys(TxtUsername, e);
      }
   }

   /// <summary>Handles scanner barcode fast-input payloads containing line breaks or tabs.</summary>
   private void TxtUsername_TextChanged(object sender, TextChangedEventArgs e)
   {
      // A keyboard-wedge scanner typing into the username box can insert tab or line-break
      // characters. Their presence marks the text as a scan payload rather than typing, and it is
      // re-parsed as a whole.
      if (TxtUsername.Text.Contains('\r') || TxtUsername.Text.Contains('\n') || TxtUsername.Text.Contains('\t'))
      {
         HandleScanResult(TxtUsername.Text);
      }
   }

   /// <summary>Handles keyboard navigation for the secret password field (PasswordBox).</summary>
   private void TxtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
   {
      if (e.Key == Key.Enter)
      {
         e.Handled = true;
         TriggerLoginIfReady(true);
      }
      else
      {
         HandleCommonTextBoxKeys(TxtPassword, e);
      }
   }

   /// <summary>Handles keyboard navigation for the revealed password text field.</summary>
   private void TxtShownPassword_PreviewKeyDown(object sender, KeyEventArgs e)
   {
      if (e.Key == Key.Enter)
      {
         e.Handled = true;
         TriggerLoginIfReady(true);
      }
      else
      {
         HandleCommonTextBoxKeys(TxtShownPassword, e);
      }
   }

   /// <summary>Syncs PasswordBox and shown TextBox on toggle check.</summary>
   private void ChkShowPassword_Click(object sender, RoutedEventArgs e)
   {
      // Revealing is refused while a saved password is in use, because the clear text would have
      // to be copied into TxtShownPassword to be shown.
      if (!string.IsNullOrEmpty(_decryptedTempPassword))
      {
         ChkShowPassword.IsChecked = false;
         return;
      }

      if (ChkShowPassword.IsChecked == true)
      {
         TxtPassword.Visibility = Visibility.Collapsed;
         TxtShownPassword.Visibility = Visibility.Visible;
         TxtShownPassword.Focus();
         TxtShownPassword.CaretIndex = TxtShownPassword.Text.Length;
      }
      else
      {
         TxtPassword.Visibility = Visibility.Visible;
         TxtShownPassword.Visibility = Visibility.Collapsed;
         TxtPassword.Focus();
      }
   }

   private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
   {
      // _isPasswordCleared works as a re-entrancy guard. Writing the other box raises that box's
      // change event, and without the guard the two handlers would keep calling each other. Code
      // that sets both boxes at once sets the flag, so the lock-state logic is skipped for that
      // write.
      if (!_isPasswordCleared)
      {
         _isPasswordCleared = true;
         TxtShownPassword.Text = TxtPassword.Password;
         _isPasswordCleared = false;
         SyncPasswordLockState(TxtPassword.Password);
      }
   }

   private void TxtShownPassword_TextChanged(object sender, TextChangedEventArgs e)
   {
      if (!_isPasswordCleared)
      {
         _isPasswordCleared = true;
         TxtPassword.Password = TxtShownPassword.Text;
         _isPasswordCleared = false;
         SyncPasswordLockState(TxtShownPassword.Text);
      }
   }

   /// <summary>Locks 'Show Password' and displays the 'saved' prompt text if the password box is blank.</summary>
   private void SyncPasswordLockState(string text)
   {
      if (!string.IsNullOrEmpty(text))
      {
         // A non-empty field means the user typed or scanned a new password, so the saved one is
         // dropped for this attempt.
         _decryptedTempPassword = null;
         InfoSavedPasswordLabel.Visibility = Visibility.Collapsed;
         ChkShowPassword.IsEnabled = true;
         ChkShowPassword.ToolTip = "Show/Hide password";
      }
      else
      {
         if (!string.IsNullOrEmpty(_decryptedTempPassword))
         {
            InfoSavedPasswordLabel.Visibility = Visibility.Visible;
            ChkShowPassword.IsChecked = false;
            ChkShowPassword.IsEnabled = false;
            ChkShowPassword.ToolTip = "Cannot reveal, a password is already saved in settings";

            TxtPassword.Visibility = Visibility.Visible;
            TxtShownPassword.Visibility = Visibility.Collapsed;
         }
         else
         {
            InfoSavedPasswordLabel.Visibility = Visibility.Collapsed;
            ChkShowPassword.IsEnabled = true;
            ChkShowPassword.ToolTip = "Show/Hide password";
         }
      }
   }

   /// <summary>
   /// Returns the credentials submitted in the active password field.
   /// Uses `_decryptedTempPassword` if the field is cleared and a password is saved in settings.
   /// </summary>
   private (string username, string password) GetSubmittedCredentials()
   {
      string username = TxtUsername.Text.Trim();
      string password;
      // An empty PasswordBox stands for "use the saved password". The decrypted value stays only
      // in _decryptedTempPassword and is never put into either box. So it cannot be revealed, and
      // typing any character discards it, as done in SyncPasswordLockState.
      if (string.IsNullOrEmpty(TxtPassword.Password))
      {
         password = _decryptedTempPassword ?? string.Empty;
      }
      else
      {
         password = TxtPassword.Password;
      }
      return (username, password);
   }

   /// <summary>Reusable keyboard routing for username and password input boxes.</summary>
   private void HandleCommonTextBoxKeys(FrameworkElement current, KeyEventArgs e)
   {
      if (e.Key == Key.Up)
      {
         e.Handled = true;
         if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
         {
            current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
         }
      }
      else if (e.Key == Key.Down)
      {
         e.Handled = true;
         if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
         {
            current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
         }
      }
      else if (e.Key == Key.Left)
      {
         TextBox? textBox = current as TextBox;
         if (textBox != null)
         {
            // Left leaves the box only at the start of the text, or when the whole text is
            // selected. Otherwise the caret moves within the text as usual.
            if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex == 0 || string.IsNullOrEmpty(textBox.Text))
            {
               e.Handled = true;
               if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
               {
                  current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
               }
            }
         }
         else if (current is PasswordBox)
         {
            // PasswordBox does not expose a caret position, so Left and Right always move focus
            // away from it.
            e.Handled = true;
            if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
            {
               current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
         }
      }
      else if (e.Key == Key.Right)
      {
         TextBox? textBox = current as TextBox;
         if (textBox != null)
         {
            // Right leaves the box only at the end of the text, or when the whole text is
            // selected.
            if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex >= textBox.Text.Length || string.IsNullOrEmpty(textBox.Text))
            {
               e.Handled = true;
               if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
               {
                  current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
               }
            }
         }
         else if (current is PasswordBox)
         {
            e.Handled = true;
            if (!current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
            {
               current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
         }
      }
   }

   /// <summary>Arrow Navigation for the Manage Connections button: Left to profiles, Down to username, Up to the admin tools.</summary>
   private void BtnManageConnections_PreviewKeyDown(object sender, KeyEventArgs e)
   {
      if (e.Key == Key.Left)
      {
         e.Handled = true;
         CmbProfiles.Focus();
      }
      else if (e.Key == Key.Down)
      {
         e.Handled = true;
         TxtUsername.Focus();
      }
      else if (e.Key == Key.Up)
      {
         e.Handled = true;
         BtnAdminTools.Focus();
      }
   }

   /// <summary>Arrow Navigation for the Login button: UpArrow traverses upward to the language step.</summary>
   private void BtnLogin_PreviewKeyDown(object sender, KeyEventArgs e)
   {
      // Only Up is intercepted. Other keys keep the button's default behavior.
      if (e.Key == Key.Up)
      {
         e.Handled = true;
         CmbLanguage.Focus();
      }
   }

   /// <summary>Displays an error message with optional technical details.</summary>
   private void ShowError(string message, string? technicalDetails = null)
   {
      MessageDialogWindow.Show(
          this,
          MessageType.Error,
          "Login Error",
          message,
          technicalDetails
      );
   }
}
