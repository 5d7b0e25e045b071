/*
 * A status-bar menu that mirrors the window's appearance settings and reports each choice through
 * events. Configure sets the test-database flag and the state. UpdateLocalState lets the owner
 * resync the state later without touching that flag. Opening the menu rebuilds the mode, colour
 * and scale items from the private fields. Each click updates its field before raising its event,
 * so the next opening marks the new choice even if the owner never calls back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Galdemex.Windows;

/// <summary>
/// Status bar button with a menu for the theme mode, seed colour, density and scale of a session
/// window. It only reports the choices; the window applies and saves them.
/// </summary>
public partial class ThemeSwitcher : UserControl
{
    /// <summary>
    /// Picks the test or normal palette each time the colour items are built.
    /// </summary>
    private bool _isTestDatabase;
    private AppThemeMode _mode;
    private string _seedHex = "";
    private bool _compact;
    private double _scale = ScaleManager.DefaultScale;

    public event Action<AppThemeMode>? ThemeModeSelected;
    public event Action<string>? SeedColorSelected;
    public event Action<bool>? DensitySelected;
    public event Action<double>? ScaleSelected;

    public ThemeSwitcher()
    {
        InitializeComponent();
    }

    public void Configure(bool isTestDatabase, AppThemeMode mode, string seedHex, bool compact, double scale)
    {
        _isTestDatabase = isTestDatabase;
        UpdateLocalState(mode, seedHex, compact, scale);
    }

    public void UpdateLocalState(AppThemeMode mode, string seedHex, bool compact, double scale)
    {
        _mode = mode;
        _seedHex = seedHex;
        _compact = compact;
        _scale = scale;
    }

    private void BtnAppearance_Click(object sender, RoutedEventArgs e)
    {
        AppearanceMenu.PlacementTarget = BtnAppearance;
        AppearanceMenu.Placement = PlacementMode.Top;
        AppearanceMenu.IsOpen = true;
    }

    /// <summary>The items are rebuilt on every opening, so the marks follow the current state.</summary>
    private void AppearanceMenu_Opened(object sender, RoutedEventArgs e)
    {
        MiModes.Items.Clear();
        foreach (var mode in Enum.GetValues<AppThemeMode>())
        {
            // foreach gives each pass its own variable, so each item's handler reports its own
            // mode.
            var item = new MenuItem { Header = mode.ToString(), IsChecked = mode == _mode };
            item.Click += (s, args) =>
            {
                _mode = mode;
                ThemeModeSelected?.Invoke(mode);
            };
            MiModes.Items.Add(item);
        }

        MiColors.Items.Clear();
        // Transparent is the fallback for text that does not parse, both here and for each palette
        // entry.
        var current = AppTheme.ParseColor(_seedHex, Colors.Transparent);
        foreach (var (name, hex) in _isTestDatabase ? AppTheme.TestPalette : AppTheme.NormalPalette)
        {
            var item = new MenuItem
            {
                Header = name,
                Icon = new Rectangle { Width = 12, Height = 12, Fill = AppTheme.Brush(AppTheme.ParseColor(hex, Colors.Transparent)) },
                // Compared as colours, so #RRGGBB and #AARRGGBB spellings of one colour match.
                IsChecked = AppTheme.ParseColor(hex, Colors.Transparent) == current,
            };
            item.Click += (s, args) =>
            {
                _seedHex = hex;
                SeedColorSelected?.Invoke(hex);
            };
            MiColors.Items.Add(item);
        }

        MiCompact.IsChecked = _compact;

        MiScales.Items.Clear();
        foreach (var scale in GetScales())
        {
            // Shows whole percent, e.g. 1.25 becomes "125 %"; the 0.001 tolerance absorbs
            // floating-point error against the stored scale.
            var item = new MenuItem { Header = $"{scale * 100:0} %", IsChecked = Math.Abs(scale - _scale) < 0.001 };
            item.Click += (s, args) =>
            {
                _scale = scale;
                ScaleSelected?.Invoke(scale);
            };
            MiScales.Items.Add(item);
        }
    }

    private void MiCompact_Click(object sender, RoutedEventArgs e)
    {
        // Flipped before the event, so handlers receive the new density.
        _compact = !_compact;
        DensitySelected?.Invoke(_compact);
    }

    /// <summary>
    /// MinScale, then every multiple of Step up to MaxScale, so 100 % is among the choices.
    /// </summary>
    private static List<double> GetScales()
    {
        // For example, with MinScale 0.8 and Step 0.25, the loop starts at i = Floor(3.2) + 1 = 4.
        // The list is then 0.8, 1.0, 1.25 and so on.
        var scales = new List<double> { ScaleManager.MinScale };
        // The 0.001 slack keeps MaxScale itself when i * Step lands just above it.
        for (int i = (int)Math.Floor(ScaleManager.MinScale / ScaleManager.Step) + 1; i * ScaleManager.Step <= ScaleManager.MaxScale + 0.001; i++)
        {
            double scale = Math.Round(i * ScaleManager.Step, 2);
            // Skips a value that is not above the last one, so a MinScale that is already a
            // multiple of Step is not listed twice.
            if (scale > scales[^1]) scales.Add(scale);
        }
        return scales;
    }
}
