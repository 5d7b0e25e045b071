/*
 * Writes plain-text logs under a Logs folder in the user's roaming application data. Leveled
 * entries go to one file per local day, and full exception reports go to a separate daily crash
 * file. Both writers build the whole entry first and append it under one shared lock, so entries
 * from threads in this process do not interleave. The folder path is resolved and created lazily
 * on first use. The logging methods catch their own failures instead of throwing into callers, and
 * CleanOldLogs deletes files by last write time.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

namespace Galdemex.Windows
{
    /// <summary>
    /// Galdemex 운영 로그 및 크래시 덤프 유틸리티
    /// </summary>
    public static class AppLogger
    {
        /// <summary>
        /// Serializes appends from WriteLog and LogCrash. It does not cover directory creation or
        /// deletions in CleanOldLogs.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _logsDirectory;

        public static string LogsDirectory
        {
            get
            {
                if (_logsDirectory == null)
                {
                    var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    _logsDirectory = Path.Combine(appData, "Galdemex", "Logs");
                    // A failed creation is ignored and the path is still cached, so creation is
                    // not retried here. Later writes then fail inside their own catch blocks.
                    try { Directory.CreateDirectory(_logsDirectory); } catch { }
                }
                return _logsDirectory;
            }
        }

        public static void Info(string message) => WriteLog("INFO", message);
        public static void Warn(string message, Exception? ex = null) => WriteLog("WARN", message, ex);
        public static void Error(string message, Exception? ex = null) => WriteLog("ERROR", message, ex);
        public static void Debug(string message) => WriteLog("DEBUG", message);

        private static void WriteLog(string level, string message, Exception? ex = null)
        {
            try
            {
                // The local date selects the file. DateTime.Now is read again for the timestamp
                // below, so just around midnight the entry's time and its file's date can differ.
                var date = DateTime.Now.ToString("yyyy-MM-dd");
                var filePath = Path.Combine(LogsDirectory, $"galdemex_{date}.log");

                var sb = new StringBuilder();
                sb.AppendFormat("[{0:yyyy-MM-dd HH:mm:ss.fff}] [{1}] {2}", DateTime.Now, level, message);
                sb.AppendLine();

                // Only one level of inner exception is written here; LogCrash walks the whole
                // chain.
                if (ex != null)
                {
                    sb.AppendLine($"  Exception Type: {ex.GetType().FullName} - {ex.Message}");
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        sb.AppendLine($"  StackTrace: {ex.StackTrace}");
                    if (ex.InnerException != null)
                    {
                        sb.AppendLine($"  Inner Exception Type: {ex.InnerException.GetType().FullName} - {ex.InnerException.Message}");
                        if (!string.IsNullOrEmpty(ex.InnerException.StackTrace))
                            sb.AppendLine($"  Inner StackTrace: {ex.InnerException.StackTrace}");
                    }
                }

                lock (_lock)
                {
                    File.AppendAllText(filePath, sb.ToString(), Encoding.UTF8);
                }
            }
            catch { }
        }

        /// <summary>
        /// 전역 오류 발생 시 크래시 리포트를 파일로 저장하고 경로를 반환
        /// </summary>
        public static string LogCrash(Exception ex, string context)
        {
            try
            {
                // Several crashes on the same local day are appended to one file, each framed by
                // separator lines.
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd");
                var crashFile = Path.Combine(LogsDirectory, $"Galdemex_Crash_{timestamp}.log");

                var sb = new StringBuilder();
                sb.AppendLine("============================================================");
                sb.AppendLine("              [치명적인 오류 발생 - CRASH REPORT]              ");
                sb.AppendLine($"Time     : {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine($"Context  : {context}");
                sb.AppendLine($"AppVersion: {Assembly.GetExecutingAssembly().GetName().Version}");
                sb.AppendLine($"OS       : {Environment.OSVersion} (64-bit OS: {(Environment.Is64BitOperatingSystem ? "Yes" : "No")})");
                sb.AppendLine($"CLR      : {Environment.Version}");
                // WorkingSet is in bytes and is divided by 1048576 (1024 × 1024), truncating to
                // whole megabytes; for example, 157286400 bytes shows as 150 MB.
                sb.AppendLine($"WorkingSet: {Environment.WorkingSet / 1048576} MB");
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine($"Type     : {ex.GetType().FullName}");
                sb.AppendLine($"Message  : {ex.Message}");
                sb.AppendLine($"Source   : {ex.Source}");
                sb.AppendLine($"TargetSite: {ex.TargetSite}");
                sb.AppendLine("StackTrace:");
                sb.AppendLine(ex.StackTrace);

                var currentEx = ex.InnerException;
                int depth = 1;
                while (currentEx != null)
                {
                    sb.AppendLine($"--- Inner Exception Level {depth} - {currentEx.GetType().FullName} ---");
                    sb.AppendLine($"Message  : {currentEx.Message}");
                    sb.AppendLine($"StackTrace: {currentEx.StackTrace}");
                    currentEx = currentEx.InnerException;
                    depth++;
                }
                sb.AppendLine("============================================================");
                sb.AppendLine();

                lock (_lock)
                {
                    File.AppendAllText(crashFile, sb.ToString(), Encoding.UTF8);
                }

                // Called after the crash lock is released; WriteLog takes the lock itself. The
                // summary uses the short type name, while the report uses the full name.
                WriteLog("ERROR", $"[{context}] 런타임 오류 발생: {ex.GetType().Name} - {ex.Message} - 크래시 덤프 저장 완료: {Path.GetFileName(crashFile)}", null);
                return crashFile;
            }
            catch
            {
                // On any failure, this fixed text is returned instead of a path, and
                // HandleGlobalException shows it where the file location would appear.
                return "바탕화면 크래시 파일 생성 실패";
            }
        }

        /// <summary>
        /// 윈도우 탐색기로 로깅 폴더 열기
        /// </summary>
        public static void OpenLogsFolder()
        {
            try
            {
                var path = LogsDirectory;
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // A directory path can only be started through the shell, so UseShellExecute must
                // be true. On .NET Core it defaults to false.
                Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Error("로그 폴더를 열 수 없습니다.", ex);
            }
        }

        /// <summary>
        /// 오래된 로그 파일 정리 (기본 30일 유지)
        /// </summary>
        public static void CleanOldLogs(int keepDays = 30)
        {
            try
            {
                var di = new DirectoryInfo(LogsDirectory);
                if (!di.Exists) return;

                // With keepDays 30, the cutoff is exactly 30 days before now, time of day
                // included. With keepDays 0, the cutoff is the current moment, so nearly every
                // matching file qualifies.
                var cutoff = DateTime.Now.AddDays(-keepDays);
                // File name matching on Windows is case-insensitive, so this pattern also matches
                // the Galdemex_Crash_ files.
                foreach (var file in di.GetFiles("galdemex_*.log"))
                {
                    // Age comes from the last write time, not from the date in the file name.
                    if (file.LastWriteTime < cutoff)
                    {
                        // Each delete is caught separately, so a file that cannot be deleted is
                        // skipped and the loop continues.
                        try { file.Delete(); }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
