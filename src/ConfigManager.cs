/*
 * Keeps the application settings in one indented JSON file under the user's roaming
 * application-data folder, including per-connection-profile barcode history and preset lists.
 * Every accessor calls Load to read the whole file fresh and, when it changes anything, Save to
 * rewrite the whole file, so the file on disk is the only shared state and nothing is cached
 * between calls. Profiles are matched by name ignoring case, and a null or empty name, or one
 * equal to a.dq.bdl(), returns before the file is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Galdemex.Windows
{
    public static class ConfigManager
    {
        /// <summary>
        /// The folder is the application-data path joined with a.dq.ayn(); it is not created here
        /// but by Save the first time it writes.
        /// </summary>
        private static readonly string _configDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            a.dq.ayn());
        private static readonly string _configFilePath = Path.Combine(_configDir, a.dq.bhh());

        public static AppConfig Load()
        {
            if (!File.Exists(_configFilePath))
            {
                var tc = new AppConfig();
                // On first run the SynchroID is the local time formatted with a.dq.bhf(), then
                // a.dq.bhg(), then a new GUID, and it is saved at once so later loads read this
                // same ID instead of making a new one.
                tc.SynchroID = DateTime.Now.ToString(a.dq.bhf()) + a.dq.bhg() + Guid.NewGuid().ToString();
                Save(tc);
                return tc;
            }

            try
            {
                var json = File.ReadAllText(_configFilePath);

                // Desserializa as configurações para a nossa classe com os modelos estruturados de presets
                var config = JsonSerializer.Deserialize<AppConfig>(json) ?? new AppConfig();

                // Migration: clear legacy login history/presets on load
                bool requiresPurge = (config.LoginBarcodeHistory != null && config.LoginBarcodeHistory.Count > 0) ||
                                     (config.LoginBarcodePresets != null && config.LoginBarcodePresets.Count > 0);
                
                // Only when either top-level login list has entries are both emptied and the file
                // rewritten, so the next Load finds them empty and skips this write.
                if (requiresPurge)
                {
                    config.LoginBarcodeHistory?.Clear();
                    config.LoginBarcodePresets?.Clear();
                    Save(config);
                }

                return config;
            }
            catch
            {
                // Fallback de segurança se o JSON estiver corrompido
                return new AppConfig();
            }
        }

        public static void Save(AppConfig config)
        {
            if (!Directory.Exists(_configDir))
            {
                Directory.CreateDirectory(_configDir);
            }

            // Save replaces the whole file, so any field missing from the passed config is lost on
            // disk.
            var options = new JsonSerializerOptions { WriteIndented = true };
            string jsonString = JsonSerializer.Serialize(config, options);
            File.WriteAllText(_configFilePath, jsonString);
        }

        public static List<BarcodeStorageEntry> GetBarcodeHistory(string profileName)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return new List<BarcodeStorageEntry>();
            var config = Load();
            // The list returned is part of a config loaded just for this call, so changing it
            // saves nothing; only the Add and Clear methods write back.
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            return profile?.BarcodeHistory ?? new List<BarcodeStorageEntry>();
        }
        
        public static void AddBarcodeHistory(string profileName, BarcodeStorageEntry entry)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            if (profile == null) return;
                
            if (profile.BarcodeHistory == null)
                profile.BarcodeHistory = new List<BarcodeStorageEntry>();
            var hist = profile.BarcodeHistory;
            
            // An older entry counts as a duplicate only when both are multiscan or both are not;
            // multiscan entries match when they hold the same codes in the same order, compared by
            // joining them with a.dq.bqh(), and single entries match on Code.
            hist.RemoveAll(e => e.IsMultiscan == entry.IsMultiscan && (entry.IsMultiscan 
                ? (e.MultiItems?.Count ?? 0) == (entry.MultiItems?.Count ?? 0) && string.Join(a.dq.bqh(), (e.MultiItems ?? new List<ScannedBarcodeItem>()).ConvertAll(m => m.Code)) == string.Join(a.dq.bqh(), (entry.MultiItems ?? new List<ScannedBarcodeItem>()).ConvertAll(m => m.Code))
                : e.Code == entry.Code));
            // Newest first: the duplicate removed above is re-added at the front rather than kept
            // in its old place.
            hist.Insert(0, entry);
            // The history is capped at 10: with 10 entries and a new code, the insert makes 11 and
            // RemoveRange(10, 1) drops the oldest; if the code was already listed, the removal
            // leaves 9 and nothing is trimmed.
            if (hist.Count > 10) hist.RemoveRange(10, hist.Count - 10);
            Save(config);
        }
        
        public static void ClearBarcodeHistory(string profileName)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            // An unknown profile, or a file that did not load, is left on disk as it is.
            if (profile == null) return;
            profile.BarcodeHistory?.Clear();
            Save(config);
        }

        // --- Presets (Stored, Save, Load, Delete, Rename, Clear) ---

        public static List<BarcodeStorageEntry> GetBarcodePresets(string profileName)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return new List<BarcodeStorageEntry>();
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            return profile?.BarcodePresets ?? new List<BarcodeStorageEntry>();
        }

        public static void SaveBarcodePreset(string profileName, BarcodeStorageEntry entry)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            if (profile == null) return;
                
            if (profile.BarcodePresets == null)
                profile.BarcodePresets = new List<BarcodeStorageEntry>();
            var presets = profile.BarcodePresets;
            
            // Presets are matched by Id, so saving an entry with a known Id replaces it in place
            // and keeps its position.
            int existingIdx = presets.FindIndex(e => e.Id == entry.Id);
            if (existingIdx >= 0)
            {
                presets[existingIdx] = entry;
            }
            else
            {
                // A new preset goes to the front, and unlike history the preset list has no size
                // limit.
                presets.Insert(0, entry);
            }
            Save(config);
        }

        public static void DeleteBarcodePreset(string profileName, string entryId)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            // The file is rewritten whenever the profile has a preset list, even if no preset had
            // the given Id.
            if (profile?.BarcodePresets != null)
            {
                profile.BarcodePresets.RemoveAll(e => e.Id == entryId);
                Save(config);
            }
        }

        public static void RenameBarcodePreset(string profileName, string entryId, string newName)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            if (profile?.BarcodePresets != null)
            {
                var preset = profile.BarcodePresets.Find(e => e.Id == entryId);
                if (preset != null)
                {
                    // A blank or whitespace-only name clears the name to null; any other name is
                    // stored without surrounding spaces.
                    preset.Name = string.IsNullOrWhiteSpace(newName) ? null : newName.Trim();
                    Save(config);
                }
            }
        }

        public static void ClearBarcodePresets(string profileName)
        {
            if (string.IsNullOrEmpty(profileName) || string.Equals(profileName, a.dq.bdl(), StringComparison.OrdinalIgnoreCase)) return;
            var config = Load();
            var profile = config.Connections.Find(c => string.Equals(c.ProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            if (profile == null) return;
            // The profile itself stays; only its presets are emptied, and the file is saved even
            // when the list was already null.
            profile.BarcodePresets?.Clear();
            Save(config);
        }
    }
}
