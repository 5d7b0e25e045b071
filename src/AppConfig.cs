using System.Collections.Generic;
using System.Text.Json;
using System.Security.Cryptography;
using Galdemex.Windows.Localization;

namespace Galdemex.Windows
{
    /// <summary>
    /// DB-bazlı görsel ayarlar: temayı, kompakt modu ve form ölçeğini her DB bağımsız kaydeder.
    /// </summary>
    public class DbProfileSettings
    {
        /// <summary>Açık (Light) / Koyu (Dark) / Sistem (System).</summary>
        public string? ThemeMode { get; set; }
        /// <summary>Aktif paletin seed rengi, örn. "#4F6BFF".</summary>
        public string? ThemeColor { get; set; }
        public bool? CompactMode { get; set; }
        /// <summary>Form ölçeği: 0.80–1.20, varsayılan 1.00.</summary>
        public double? UiScale { get; set; }
        /// <summary>Pencere konumu — DB bazlı; her DB kendi boyut ve konum tercihini korur.</summary>
        public double? WindowLeft { get; set; }
        public double? WindowTop { get; set; }
        public double? WindowWidth { get; set; }
        public double? WindowHeight { get; set; }
        /// <summary>"Normal" / "Maximized".</summary>
        public string? WindowState { get; set; }
    }

    /// <summary>Veritabanı / sunucu bağlantı profili</summary>
    public class ConnectionProfile
    {
        public string ProfileName { get; set; } = "";
        public string GatewayUrl { get; set; } = "";
        public string Domain { get; set; } = "";
        public int FunctionId { get; set; } = 23161;
        public bool SavePassword { get; set; } = false;
        public string? LastDatabase { get; set; }
        public string? LastLanguage { get; set; }
        /// <summary>Son oturum açan kullanıcı (bu profil altında).</summary>
        public string? LastUsername { get; set; }
        /// <summary>Kaydedilmiş (DPAPI şifreli) son şifre.</summary>
        public string? SavedPassword { get; set; }
        public List<BarcodeStorageEntry> BarcodeHistory { get; set; } = new();
        public List<BarcodeStorageEntry> BarcodePresets { get; set; } = new();
        /// <summary>
        /// DB ismine göre anahtarlanmış görsel ayarlar.
        /// JSON anahtarı DB adı — değiştirme.
        /// </summary>
        public Dictionary<string, DbProfileSettings> DbProfilesSettings { get; set; }
            = new(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Verilen DB için ayarı getirir; yoksa eski flat'ten miras alarak yeni entry başlatır ve kaydeder.
        /// Boş/null DbName → son kullanılan DB (LastDatabase) kullanılır.
        /// Mevcut entry'nin seed'i DB türüne uymuyorsa (test DB'si / diğerleri) düzeltilir.
        /// </summary>
        public DbProfileSettings GetDbSettings(string dbName, AppConfig appConfig)
        {
            // A null or blank name becomes the last used database, or the literal key "Normal"
            // when none is recorded. Only the passed name is trimmed; LastDatabase is used as
            // stored.
            string key = dbName?.Trim() ?? "";
            if (string.IsNullOrEmpty(key)) key = LastDatabase ?? "Normal";

            // A key that is present but holds a null value counts as missing and is rebuilt, so
            // callers never get null back.
            if (!DbProfilesSettings.TryGetValue(key, out var settings) || settings == null)
            {
                // Hard bind: TEST DB'si → Rose; diğerleri → Blue.
                bool forceRose = AppTheme.IsTestDatabase(key);
                // A new entry copies the global look settings. A UiScale of zero or below becomes
                // 1.0, and the size falls back from the form window to the login window, then to
                // 480 x 720. Position stays null, and a test database gets the rose seed whatever
                // the global colour is.
                settings = new DbProfileSettings
                {
                    ThemeMode    = appConfig.ThemeMode ?? "Light",
                    ThemeColor   = forceRose ? AppTheme.SeedRoseString : (appConfig.ThemeColor ?? AppTheme.SeedBlueString),
                    CompactMode  = appConfig.CompactMode,
                    UiScale      = appConfig.UiScale > 0 ? appConfig.UiScale : 1.0,
                    WindowWidth  = appConfig.FormWindowWidth  ?? appConfig.LoginWindowWidth  ?? 480,
                    WindowHeight = appConfig.FormWindowHeight ?? appConfig.LoginWindowHeight ?? 720,
                    WindowState  = "Normal"
                };
                // Only the in-memory dictionary changes here; writing the config to disk is left
                // to the caller.
                DbProfilesSettings[key] = settings;
            }
            else
            {
                // Mevcut entry için seed'i hard-bind kuralına göre düzelt.
                bool forceRose = AppTheme.IsTestDatabase(key);
                // Existing entries are corrected both ways so the rose seed stays reserved for
                // test databases. A test database without it is set to rose, and any other
                // database holding it is reset to blue. Other custom colours on normal databases
                // are kept.
                if (forceRose && !AppTheme.IsTestSeed(settings.ThemeColor))
                    settings.ThemeColor = AppTheme.SeedRoseString;
                else if (!forceRose && AppTheme.IsTestSeed(settings.ThemeColor))
                    settings.ThemeColor = AppTheme.SeedBlueString;
            }
            // The returned object is the stored entry itself, so changes the caller makes land
            // directly in the profile.
            return settings;
        }
    }

    public class ScannerConfig
    {
        private bool _autoStartCamera = true;
        private double _zoom = 1.0;
        private bool _autoSubmit = true;
        private string _lastCameraName = "";
        private bool _isMultiscan = false;
        private bool _enableKeyboardWedge = true;

        public bool AutoStartCamera
        {
            get => _autoStartCamera;
            set => _autoStartCamera = value;
        }

        public double Zoom
        {
            get => _zoom;
            set => _zoom = value;
        }
        public bool AutoSubmit
        {
            get => _autoSubmit;
            set => _autoSubmit = value;
        }
        public string LastCameraName
        {
            get => _lastCameraName;
            set => _lastCameraName = value;
        }
        public bool IsMultiscan
        {
            get => _isMultiscan;
            set => _isMultiscan = value;
        }
        public bool EnableKeyboardWedge
        {
            get => _enableKeyboardWedge;
            set => _enableKeyboardWedge = value;
        }
    }

    public class AppConfig
    {
        public const int DefaultFunctionId = 23161;
        private List<ConnectionProfile> _Connections = new();
        private ScannerConfig _Scanner = new ScannerConfig();
        private string? _LastUsedProfile;
        private string? _LastUsedUsername;
        private string? _SynchroID;
        /// <summary>
        /// A null value here also yields "Light" in new database entries.
        /// </summary>
        private string? _ThemeMode = "Light";
        /// <summary>
        /// This is also the starting colour copied into each new non-test database entry.
        /// </summary>
        private string? _ThemeColor = AppTheme.SeedBlueString;   // LCS default — kullanıcı elle değiştirene kadar sabit
        private bool _fCompactMode = true;
        private double _UiScale = 1.0;

        public string? LastUsedProfile
        {
            get => _LastUsedProfile;
            set => _LastUsedProfile = value;
        }
        public string? LastUsedUsername
        {
            get => _LastUsedUsername;
            set => _LastUsedUsername = value;
        }
        public List<ConnectionProfile> Connections
        {
            get => _Connections;
            set => _Connections = value;
        }
        public string? SynchroID
        {
            get => _SynchroID;
            set => _SynchroID = value;
        }
        public ScannerConfig Scanner
        {
            get => _Scanner;
            set => _Scanner = value;
        }

        // --- Görünüm Temi ---
        /// <summary>"Light" | "Dark" | "System"</summary>
        public string? ThemeMode { get => _ThemeMode; set => _ThemeMode = value; }
        /// <summary>Aktif paletin seed rengi (ör. "#4F6BFF"). Palet key'i olarak da kullanılır.
        /// Yeni DB profili oluşturulurken (test DB'leri hariç) başlangıç rengi olarak kopyalanır (bkz. GetDbSettings).</summary>
        public string? ThemeColor { get => _ThemeColor; set => _ThemeColor = value; }
        /// <summary>Kompakt modu — True: satır yüksekliği azaltılarak daha fazla alan gösterilir.</summary>
        public bool CompactMode { get => _fCompactMode; set => _fCompactMode = value; }
        /// <summary>
        /// Form görünüm ölçeği (0.80 – 1.20). Varsayılan 1.00.
        /// Buton, kontrol, yazı ve form büyüklüklerini orantılı olarak değiştirir.
        /// </summary>
        public double UiScale { get => _UiScale; set => _UiScale = value; }

        // --- Window Settings ---
        public double? LoginWindowLeft { get; set; }
        public double? LoginWindowTop { get; set; }
        /// <summary>
        /// These sizes are the second fallback for a new database entry when the form window size
        /// is unset.
        /// </summary>
        public double? LoginWindowWidth { get; set; }
        public double? LoginWindowHeight { get; set; }
        public string? LoginWindowState { get; set; } // "Normal" or "Maximized"

        public double? FormWindowLeft { get; set; }
        public double? FormWindowTop { get; set; }
        public double? FormWindowWidth { get; set; }
        public double? FormWindowHeight { get; set; }
        public string? FormWindowState { get; set; } // "Normal" or "Maximized"

        private List<BarcodeStorageEntry> _LoginBarcodeHistory = new();
        private List<BarcodeStorageEntry> _LoginBarcodePresets = new();

        public List<BarcodeStorageEntry> LoginBarcodeHistory {
            get => _LoginBarcodeHistory;
            set => _LoginBarcodeHistory = value;
        }
        public List<BarcodeStorageEntry> LoginBarcodePresets {
            get => _LoginBarcodePresets;
            set => _LoginBarcodePresets = value;
        }

    }
}
