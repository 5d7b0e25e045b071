/*
 * A WPF window for managing the connection profiles held in the application configuration. It
 * lists the profiles, edits the selected one in a form, adds and deletes profiles, and can test a
 * gateway URL by connecting to it on a background thread. The loaded config, the selected profile
 * and several flags are shared by the handlers. The flags track unsaved edits and mute the
 * window's own change and selection events while the code updates the controls itself. Every way
 * of leaving an edited profile goes through a single save/discard/cancel prompt, including
 * switching profile, adding one and closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Noris.Clients.ServiceGate;

namespace Galdemex.Windows;

public partial class ConnectionManagerWindow : Window
{
    /// <summary>
    /// The configuration loaded from ConfigManager; its Connections list is both the list's item
    /// source and what gets saved to disk.
    /// </summary>
    private AppConfig _config;
    /// <summary>
    /// The profile shown in the editor; the form's fields are written back into this object only on
    /// a successful save.
    /// </summary>
    private ConnectionProfile _selected;
    /// <summary>
    /// True while the form differs from the stored profile; it drives the Save button and the
    /// prompt on leaving.
    /// </summary>
    private bool _isDirty;
    /// <summary>
    /// Marks a profile that was added but never saved; discarding it removes it from Connections.
    /// </summary>
    private bool _isNewProfile;
    /// <summary>
    /// Set while code fills the form, so OnEditFieldChanged ignores the TextChanged and Checked
    /// events that causes.
    /// </summary>
    private bool _isUpdatingUi;
    /// <summary>
    /// Set around programmatic ItemsSource or SelectedItem changes, so OnProfileSelected does not
    /// treat them as user clicks.
    /// </summary>
    private bool _suppressSelectionChange;

    // ── Konstruktor ───────────────────────────────────────────────

    public ConnectionManagerWindow(Window? owner = null)
    {
        // WPF refuses an Owner that has not been shown yet, so the owner is only attached once it
        // is loaded.
        if (owner != null && owner.IsLoaded) Owner = owner;
        InitializeComponent();
        ThemeManager.RegisterWindow(this);
        if (owner != null) ThemeManager.ApplyOwnerContext(this, owner);

        ScaleManager.RegisterScalableContent(_contentRoot, this, windowSizeToContent: true);

        // Při zavření zkontroluj rozpracované změny
        Closing += OnWindowClosing;

        // Sleduj změny v editačních polich
        TbProfileName.TextChanged += OnEditFieldChanged;
        TbGatewayUrl.TextChanged += OnEditFieldChanged;
        TbDomain.TextChanged += OnEditFieldChanged;
        TbFunctionId.TextChanged += OnEditFieldChanged;
        CbSavePassword.Checked += OnEditFieldChanged;
        CbSavePassword.Unchecked += OnEditFieldChanged;

        LoadConfig();
    }

    // ── Načtení dat ───────────────────────────────────────────────

    private void LoadConfig()
    {
        _config = ConfigManager.Load();
        RefreshList();
    }

    private void RefreshList()
    {
        // Resetting ItemsSource to null and back makes the list rebuild from the current
        // Connections, and it would raise selection events without this flag.
        _suppressSelectionChange = true;
        LbConnections.ItemsSource = null;
        LbConnections.ItemsSource = _config.Connections;

        if (_config.Connections.Count > 0)
        {
            LbConnections.SelectedIndex = 0;
            _selected = _config.Connections[0];
            _isNewProfile = false;
            _suppressSelectionChange = false;
            LoadProfile(_selected);
            SetEditorEnabled(true);
        }
        else
        {
            _selected = null;
            _isNewProfile = false;
            _suppressSelectionChange = false;
            ClearEditor();
        }
    }

    // ── Naplnění / vyprázdnění formuláře ──────────────────────────

    private void LoadProfile(ConnectionProfile p)
    {
        _isUpdatingUi = true;
        try
        {
            TbProfileName.Text = p.ProfileName ?? "";
            TbGatewayUrl.Text = p.GatewayUrl ?? "";
            TbDomain.Text = p.Domain ?? "";
            TbFunctionId.Text = p.FunctionId.ToString();
            CbSavePassword.IsChecked = p.SavePassword;
            TbNotConnected.Text = "";
        }
        finally
        {
            _isUpdatingUi = false;
        }

        // A freshly added profile stays dirty right after loading, so it cannot be left without
        // the prompt.
        SetDirty(_isNewProfile);
    }

    private void ClearEditor()
    {
        _isUpdatingUi = true;
        try
        {
            TbProfileName.Text = "";
            TbGatewayUrl.Text = "";
            TbDomain.Text = "";
            // An empty editor shows the default function id, not an empty box.
            TbFunctionId.Text = AppConfig.DefaultFunctionId.ToString();
            CbSavePassword.IsChecked = false;
            TbNotConnected.Text = "";
        }
        finally
        {
            _isUpdatingUi = false;
        }

        SetDirty(false);
        SetEditorEnabled(false);
    }

    // ── Příznaky změn (neodesílaj hned na každé klepnutí) ─────────

    private void OnEditFieldChanged(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingUi) return;
        if (_selected == null) return;
        // Nastav příznak, pokud se něco liší od uložené verze
        SetDirty(IsDirtySinceLastSave());
    }

    private bool IsDirtySinceLastSave()
    {
        if (_selected == null) return false;
        if (_isNewProfile) return true;
        if (TbProfileName.Text != (_selected.ProfileName ?? "")) return true;
        if (TbGatewayUrl.Text != (_selected.GatewayUrl ?? "")) return true;
        if (TbDomain.Text != (_selected.Domain ?? "")) return true;
        // Text that fails to parse counts as 0, so the text comparison below also catches cases
        // the number alone misses. For example, "abc" against a stored 0 gives equal numbers but
        // different text, and "023161" against 23161 parses equal but is still dirty.
        if (!int.TryParse(TbFunctionId.Text, out var fid)) fid = 0;
        if (fid != _selected.FunctionId) return true;
        if (TbFunctionId.Text != _selected.FunctionId.ToString()) return true;
        if ((CbSavePassword.IsChecked ?? false) != _selected.SavePassword) return true;
        return false;
    }

    private void SetDirty(bool dirty)
    {
        _isDirty = dirty;
        if (BtnSave != null) BtnSave.IsEnabled = dirty;
    }

    // ── Enable/disable editoru ────────────────────────────────────

    private void SetEditorEnabled(bool enabled)
    {
        // Editor panel se rozbaluje/schovává podle stavu
        if (EditorPanel != null)
            EditorPanel.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        if (BtnSave != null)
        {
            BtnSave.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            // Save is clickable only when the editor is shown and there is something to save.
            BtnSave.IsEnabled = enabled && _isDirty;
        }
        if (BtnDelete != null) BtnDelete.IsEnabled = enabled;
        // Popisek vidět, když editor není aktivní
        if (LblNotConnected != null)
            LblNotConnected.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
    }

    // ── Výběr profilu v seznamu ───────────────────────────────────

    private void OnProfileSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_suppressSelectionChange) return;

        // The prompt's save or discard may change the selection, so the profile clicked is kept.
        var clicked = LbConnections.SelectedItem;
        // Při neuložených změnách se zeptej; při Storno vrať původní výběr
        if (_selected != null && _isDirty && !PromptKeepPendingChange())
        {
            // On Cancel the previous profile is reselected without re-entering this handler, and
            // the edits stay in the form.
            _suppressSelectionChange = true;
            LbConnections.SelectedItem = _selected;
            _suppressSelectionChange = false;
            return;
        }
        _suppressSelectionChange = true;
        LbConnections.SelectedItem = clicked;
        _suppressSelectionChange = false;

        // If nothing ends up selected, the editor is cleared and hidden.
        if (LbConnections.SelectedItem is ConnectionProfile p)
        {
            _selected = p;
            _isNewProfile = false;
            LoadProfile(p);
            SetEditorEnabled(true);
        }
        else
        {
            _selected = null;
            _isNewProfile = false;
            ClearEditor();
        }
    }

    // ── Přidat nový ───────────────────────────────────────────────
    private void OnAddClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // A failed save or Cancel in the prompt stops the add.
        if (!PromptKeepPendingChange()) return;   // zachovat rozpracovanu editaci

        // The suggested name counts from the current size. With 2 profiles it gets number 3.
        var p = new ConnectionProfile
        {
            ProfileName = $"Nové připojení {_config.Connections.Count + 1}",
            GatewayUrl = "https://",
            FunctionId = 23161
        };
        // The new profile is only in memory until it is saved; _isNewProfile marks it so a discard
        // can remove it again.
        _config.Connections.Add(p);

        _suppressSelectionChange = true;
        LbConnections.ItemsSource = null;
        LbConnections.ItemsSource = _config.Connections;
        LbConnections.SelectedItem = p;
        _selected = p;
        _isNewProfile = true;
        _suppressSelectionChange = false;

        LoadProfile(p);
        SetEditorEnabled(true);
        SetDirty(true);
        TbProfileName.Focus();
        TbProfileName.SelectAll();
    }

    // ── Smazat ────────────────────────────────────────────────────

    private void OnDeleteClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (LbConnections.SelectedItem is not ConnectionProfile p) return;

        var result = MessageBox.Show(
            $"Smazat připojení \"{p.ProfileName}\"?",
            "Galdemex – smazání připojení",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (result != MessageBoxResult.Yes) return;

        // The flags are cleared before the list is rebuilt, so the deleted profile leaves no
        // pending-change state for the next profile or for closing.
        _isDirty = false;
        _isNewProfile = false;
        _config.Connections.Remove(p);
        // Deletion is written to disk at once, without waiting for Save.
        ConfigManager.Save(_config);
        _selected = null;
        RefreshList();
    }

    // ── Uložit editaci → zapis hned do AppConfig a na disk ────────

    private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
    {
        _ = TrySaveSelectedProfile();
    }

    /// <summary>
    /// Returns false when validation fails, which keeps PromptKeepPendingChange callers in the
    /// editor.
    /// </summary>
    private bool TrySaveSelectedProfile()
    {
        if (_selected == null) return false;

        var name = TbProfileName.Text?.Trim() ?? "";
        var url = TbGatewayUrl.Text?.Trim() ?? "";

        // Checks run in order: name, then URL, then duplicate name. The first failure shows a
        // warning and focuses the field.
        if (string.IsNullOrEmpty(name))
        {
            MessageDialogWindow.Show(this, MessageType.Warning, "Ukládání", "Zadej název profilu.", null);
            TbProfileName.Focus();
            return false;
        }
        if (string.IsNullOrEmpty(url))
        {
            MessageDialogWindow.Show(this, MessageType.Warning, "Ukládání", "Zadej URL brány.", null);
            TbGatewayUrl.Focus();
            return false;
        }

        // Names must be unique ignoring case, leaving out the profile itself. Renaming to "Prod"
        // fails if another profile is called "prod".
        var duplicate = _config.Connections.Any(x =>
            !ReferenceEquals(x, _selected) &&
            string.Equals(x.ProfileName, name, StringComparison.OrdinalIgnoreCase));
        if (duplicate)
        {
            MessageDialogWindow.Show(this, MessageType.Warning, "Ukládání", $"Profil s názvem \"{name}\" už existuje.", null);
            TbProfileName.Focus(); TbProfileName.SelectAll();
            return false;
        }

        _selected.ProfileName = name;
        // The URL is stored trimmed but not normalized; only the connection check appends the
        // trailing slash.
        _selected.GatewayUrl = url;
        _selected.Domain = TbDomain.Text?.Trim() ?? "";
        // A non-numeric function id is saved as 0.
        _selected.FunctionId = int.TryParse(TbFunctionId.Text, out var fid) ? fid : 0;
        _selected.SavePassword = CbSavePassword.IsChecked ?? false;

        _isNewProfile = false;

        ConfigManager.Save(_config);
        _suppressSelectionChange = true;
        // Items.Refresh makes the list show a renamed profile; the reselection runs muted so it
        // does not reload the form.
        LbConnections.Items.Refresh();
        LbConnections.SelectedItem = _selected;
        _suppressSelectionChange = false;
        SetDirty(false);
        TbNotConnected.Foreground = System.Windows.Media.Brushes.Green;
        TbNotConnected.Text = "Připojení uloženo.";
        return true;
    }

    /// <summary> Přeruší rozpracované nové připojení (nezapsáno → remove z kolekce). </summary>
    private void AbandonPendingEdit()
    {
        // Only an unsaved new profile is removed. For an existing profile, discarding just drops
        // the form's edits, because they were never copied into the object.
        if (_selected != null && _isNewProfile)
        {
            _config.Connections.Remove(_selected);
            _isNewProfile = false;
            _suppressSelectionChange = true;
            LbConnections.ItemsSource = null;
            LbConnections.ItemsSource = _config.Connections;
            _suppressSelectionChange = false;
        }
        _isDirty = false;
        SetDirty(false);
    }

    /// <summary>Ptá se user dialogem na rozpracované změny; true pokud je možno pokračovat klidně.</summary>
    private bool PromptKeepPendingChange()
    {
        // With nothing selected or no unsaved change, leaving needs no prompt.
        if (_selected == null || !_isDirty) return true;

        var result = MessageBox.Show(
            $"V připojení \"{_selected.ProfileName}\" máš rozpracované neuložené změny.\n\n" +
            "Ano = Uložit a přejít jinam\nNe = Zahodit a přejít jinam\nStorno = Zůstat v editaci",
            "Galdemex – rozpracované změny",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);

        if (result == MessageBoxResult.Cancel) return false;
        // Yes continues only if the save passes validation.
        if (result == MessageBoxResult.Yes) return TrySaveSelectedProfile();

        // Rozpracovaný NOVÝ profil zahoď
        AbandonPendingEdit();
        return true;
    }

    /// <summary>
    /// Volá se při zavření okna (X křížek). Analogicky s dialogem u výběru jiného profilu —
    /// rozpracováno zachovat / zahodit / zůstat v editaci.
    /// </summary>
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Cancel or a failed save keeps the window open; this covers the close button and the X
        // alike.
        if (!PromptKeepPendingChange())
            e.Cancel = true;
    }

    /// <summary>Doplní k URL koncové lomítko.</summary>
    private string NormalizeServerUrl(string url)
    {
        var trimmed = url?.Trim() ?? "";
        // Empty or whitespace input returns an empty string, which validation then rejects.
        if (string.IsNullOrEmpty(trimmed)) return trimmed;

        // když nefinished s lomítkem, přidej ho, jinak ne
        return trimmed.EndsWith("/") ? trimmed : trimmed + "/";
    }

    /// <summary>
    /// Ověří, že URL má tvar `https://server/` bez cesty.
    /// </summary>
    private bool ValidateServerUrl(string normalized)
    {
        if (string.IsNullOrWhiteSpace(normalized)) return false;
        // Accepts http or https, a host part with no slash (a port is allowed), and exactly one
        // trailing slash. Any path fails, as does a missing slash; NormalizeServerUrl adds the
        // slash beforehand.
        return Regex.IsMatch(
            normalized,
            @"^https?://[^/]+/$",
            RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Ověří dostupnost brány a vypíše profily, které nabízí.
    /// </summary>
    private async void OnConnectCheck(object sender, System.Windows.RoutedEventArgs e)
    {
        var rawUrl = TbGatewayUrl.Text;
        var gatewayUrl = NormalizeServerUrl(rawUrl);
        // The normalized URL is written back to the box. This raises TextChanged, so it can mark
        // the profile dirty.
        if (rawUrl != gatewayUrl) TbGatewayUrl.Text = gatewayUrl;

        if (!ValidateServerUrl(gatewayUrl))
        {
            MessageDialogWindow.Show(this, MessageType.Error, "Ukládání",
                "URL brány by měla končit na /~ a odkazovat na dvě otazníky. ",
                "F12: bez | bez dvojitého otazníku k URL.");
            return;
        }

        // The button stays disabled until the finally block, so the check cannot run twice at
        // once.
        BtnConnectCheck.IsEnabled = false;
        TbNotConnected.Foreground = (Brush)FindResource("ThemeTextSecondaryBrush");
        TbNotConnected.Text = "Ověřuji dostupnost brány";

        try
        {
            // The connection and the profile enumeration run on a thread-pool thread, keeping the
            // UI responsive. The lambda uses the captured gatewayUrl rather than the text box,
            // because WPF controls cannot be read off the UI thread.
            var (entries, currentUrl) = await Task.Run(() =>
            {
                var cs = ServiceGateConnector.Create(new Uri(gatewayUrl));
                var opts = cs.DbProfiles.Select(p => p.ProfileName).ToList();

                // When the connector reports no current application server, the gateway URL itself
                // is used.
                var currentServerUrl = cs.CurrentApplicationServerUrl != null
                    ? NormalizeServerUrl(cs.CurrentApplicationServerUrl.AbsoluteUri)
                    : gatewayUrl;

                // The URLs are compared without trailing slashes and ignoring case. Only when they
                // differ does the header show the server URL; otherwise it is a placeholder line.
                var header = !string.Equals(currentServerUrl.TrimEnd('/'), gatewayUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    ? $"Rozdíl:   {currentServerUrl}"
                    : "______";

                // The second tuple item is the header text, which is deconstructed as currentUrl.
                return (opts, header);
            });

            var sb = new StringBuilder();
            sb.AppendLine("✓ Připojení bylo navázáno.");
            sb.AppendLine($"Odpojení anootovaný URL: {currentUrl}");
            sb.AppendLine();
            sb.AppendLine("Třílogie:");
            sb.AppendLine($"Nalezeno {entries.Count} profilů:");
            foreach (var opt in entries)
                sb.AppendLine($"  • {opt}");

            MessageDialogWindow.Show(this, MessageType.Info, "Ověření dostupnosti brány", "Připojení bylo navázáno.",  sb.ToString().TrimEnd());
        }
        catch (Exception ex)
        {
            // Exceptions from inside Task.Run resurface at the await and end up here.
            var sb = new StringBuilder();
            sb.AppendLine($"Typ výjimky: {ex.GetType().Name}");
            sb.AppendLine($"Zpráva: {ex.Message}");
            sb.AppendLine();
            // Walks the whole InnerException chain, one line per level.
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.AppendLine($"Vnitřní: {inner.GetType().Name} — {inner.Message}");
            }
            if (!string.IsNullOrWhiteSpace(ex.StackTrace))
            {
                sb.AppendLine();
                sb.AppendLine("StackTrace (zkráceno):");
                // Shows at most the first 10 non-empty stack trace lines and adds an "at " prefix
                // where it is missing.
                foreach (var ln in ex.StackTrace.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Take(10))
                {
                    var line = ln.Trim();
                    sb.AppendLine(line.StartsWith("at ") ? line : $"at {line}");
                }
            }

            MessageDialogWindow.Show(this, MessageType.Error, "Chyba při ověření", "Nezdařilo se ověřit dostupnost brány.", sb.ToString().TrimEnd());
        }
        finally
        {
            // Runs on success and on failure, re-enabling the button and clearing the status text.
            BtnConnectCheck.IsEnabled = true;
            TbNotConnected.Text = "";
        }
    }

    // ── Zavřít okno ───────────────────────────────────────────────

    private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // Close raises Closing, so OnWindowClosing handles unsaved changes here too.
        Close();   // Closing-Handler se pak zeptá na neuloženo
    }
}
