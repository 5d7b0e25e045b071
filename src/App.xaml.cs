/*
 * Handles application startup and shutdown. On start it registers a button style resource, writes
 * per-user registry values for DPI handling, initializes the theme and scale managers, attaches
 * three global exception handlers and starts pruning old logs in the background. Unhandled
 * UI-thread and domain exceptions go to one handler. That handler writes a crash report through
 * AppLogger, shows it in a dialog (falling back to a message box), then shuts down with exit code
 * 1. Unobserved task exceptions are only logged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System;
using Microsoft.Win32;

namespace Galdemex.Windows
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Set by the first call to HandleGlobalException and never cleared, so any exception
        /// raised later, even during the crash dialog or shutdown, returns at once instead of
        /// starting a second report.
        /// </summary>
        private static bool _isHandlingException;

        /// <summary>
        /// 앱 시작 시 초기화 (테마 등)
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Style of the browse filter's reset button, looked up by CreateBrowse under this key.
            var resetButtonStyle = new Style(typeof(System.Windows.Controls.Button));
            resetButtonStyle.Setters.Add(new Setter(System.Windows.Controls.ContentControl.ContentProperty, "✕"));
            resetButtonStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            resetButtonStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
            // Storing the style in application-level resources lets any window resolve it by this
            // key.
            Resources[a.dq.bnz()] = resetButtonStyle;

            // 1. 프로세스 DPI 호환성 설정 (레지스트리)
            ConfigureDpiCompatibility();

            ThemeManager.Initialize();
            ScaleManager.Initialize();

            // 전역 예외 핸들러 등록
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
            // Unobserved task faults are raised when the faulted task is finalized, so this event
            // can fire well after the failure itself.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // 시작 로그 및 오래된 로그 정리
            System.Threading.Tasks.Task.Run(() => AppLogger.CleanOldLogs(30));
            AppLogger.Info("Application started.");
        }

        /// <summary>
        /// 프로세스 DPI 호환성 설정: 레지스트리 이중 경로
        /// </summary>
        private static void ConfigureDpiCompatibility()
        {
            // All registry writes share one try block, so the first failing write skips the rest;
            // only a debug line is logged and startup continues.
            try
            {
                // Only the running executable's file name is used. A null ProcessPath or an empty
                // name falls back to the fixed default name.
                var exeName = System.IO.Path.GetFileName(Environment.ProcessPath ?? "Galdemex.Windows.exe");
                if (string.IsNullOrEmpty(exeName)) exeName = "Galdemex.Windows.exe";

                // Each root yields one layer key and one policy key, so the loop writes four
                // values in all.
                var roots = new[] { @"Software\", @"Software\WOW6432Node\" };
                foreach (var root in roots)
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(
                        root + @"Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\" + exeName))
                    {
                        key?.SetValue("HIDPI", 2, RegistryValueKind.DWord);
                    }

                    using (var policyKey = Registry.CurrentUser.CreateSubKey(
                        root + @"Policies\Microsoft\Windows\Control Panel\Desktop"))
                    {
                        policyKey?.SetValue("HIDPI", 2, RegistryValueKind.DWord);
                    }
                }

                // Unlike the loop, these two keys are written once under the native root only, and
                // the executable name is the value name rather than part of the key path.
                using (var userProfileKey = Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced\PerMonitorSettings"))
                {
                    userProfileKey?.SetValue(exeName, 11001, RegistryValueKind.DWord);
                }

                using (var shimKey = Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\AppModel\PackageList"))
                {
                    shimKey?.SetValue(exeName, 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug($"DPI 호환 설정 실패: {ex.Message}");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppLogger.Info($"Application exiting. Code: {e.ApplicationExitCode}");
            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking it handled keeps the dispatcher from ending the process, so
            // HandleGlobalException controls the shutdown.
            e.Handled = true; // 크래시 방지
            HandleGlobalException(e.Exception, "UI Thread");
        }

        private void OnDomainUnhandledException(object? sender, System.UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be any object, so a non-Exception value is wrapped in a new
            // Exception whose message includes its string form.
            var ex = e.ExceptionObject as Exception ?? new Exception($"Unknown Exception: {e.ExceptionObject}");
            HandleGlobalException(ex, "Background Thread");
        }

        private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // Once marked observed, the fault is not escalated by the runtime. This path logs
            // only; it shows no dialog and does not shut down.
            e.SetObserved();
            AppLogger.Error("UnobservedTaskException", e.Exception);
        }

        private void HandleGlobalException(Exception ex, string context)
        {
            if (_isHandlingException) return;
            _isHandlingException = true;

            string logPath = AppLogger.LogCrash(ex, context);

            string logFileName = !string.IsNullOrEmpty(logPath) ? System.IO.Path.GetFileName(logPath) : "Galdemex_Crash_Log.txt";
            string userHintMessage = $"바탕화면에 아래 파일이 저장되었습니다:\n{logFileName}\n\n고객센터로 전달해 주시면 빠른 조치가 가능합니다.";

            string dialogMessage =
                $"Context  : {context}\n"
                + $"저장 파일: {logPath}\n\n"
                + $"Type     : {ex.GetType().FullName}\n"
                + $"Message  : {ex.Message}\n\n"
                + $"StackTrace:\n{ex.StackTrace}";

            try
            {
                MessageDialogWindow.Show(null, MessageType.Error, "운영 중 오류가 발생했습니다", userHintMessage, dialogMessage);
            }
            catch
            {
                MessageBox.Show(userHintMessage + "\n\n" + dialogMessage, "운영 중 오류가 발생했습니다", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                // Environment.Exit runs only when Shutdown throws. When Application.Current is
                // null, nothing is called.
                Application.Current?.Shutdown(1);
            }
            catch
            {
                Environment.Exit(1);
            }
        }
    }
}
