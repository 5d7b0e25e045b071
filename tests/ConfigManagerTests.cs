/*
 * Drives ConfigManager against the real config file under the user's ApplicationData folder. The
 * tests cover several things: connection profiles surviving a save and load, the purge of old
 * login barcode lists, loading a corrupt or missing file, and the per-profile barcode history and
 * presets. Most tests first call StartWithProfile, which overwrites the file, so history and
 * presets left by an earlier test do not leak into the next one.
 */
using Xunit;

namespace Galdemex.Windows.Tests;

/// <summary>
/// Every ConfigManager test shares the one config file, so they run in this single class.
/// </summary>
public class ConfigManagerTests
{
    private const string Profile = "Plant";

    /// <summary>
    /// The path is rebuilt on each use, and these tests delete, overwrite and read this same file
    /// directly.
    /// </summary>
    private static string ConfigFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), a.dq.ayn(), a.dq.bhh());

    /// <summary>
    /// Saves a config with one profile named Plant, because history and presets are only stored for
    /// a profile that exists.
    /// </summary>
    private static void StartWithProfile()
    {
        var config = new AppConfig();
        config.Connections.Add(new ConnectionProfile { ProfileName = Profile, GatewayUrl = "http://127.0.0.1:5080/" });
        ConfigManager.Save(config);
    }

    private static BarcodeStorageEntry Single(string code) => new() { Code = code, Symbology = "QR Code" };

    private static BarcodeStorageEntry Multi(params string[] codes) => new()
    {
        IsMultiscan = true,
        MultiItems = codes.Select(c => new ScannedBarcodeItem { Code = c }).ToList()
    };

    [Fact]
    public void ProfilesPersistThroughSaveAndLoad()
    {
        var config = new AppConfig { LastUsedProfile = "Second" };
        config.Connections.Add(new ConnectionProfile { ProfileName = "First", GatewayUrl = "http://127.0.0.1:5080/", LastDatabase = "Prod" });
        config.Connections.Add(new ConnectionProfile { ProfileName = "Second", FunctionId = 42, SavePassword = true });
        ConfigManager.Save(config);

        var loaded = ConfigManager.Load();

        Assert.Equal("Second", loaded.LastUsedProfile);
        // Unset fields load with defaults: the first profile gets FunctionId 23161, and the second
        // gets GatewayUrl "" and a null LastDatabase.
        Assert.Equal(new[] { ("First", "http://127.0.0.1:5080/", 23161, "Prod"), ("Second", "", 42, (string?)null) },
            loaded.Connections.Select(c => (c.ProfileName, c.GatewayUrl, c.FunctionId, c.LastDatabase)));
        Assert.True(loaded.Connections[1].SavePassword);
    }

    [Fact]
    public void LoadPurgesLegacyLoginHistoryAndRewritesTheFile()
    {
        var config = new AppConfig();
        config.LoginBarcodeHistory.Add(Single("old"));
        config.LoginBarcodePresets.Add(Single("preset"));
        ConfigManager.Save(config);

        // The load empties LoginBarcodeHistory and LoginBarcodePresets and saves again, so neither
        // code is left anywhere in the file text.
        Assert.Empty(ConfigManager.Load().LoginBarcodeHistory);
        var onDisk = File.ReadAllText(ConfigFile);
        Assert.DoesNotContain("\"old\"", onDisk);
        Assert.DoesNotContain("\"preset\"", onDisk);
    }

    [Fact]
    public void CorruptFileLoadsDefaultsAndStaysOnDisk()
    {
        StartWithProfile();
        File.WriteAllText(ConfigFile, "{ not json");

        var loaded = ConfigManager.Load();
        // Clearing while the file is unreadable must not overwrite it: the corrupt text is still
        // there afterwards.
        ConfigManager.ClearBarcodeHistory(Profile);
        ConfigManager.ClearBarcodePresets(Profile);

        Assert.Empty(loaded.Connections);
        Assert.Null(loaded.SynchroID);
        Assert.Equal("{ not json", File.ReadAllText(ConfigFile));
    }

    [Fact]
    public void FirstRunCreatesFileWithSyncId()
    {
        File.Delete(ConfigFile);

        var created = ConfigManager.Load();

        Assert.False(string.IsNullOrEmpty(created.SynchroID));
        // A second Load reads the same id, so the first Load wrote the new id to disk.
        Assert.Equal(created.SynchroID, ConfigManager.Load().SynchroID);
    }

    [Fact]
    public void HistoryPutsNewestFirstReplacesDuplicatesAndKeepsTen()
    {
        StartWithProfile();
        for (int i = 0; i < 12; i++) ConfigManager.AddBarcodeHistory(Profile, Single("C" + i));
        ConfigManager.AddBarcodeHistory(Profile, Single("C5"));

        var history = ConfigManager.GetBarcodeHistory(Profile);

        // Twelve adds push C0 to C11 newest first and cap the list at ten, which drops C0 and C1.
        // Re-adding C5 removes its old entry and puts it in front, giving C5, C11 to C6, C4, C3,
        // C2.
        Assert.Equal(new[] { "C5", "C11", "C10", "C9", "C8", "C7", "C6", "C4", "C3", "C2" }, history.Select(h => h.Code));
    }

    [Fact]
    public void MultiscanHistoryIsDuplicateOnlyForSameCodesInOrder()
    {
        StartWithProfile();
        ConfigManager.AddBarcodeHistory(Profile, Multi("A", "B"));
        ConfigManager.AddBarcodeHistory(Profile, Multi("B", "A"));
        ConfigManager.AddBarcodeHistory(Profile, Single("A"));
        ConfigManager.AddBarcodeHistory(Profile, Multi("A", "B"));

        var history = ConfigManager.GetBarcodeHistory(Profile);

        // A,B and B,A are different entries because order counts. The single A, marked here with a
        // leading comma, does not match a multiscan holding A. Re-adding A,B moves it to the
        // front, so the result is A,B, then single A, then B,A.
        Assert.Equal(new[] { "A,B", ",A", "B,A" },
            history.Select(h => h.IsMultiscan ? string.Join(",", h.MultiItems.Select(m => m.Code)) : "," + h.Code));
    }

    [Fact]
    public void UnknownOrReservedProfileStoresNothing()
    {
        StartWithProfile();
        ConfigManager.AddBarcodeHistory("Nobody", Single("X"));
        // Besides Nobody, which is not in the saved config, the name from a.dq.bdl() must also
        // store nothing.
        ConfigManager.AddBarcodeHistory(a.dq.bdl(), Single("X"));
        ConfigManager.SaveBarcodePreset("Nobody", Single("X"));

        Assert.Empty(ConfigManager.GetBarcodeHistory("Nobody"));
        Assert.Empty(ConfigManager.GetBarcodeHistory(a.dq.bdl()));
        Assert.Empty(ConfigManager.GetBarcodePresets("Nobody"));
        // The refused adds did not fall back to the existing Plant profile.
        Assert.Empty(ConfigManager.GetBarcodeHistory(Profile));
    }

    [Fact]
    public void ClearBarcodeHistoryEmptiesTheProfile()
    {
        StartWithProfile();
        ConfigManager.AddBarcodeHistory(Profile, Single("X"));

        ConfigManager.ClearBarcodeHistory(Profile);

        Assert.Empty(ConfigManager.GetBarcodeHistory(Profile));
    }

    [Fact]
    public void PresetsInsertNewFirstReplaceInPlaceRenameDeleteAndClear()
    {
        StartWithProfile();
        var first = Single("P1");
        var second = Single("P2");
        ConfigManager.SaveBarcodePreset(Profile, first);
        ConfigManager.SaveBarcodePreset(Profile, second);
        ConfigManager.SaveBarcodePreset(Profile, new BarcodeStorageEntry { Id = first.Id, Code = "P1b" });
        // A new preset is inserted first, so P2 comes before P1. Saving again with P1's Id
        // replaces that entry in place with P1b rather than adding one.
        Assert.Equal(new[] { "P2", "P1b" }, ConfigManager.GetBarcodePresets(Profile).Select(p => p.Code));

        ConfigManager.RenameBarcodePreset(Profile, second.Id, "  Pallet  ");
        ConfigManager.RenameBarcodePreset(Profile, first.Id, "   ");
        var presets = ConfigManager.GetBarcodePresets(Profile);
        // Rename trims the name, and a name that is only spaces becomes null.
        Assert.Equal(new[] { "Pallet", null }, presets.Select(p => p.Name));

        ConfigManager.DeleteBarcodePreset(Profile, second.Id);
        Assert.Equal(first.Id, Assert.Single(ConfigManager.GetBarcodePresets(Profile)).Id);

        ConfigManager.ClearBarcodePresets(Profile);
        Assert.Empty(ConfigManager.GetBarcodePresets(Profile));
    }
}
