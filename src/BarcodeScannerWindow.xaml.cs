/*
 * Lets the user scan or type one barcode, or collect several in multiscan mode, and hands the
 * result back through ScannedCode, ScannedType or ScannedCodesList once DialogResult is set to
 * true. Input comes from a keyboard-wedge scanner or from text typed into TxtCode, and both routes
 * end in ApplyScan, which keeps the public properties and the visible list in step. Confirm and
 * the preset buttons build a BarcodeStorageEntry from whichever mode is current. History and
 * presets are stored per profile name through ConfigManager, and the multiscan toggle writes its
 * state back to the stored scanner config each time it changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galdemex.Windows;

public partial class BarcodeScannerWindow : Window
{
    /// <summary>
    /// Profile name under which every history and preset call stores and reads entries.
    /// </summary>
    private readonly string _profileName;
    /// <summary>
    /// Read once from the config in the constructor, so a config change made later does not affect
    /// an open window.
    /// </summary>
    private readonly bool _autoSubmit;
    /// <summary>
    /// Null when the config turns the wedge off and again after the window closes, which is why it
    /// is only used through ?.
    /// </summary>
    private KeyboardWedgeScanner? _wedgeScanner;

    /// <summary>
    /// Single-scan result for the caller; for typed input it is the payload with any AIM identifier
    /// cut off.
    /// </summary>
    public string ScannedCode { get; private set; } = "";
    /// <summary>
    /// Set from GetCleanSymbologyType for scans, or from a stored entry's Symbology when one is
    /// loaded.
    /// </summary>
    public string ScannedType { get; private set; } = "";
    public bool IsMultiscan { get; private set; }
    /// <summary>
    /// Multiscan items in scan order; it is a plain List, so RefreshScannedList must run after
    /// every change for LbScanned to show it.
    /// </summary>
    public List<ScannedBarcodeItem> ScannedCodesList { get; } = new();

    public BarcodeScannerWindow(Window owner, string profileName)
    {
        // An owner that is not loaded yet is not set as Owner, since WPF rejects an owner window
        // that has not been shown; ApplyOwnerContext below still receives it.
        if (owner != null && owner.IsLoaded) Owner = owner;
        InitializeComponent();
        ThemeManager.RegisterWindow(this);
        if (owner != null) ThemeManager.ApplyOwnerContext(this, owner);

        ScaleManager.RegisterScalableContent(_contentRoot, this, allowCtrlZero: false);

        _profileName = profileName ?? "";
        TxtProfile.Text = _profileName;

        var config = ConfigManager.Load();
        // Without a Scanner section auto-submit is on, multiscan off and, further down, the
        // keyboard wedge enabled.
        _autoSubmit = config.Scanner?.AutoSubmit ?? true;
        IsMultiscan = config.Scanner?.IsMultiscan ?? false;

        // The toggle is set before its handlers are attached, so opening the window does not save
        // the setting back.
        ChkMultiscan.IsChecked = IsMultiscan;
        MultiscanPanel.Visibility = IsMultiscan ? Visibility.Visible : Visibility.Collapsed;
        ChkMultiscan.Checked += OnMultiscanToggled;
        ChkMultiscan.Unchecked += OnMultiscanToggled;

        LbScanned.ItemsSource = ScannedCodesList;
        RefreshScannedList();
        LoadHistory();
        LoadPresets();

        if (config.Scanner?.EnableKeyboardWedge ?? true)
        {
            _wedgeScanner = new KeyboardWedgeScanner();
            _wedgeScanner.Attach(this);
            _wedgeScanner.ScanReceived += OnWedgeScanReceived;
        }
        // The scanner is disposed when the window closes and the field cleared, so any later ?.
        // call skips it.
        Closed += (s, e) =>
        {
            _wedgeScanner?.Dispose();
            _wedgeScanner = null;
        };

        // Focus starts in the code box so typed text and Enter reach TxtCode_PreviewKeyDown.
        Loaded += (s, e) => TxtCode.Focus();
    }

    /// <summary>
    /// Splits an AIM symbology identifier (']' + code character + modifier) off the scanned text.
    /// Text without one gives "Unknown" for both names and the whole text as payload.
    /// </summary>
    public static (string Symbology, string RawSymbology, string Payload) ParseAimSymbology(string raw)
    {
        raw ??= "";
        // Text shorter than three characters cannot hold an identifier and passes through whole.
        // Example: "]C1" followed by "0123" gives ("GS1-128", "]C1", "0123").
        if (raw.Length < 3 || raw[0] != ']')
            return ("Unknown", "Unknown", raw);

        // Only the code character picks the name; the modifier matters just for C and E ("]E4" is
        // EAN8, any other "]E" EAN13), and an unlisted character such as 'Z' yields "Unknown"
        // while the prefix is still cut off.
        string symbology = raw[1] switch
        {
            'A' => "Code39",
            'C' => raw[2] == '1' ? "GS1-128" : "Code128",
            'E' => raw[2] == '4' ? "EAN8" : "EAN13",
            'F' => "Codabar",
            'G' => "Code93",
            'H' => "Code11",
            'I' => "ITF",
            'L' => "PDF417",
            'M' => "MSI",
            'Q' => "QRCode",
            'U' => "MaxiCode",
            'X' => "Other",
            'd' => "DataMatrix",
            'e' => "GS1DataBar",
            'z' => "Aztec",
            _ => "Unknown",
        };
        // The identifier is always exactly three characters, so the payload starts at index 3.
        return (symbology, raw.Substring(0, 3), raw.Substring(3));
    }

    /// <summary>
    /// The type sent for a scan: the symbology when known, else the raw identifier, else "Unknown".
    /// </summary>
    public static string GetCleanSymbologyType(string symbology, string rawSymbology)
    {
        // Example: "]Z0" parsed as ("Unknown", "]Z0") returns "]Z0"; plain text parsed as
        // ("Unknown", "Unknown") returns "Unknown".
        if (!string.IsNullOrEmpty(symbology) && symbology != "Unknown") return symbology;
        if (!string.IsNullOrEmpty(rawSymbology) && rawSymbology != "Unknown") return rawSymbology;
        return "Unknown";
    }

    private void OnWedgeScanReceived(KeyboardWedgeScanResult result)
    {
        // Code and symbology come from the scanner's result; only the raw identifier is taken from
        // parsing its raw data.
        var (_, rawSymbology, _) = ParseAimSymbology(result.RawData);
        ApplyScan(result.Code, result.Symbology, rawSymbology);

        // In single mode with auto-submit the first scan ends the dialog; in multiscan mode scans
        // only accumulate until OK.
        if (!IsMultiscan && _autoSubmit) Confirm();
    }

    private void TxtCode_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // A wedge burst handles its own Enter, so only typed text arrives here.
        if (e.Key != Key.Enter && e.Key != Key.Return) return;
        // Marked handled so the Enter key goes no further than this box.
        e.Handled = true;
        TakeTypedCode();
    }

    private void TakeTypedCode()
    {
        // Blank or whitespace-only text is ignored rather than recorded as an empty scan.
        var text = TxtCode.Text.Trim();
        if (text.Length == 0) return;
        var (symbology, rawSymbology, payload) = ParseAimSymbology(text);
        ApplyScan(payload, symbology, rawSymbology);
    }

    private void ApplyScan(string code, string symbology, string rawSymbology)
    {
        TxtNothingScanned.Visibility = Visibility.Collapsed;
        TxtLastScan.Text = $"{code}  [{symbology}, {rawSymbology}]";
        ScannedCode = code;
        ScannedType = GetCleanSymbologyType(symbology, rawSymbology);

        // Multiscan appends and clears the box for the next code; single mode replaces the box
        // with the payload, so a cut-off AIM prefix no longer shows and BtnOk_Click then finds the
        // text equal to ScannedCode.
        if (IsMultiscan)
        {
            ScannedCodesList.Add(new ScannedBarcodeItem { Code = code, Symbology = symbology, RawSymbology = rawSymbology });
            RefreshScannedList();
            TxtCode.Clear();
        }
        else
        {
            TxtCode.Text = code;
            TxtCode.CaretIndex = TxtCode.Text.Length;
        }
    }

    private void RefreshScannedList()
    {
        // Items.Refresh re-reads the plain list, which raises no change notifications of its own.
        LbScanned.Items.Refresh();
        TxtItemCount.Text = ScannedCodesList.Count.ToString();
    }

    private void OnMultiscanToggled(object sender, RoutedEventArgs e)
    {
        // Toggling clears neither ScannedCodesList nor ScannedCode, so switching back shows the
        // earlier items or code again.
        IsMultiscan = ChkMultiscan.IsChecked == true;
        MultiscanPanel.Visibility = IsMultiscan ? Visibility.Visible : Visibility.Collapsed;

        // The config is loaded fresh so that only the multiscan flag changes in what is saved; a
        // missing Scanner section is created first.
        var config = ConfigManager.Load();
        if (config.Scanner == null) config.Scanner = new ScannerConfig();
        config.Scanner.IsMultiscan = IsMultiscan;
        ConfigManager.Save(config);
        TxtCode.Focus();
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // Text typed without Enter is taken as well, unless it is already the scanned code.
        if (!IsMultiscan && TxtCode.Text.Trim() != ScannedCode) TakeTypedCode();
        Confirm();
    }

    private void Confirm()
    {
        if (!HasScan())
        {
            TxtNothingScanned.Visibility = Visibility.Visible;
            TxtCode.Focus();
            return;
        }

        // History is written only for a confirmed scan, and before DialogResult ends the dialog.
        ConfigManager.AddBarcodeHistory(_profileName, CreateEntry());
        DialogResult = true;
    }

    private bool HasScan()
    {
        // Multiscan needs at least one item; single mode needs a code that is not blank.
        return IsMultiscan ? ScannedCodesList.Count > 0 : !string.IsNullOrWhiteSpace(ScannedCode);
    }

    private BarcodeStorageEntry CreateEntry()
    {
        if (IsMultiscan)
            return new BarcodeStorageEntry { IsMultiscan = true, MultiItems = new List<ScannedBarcodeItem>(ScannedCodesList) };
        return new BarcodeStorageEntry { Code = ScannedCode, Symbology = ScannedType };
    }

    /// <summary>Puts a stored entry's code or items back into the window.</summary>
    private void LoadEntry(BarcodeStorageEntry entry)
    {
        TxtNothingScanned.Visibility = Visibility.Collapsed;
        if (entry.IsMultiscan)
        {
            // Switching the toggle on runs OnMultiscanToggled, which shows the list.
            if (!IsMultiscan) ChkMultiscan.IsChecked = true;
            ScannedCodesList.Clear();
            // Stored items replace the current list rather than joining it; a null item list
            // leaves it empty.
            ScannedCodesList.AddRange(entry.MultiItems ?? new List<ScannedBarcodeItem>());
            RefreshScannedList();
        }
        else if (IsMultiscan)
        {
            // A single entry loaded in multiscan mode is appended as one item, with no raw
            // identifier.
            ScannedCodesList.Add(new ScannedBarcodeItem { Code = entry.Code, Symbology = entry.Symbology });
            RefreshScannedList();
        }
        else
        {
            ScannedCode = entry.Code;
            ScannedType = entry.Symbology;
            TxtCode.Text = entry.Code;
            TxtCode.CaretIndex = TxtCode.Text.Length;
        }
        TxtLastScan.Text = entry.DisplayTitle;
    }

    // ── History ─────────────────────────────────────────────────

    private void LoadHistory()
    {
        // A fresh list is assigned each time so the box shows what ConfigManager holds now.
        LbHistory.ItemsSource = ConfigManager.GetBarcodeHistory(_profileName);
    }

    private void LbHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (LbHistory.SelectedItem is BarcodeStorageEntry entry) LoadEntry(entry);
    }

    private void BtnClearHistory_Click(object sender, RoutedEventArgs e)
    {
        ConfigManager.ClearBarcodeHistory(_profileName);
        LoadHistory();
    }

    // ── Presets ─────────────────────────────────────────────────

    private void LoadPresets()
    {
        LbPresets.ItemsSource = ConfigManager.GetBarcodePresets(_profileName);
    }

    private void LbPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selecting a preset only offers its name for renaming; a double-click uses it.
        if (LbPresets.SelectedItem is BarcodeStorageEntry entry) TxtPresetName.Text = entry.Name ?? "";
    }

    private void LbPresets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (LbPresets.SelectedItem is BarcodeStorageEntry entry) LoadEntry(entry);
    }

    private void BtnSavePreset_Click(object sender, RoutedEventArgs e)
    {
        // Same rule as BtnOk_Click: pending typed text is parsed first, so a preset saves exactly
        // what OK would confirm.
        if (!IsMultiscan && TxtCode.Text.Trim() != ScannedCode) TakeTypedCode();
        if (!HasScan())
        {
            TxtNothingScanned.Visibility = Visibility.Visible;
            return;
        }

        var entry = CreateEntry();
        // A blank name is stored as null, otherwise the trimmed text.
        entry.Name = string.IsNullOrWhiteSpace(TxtPresetName.Text) ? null : TxtPresetName.Text.Trim();
        ConfigManager.SaveBarcodePreset(_profileName, entry);
        LoadPresets();
    }

    private void BtnRenamePreset_Click(object sender, RoutedEventArgs e)
    {
        if (LbPresets.SelectedItem is not BarcodeStorageEntry entry) return;
        // Presets are addressed by Id, so renaming keeps the entry in place; the name text is
        // passed untrimmed.
        ConfigManager.RenameBarcodePreset(_profileName, entry.Id, TxtPresetName.Text);
        LoadPresets();
    }

    private void BtnDeletePreset_Click(object sender, RoutedEventArgs e)
    {
        if (LbPresets.SelectedItem is not BarcodeStorageEntry entry) return;
        ConfigManager.DeleteBarcodePreset(_profileName, entry.Id);
        LoadPresets();
    }

    private void BtnClearPresets_Click(object sender, RoutedEventArgs e)
    {
        ConfigManager.ClearBarcodePresets(_profileName);
        LoadPresets();
    }
}
