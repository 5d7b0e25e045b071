/*
 * Builds a WPF color theme from one seed color and publishes it as named brushes. UpdateResources
 * parses the seed, falling back to DefaultBlue. It records the seed in CurrentSeedHex and
 * CurrentSeedColor, then writes frozen SolidColorBrush values into a ResourceDictionary under
 * fixed keys. Each color comes from a ColorsGen method, which mixes a fixed light or dark base
 * with the seed through BlendARGB. AdaptTextColor adjusts an arbitrary foreground color for
 * readability on light or dark surfaces. The class also holds the named seed palettes, test-seed
 * and test-database checks, and an attached IsInvalid property.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Galdemex.Windows;

/// <summary>
/// Centralized theme tokens for Galdemex Windows.
/// 
/// The whole palette (window, toolbar, inputs, buttons, tables, status bar) is derived
/// from a single seed color and published as frozen brushes into a resource dictionary.
/// </summary>
public static class AppTheme
{
    // --- SEED COLORS ---
    public const string DefaultBlue   = "#2196F3";
    public const string DefaultGreen  = "#4CAF50";
    public const string DefaultTeal   = "#009688";
    public const string DefaultPurple = "#6200EE";
    public const string TestRed    = "#F44336";
    public const string TestPink   = "#E91E63";
    public const string TestOrange = "#FF9800";
    /// <summary>
    /// These aliases point at the same strings as the named constants, so changing DefaultBlue or
    /// TestPink also changes them.
    /// </summary>
    public const string SeedBlueString = DefaultBlue;
    public const string SeedRoseString = TestPink;
    public const string DefaultSeedHex = DefaultBlue;
    public const string TestSeedHex = TestPink;
        
    /// <summary>
    /// Returns true when the name contains the marker text in any letter case; a null name gives
    /// false.
    /// </summary>
    public static bool IsTestDatabase(string? dbName)
    {
        return dbName?.Contains("GALDEMEX_TEST", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    /// <summary>
    /// Only exact matches against the three test constants count, compared ignoring case. The input
    /// is not trimmed and no # is added, so "#f44336" matches but "F44336" and " #F44336" do not.
    /// </summary>
    public static bool IsTestSeed(string? hex)
    {
        if (string.IsNullOrEmpty(hex)) return false;
        return hex.Equals(TestRed, StringComparison.OrdinalIgnoreCase) ||
               hex.Equals(TestPink, StringComparison.OrdinalIgnoreCase) ||
               hex.Equals(TestOrange, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Starts as DefaultBlue and changes only inside UpdateResources through the private setter.
    /// </summary>
    private static string _currentSeedHex = DefaultBlue;
    public static string CurrentSeedHex 
    { 
        get => _currentSeedHex; 
        private set => _currentSeedHex = value; 
    }

    /// <summary>
    /// Parsed once at type initialization so that it agrees with the initial CurrentSeedHex before
    /// any UpdateResources call.
    /// </summary>
    private static Color _currentSeedColor = (Color)ColorConverter.ConvertFromString(DefaultBlue);
    public static Color CurrentSeedColor 
    { 
        get => _currentSeedColor; 
        private set => _currentSeedColor = value; 
    }
        
    // Attached flag marking a control as invalid; changes trigger a re-render
    public static readonly System.Windows.DependencyProperty IsInvalidProperty =
        System.Windows.DependencyProperty.RegisterAttached("IsInvalid", typeof(bool), typeof(AppTheme), 
            new System.Windows.FrameworkPropertyMetadata(false, 
            System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// XAML only finds an attached property through the Get/Set accessor pair named after it, so
    /// these two methods must keep these names and signatures.
    /// </summary>
    public static bool GetIsInvalid(System.Windows.DependencyObject obj) => (bool)obj.GetValue(IsInvalidProperty);
    public static void SetIsInvalid(System.Windows.DependencyObject obj, bool value) => obj.SetValue(IsInvalidProperty, value);

    /// <summary>
    /// Robustly parses a hex color string (supporting #RRGGBB or #AARRGGBB).
    /// </summary>
    public static Color ParseColor(string? hex, Color fallback)
    {
        // Null, empty or whitespace-only input returns the fallback without any parse attempt.
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        hex = hex.Trim();
        
        // Native WPF parser handles standard formats natively
        try 
        { 
            // ColorConverter throws on text it cannot read, and that exception sends control to
            // the retry below.
            return (Color)ColorConverter.ConvertFromString(hex);
        }
        catch
        {
            // Attempt prepending # if missing, handling the "AARRGGBB" legacy formats
            try
            {
                // A string without a leading # gets one on the retry, so "2196F3" is tried as
                // "#2196F3". If the string already began with #, the retry repeats the same parse,
                // fails again, and returns the fallback.
                if (!hex.StartsWith("#")) hex = "#" + hex;
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch { return fallback; }
        }
    }

    // --- COLOR UTILITIES ---

    public static Color BlendARGB(Color c1, Color c2, float ratio)
    {
        // Linear mix per channel, alpha included: ratio 0 gives c1 and ratio 1 gives c2. Ratios
        // outside 0..1 extrapolate, and Clamp holds each channel to 0..255. The byte cast
        // truncates. Example: #FAFAFA mixed with #2196F3 at 0.08 gives R = 250*0.92 + 33*0.08 =
        // 232.64, stored as 232.
        float inverseRatio = 1f - ratio;
        byte a = (byte)System.Math.Clamp(c1.A * inverseRatio + c2.A * ratio, 0f, 255f);
        byte r = (byte)System.Math.Clamp(c1.R * inverseRatio + c2.R * ratio, 0f, 255f);
        byte g = (byte)System.Math.Clamp(c1.G * inverseRatio + c2.G * ratio, 0f, 255f);
        byte b = (byte)System.Math.Clamp(c1.B * inverseRatio + c2.B * ratio, 0f, 255f);
        return Color.FromArgb(a, r, g, b);
    }

    /// <summary>
    /// Moves every channel, alpha too, toward white. Amount 0.6 turns grey 89 into 89*0.4 + 255*0.6
    /// = 188.6, stored as 188.
    /// </summary>
    public static Color Lighten(Color color, float amount)
    {
        return BlendARGB(color, Colors.White, amount);
    }

    /// <summary>
    /// Moves every channel toward black. Alpha moves toward 255, because black here is opaque.
    /// </summary>
    public static Color Darken(Color color, float amount)
    {
        return BlendARGB(color, Colors.Black, amount);
    }

    /// <summary>
    /// Semantic + contrast-aware text adaptation.
    /// Returns a foreground color calibrated for readability on the given surface.
    /// Preserves semantic colors (red/green/orange) and keeps near-grayscale values neutral.
    /// </summary>
    public static Color AdaptTextColor(Color color, bool isDark)
    {
        // Treat transparent glyph as theme primary.
        if (color.A == 0) return ColorsGen.TextPrimary(isDark);

        // Perceived brightness from weighted RGB, scaled to 0..1; alpha is ignored.
        double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0;
        // Channel spread tells us if the color carries semantic meaning (red/green/blue/accent).
        // Only near-grayscale colors are safe to flip via the neutral primary; everything else
        // gets a local lighten/darken so the semantic hue is preserved.
        int chanMax = System.Math.Max(color.R, System.Math.Max(color.G, color.B));
        int chanMin = System.Math.Min(color.R, System.Math.Min(color.G, color.B));
        // A spread of at most 18 between the strongest and weakest channel counts as grey. #F44336
        // has a spread of 244 - 54 = 190, so it keeps its hue.
        bool grayscaleLike = (chanMax - chanMin) <= 18;

        // On a dark surface, colors with luminance from 0.55 upward, and light greys, come back
        // unchanged from the final return.
        if (isDark)
        {
            // Dark mode: replace near-black pure black grayscale with Primary (White).
            if (grayscaleLike && luminance < 0.18) return ColorsGen.TextPrimary(true);
            // Dark glyph that will disappear on dark surfaces → lighten it.
            // Threshold raised so grayscale mid-tones (e.g. #595959) also get enough lift.
            if (luminance < 0.55)
            {
                // Example: #595959 has luminance about 0.35 and counts as grey, so it is lightened
                // by 0.6 to #BCBCBC.
                if (grayscaleLike)
                    return Lighten(color, 0.6f);
                // The lift grows as the color gets darker: 0.25 at luminance 0.55, up to 0.80 at
                // luminance 0. #F44336 has luminance about 0.4645, so the boost is
                // (0.0855/0.55)*0.55 + 0.25 = 0.3355.
                float boost = (float)(((0.55 - luminance) / 0.55) * 0.55f + 0.25);
                return BlendARGB(color, Colors.White, System.Math.Clamp(boost, 0f, 0.85f));
            }
        }
        else
        {
            // Light mode: replace near-white pure white grayscale with Primary (Black).
            if (grayscaleLike && luminance > 0.82) return ColorsGen.TextPrimary(false);
            // Light-on-light glyph that will disappear on white → darken it.
            if (luminance > 0.5)
            {
                // Light-mode counterpart: greys between 0.5 and 0.82 luminance are halved toward
                // black.
                if (grayscaleLike)
                    return Darken(color, 0.5f);
                // The darkening grows from 0.25 at luminance 0.5 to 0.75 at luminance 1. A color
                // like (255,200,0) has luminance about 0.759, so it gets a boost of about 0.509.
                // Clamp caps any result at 0.85.
                float boost = (float)(((luminance - 0.5) / 0.5) * 0.5 + 0.25);
                return BlendARGB(color, Colors.Black, System.Math.Clamp(boost, 0f, 0.85f));
            }
        }
        // Reached for dark text on a light surface and for light text on a dark surface, which
        // already contrast.
        return color;
    }

    public static void UpdateResources(bool isDark, string? seedHex)
    {
        // When no WPF Application exists, the call does nothing and the current seed properties
        // stay as they were.
        if (Application.Current != null)
        {
            UpdateResources(Application.Current.Resources, isDark, seedHex);
        }
    }

    public static void UpdateResources(ResourceDictionary? res, bool isDark, string? seedHex)
    {
        // A null dictionary leaves CurrentSeedHex and CurrentSeedColor unchanged.
        if (res == null) return;

        // The inner parse of DefaultBlue supplies the fallback, and Colors.Blue is the last resort
        // if even that fails.
        Color seed = ParseColor(seedHex, ParseColor(DefaultBlue, Colors.Blue));
        
        // The raw argument is stored even when it was null or unparsable, so CurrentSeedHex can
        // differ from the hex of CurrentSeedColor, which holds the parsed or fallback color.
        CurrentSeedHex = seedHex;
        CurrentSeedColor = seed;

        // Every call replaces each key with a new frozen brush. Elements that bind with
        // DynamicResource pick up the new values, while StaticResource lookups keep the old brush.
        res["SeedColor"] = Brush(seed);
        // Stored as a Color value, not a brush, for consumers that need the raw color.
        res["SeedColorValue"] = seed;
        res["WindowBackground"] = Brush(ColorsGen.WindowBackground(isDark, seed));
        res["WindowForeground"] = Brush(ColorsGen.TextPrimary(isDark));
        res["SurfaceBackground"] = Brush(ColorsGen.SurfaceBackground(isDark, seed));
        // Same color as SurfaceBackground, but stored as a separate brush instance under a second
        // key.
        res["AppSurfaceBrush"] = Brush(ColorsGen.SurfaceBackground(isDark, seed));
        res["SurfaceBorder"] = Brush(ColorsGen.SurfaceBorder(isDark, seed));
        res["DropdownBackground"] = Brush(ColorsGen.DropdownBackground(isDark, seed));
        res["ToolbarBackground"] = Brush(ColorsGen.ToolbarBackground(isDark, seed));
        // Fixed white in both modes, since the toolbar background is always seed-tinted.
        res["ToolbarForeground"] = Brush(Colors.White);
        res["StatusBarBackground"] = Brush(ColorsGen.StatusBarBackground(isDark, seed));
        res["StatusBarBorder"] = Brush(ColorsGen.StatusBarBorder(isDark, seed));
        res["StatusBarForeground"] = Brush(ColorsGen.StatusBarForeground(isDark));
        res["PrimaryText"] = Brush(ColorsGen.TextPrimary(isDark));
        res["SecondaryText"] = Brush(ColorsGen.TextSecondary(isDark));
        res["TertiaryText"] = Brush(ColorsGen.TextTertiary(isDark));
        res["HintText"] = Brush(ColorsGen.TextHint(isDark, seed));
        res["AccentText"] = Brush(ColorsGen.TextAccent(isDark, seed));
        res["ResultText"] = Brush(ColorsGen.TextHeader(isDark, seed));

        res["FormInputBackground"] = Brush(ColorsGen.InputBackgroundNormal(isDark));
        res["FormInputBackgroundFocus"] = Brush(ColorsGen.InputBackgroundFocus(isDark));
        res["FormInputForeground"] = Brush(ColorsGen.TextPrimary(isDark));
        res["FormInputBorder"] = Brush(ColorsGen.InputBorder(isDark));
        res["FormInputBorderFocus"] = Brush(ColorsGen.InputBorderFocus(isDark, seed));
        res["FormInputBorderLogin"] = Brush(ColorsGen.LoginInputBorder(isDark, seed));

        // Buttons and Toolbar provide high contrast 'Primary' buttons regardless of theme brightness
        res["FormButtonBackground"] = Brush(ColorsGen.ButtonBackgroundNormal(isDark, seed));
        res["FormButtonForeground"] = Brush(ColorsGen.TextPrimary(isDark)); 
        res["FormButtonBorder"] = Brush(ColorsGen.ButtonBorder(isDark, seed));
        res["FormButtonFocusBackground"] = Brush(ColorsGen.ButtonBackgroundFocus(isDark, seed));
        // Light mode uses the seed itself; dark mode uses the dark toolbar blend, which is 30%
        // seed over #1E1E1E.
        res["FormButtonPrimaryBackground"] = Brush(isDark ? ColorsGen.ToolbarBackground(true, seed) : seed);
        res["FormButtonPrimaryForeground"] = Brush(Colors.White);
        res["FormButtonPrimaryBorder"] = Brush(ColorsGen.ButtonBorder(isDark, seed));

        res["FormControlActive"] = Brush(ColorsGen.ControlActive(isDark, seed));
        res["FormControlInactive"] = Brush(ColorsGen.ControlInactive(isDark));
        res["FormCheckBoxCheckMark"] = Brush(ColorsGen.CheckBoxCheckMark(isDark));
        res["FormCheckBoxCheckedBorder"] = Brush(ColorsGen.CheckBoxCheckedBorder(isDark));
        res["FormCheckBoxCheckedBackground"] = Brush(ColorsGen.CheckBoxCheckedBackground(isDark));

        res["FormTabBorder"] = Brush(ColorsGen.TabBorder(isDark, seed));
        res["FormTabBackgroundActive"] = Brush(ColorsGen.TabBackgroundActive(isDark));
        res["FormTabBackgroundInactive"] = Brush(ColorsGen.TabBackgroundInactive(isDark, seed));
        // These two entries reuse the inactive-tab and focused-button colors under keys returned
        // by a.dq.
        res[a.dq.bbx()] = Brush(ColorsGen.TabBackgroundInactive(isDark, seed));
        res[a.dq.bcd()] = Brush(ColorsGen.ButtonBackgroundFocus(isDark, seed));

        res["FormTableBackground"] = Brush(ColorsGen.TableBackground(isDark));
        res["FormTableRowAlt"] = Brush(ColorsGen.TableRowAlt(isDark));
        res["FormTableHeaderBackground"] = Brush(ColorsGen.TableHeaderBackground(isDark, seed));
        res["FormTableHeaderForeground"] = Brush(ColorsGen.TableHeaderForeground(isDark));
        res["FormTableGridLines"] = Brush(ColorsGen.TableGridLines(isDark, seed));
        // The light branch turns Colors.White into its #AARRGGBB text and parses it back, so the
        // result is white.
        res["FormTableCellHighlight"] = Brush(isDark ? ParseColor("#1E1E1E", Colors.Black) : ParseColor(Colors.White.ToString(), Colors.White));
        res["FormTableFocus"] = Brush(ColorsGen.TableFocus(isDark, seed));
        res["FormCellPrimaryText"] = Brush(ColorsGen.TextPrimary(isDark));
        res["FormCellSecondaryText"] = Brush(ColorsGen.TextSecondary(isDark));

        res["FormTableSelected"] = Brush(ColorsGen.TableSelected(isDark, seed));
        res["FormTableSelectedFocus"] = Brush(ColorsGen.TableSelectedFocus(isDark, seed));
        res["FormTableSelectedText"] = Brush(ColorsGen.TableSelectedText(isDark));
        
        // The dark-mode match colors carry partial alpha, so the row color underneath shows
        // through. The light-mode colors are opaque.
        res["FormSearchMatch"] = Brush(isDark ? ParseColor("#332C2C2C", Colors.Black) : ParseColor("#FFF2FAFC", Colors.White));
        res["FormSearchCurrentMatch"] = Brush(isDark ? ParseColor("#4D362F2F", Colors.Black) : ParseColor("#FFC9EBF3", Colors.White));
        // The ColorsGen color is written out with Color.ToString as #AARRGGBB and parsed back. The
        // fallback only applies if that round trip fails to parse.
        res["FormSearchIrrelevant"] = Brush(isDark ? ParseColor(ColorsGen.ButtonBackgroundNormal(true, seed).ToString(), Colors.Black) : ParseColor(ColorsGen.ButtonBackgroundNormal(false, seed).ToString(), Colors.LightGray));
        res["FormSearchSelected"] = Brush(isDark ? ParseColor(ColorsGen.ButtonBackgroundFocus(true, seed).ToString(), Colors.Yellow) : ParseColor(ColorsGen.ButtonBackgroundFocus(false, seed).ToString(), Colors.Brown));
    }

    // --- SEEDED PALETTE (Normal) ---
    public static readonly (string Name, string Hex)[] NormalPalette =
    {
        ("Blue",   DefaultBlue),
        ("Green",  DefaultGreen),
        ("Teal",   DefaultTeal),
        ("Purple", DefaultPurple)
    };

    // --- TEST SEED PALETTE (Bold Reds, Pinks, and Oranges) ---
    public static readonly (string Name, string Hex)[] TestPalette =
    {
        ("Red",    TestRed),
        ("Pink",   TestPink),
        ("Orange", TestOrange)
    };

    /// <summary>
    /// The same array instance as NormalPalette, not a copy. readonly fixes the reference, but the
    /// elements can still be replaced.
    /// </summary>
    public static readonly (string Name, string Hex)[] Palette = NormalPalette;

    // --- CENTRALIZED COLOR APPLICATION ---

    internal static SolidColorBrush Brush(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }

    /// <summary>
    /// Every method returns a new Color computed only from its arguments, with no shared state, so
    /// calls can come in any order.
    /// </summary>
    public static class ColorsGen
    {
        public static Color WindowBackground(bool isDark, Color seed)
        {
            // With the default blue seed this gives #E8F2F9, a near-white with an 8% seed tint.
            if (!isDark) return BlendARGB(ParseColor("#FAFAFA", Colors.White), seed, 0.08f);
            return BlendARGB(ParseColor("#121212", Colors.Black), seed, 0.08f);
        }

        public static Color ToolbarBackground(bool isDark, Color seed)
        {
            // In light mode, we blend the seed with a bit of black to create a "primary" look
            if (!isDark) return BlendARGB(seed, Colors.Black, 0.1f);
            // Dark mode leans on the seed more heavily, 30%, than the other dark surfaces so the
            // toolbar still reads as the seed color.
            return BlendARGB(ParseColor("#1E1E1E", Colors.Black), seed, 0.3f);
        }

        public static Color SurfaceBackground(bool isDark, Color seed)
        {
            // Light surfaces stay pure white; only dark surfaces take the 8% seed tint.
            if (!isDark) return Colors.White;
            return BlendARGB(ParseColor("#1E1E1E", Colors.Black), seed, 0.08f);
        }

        public static Color SurfaceBorder(bool isDark, Color seed)
        {
            if (!isDark) return BlendARGB(ParseColor("#D0D0D0", Colors.Gray), seed, 0.1f);
            return BlendARGB(ParseColor("#2C2C2C", Colors.Black), seed, 0.15f);
        }

        public static Color DropdownBackground(bool isDark, Color seed)
        {
            if (!isDark) return BlendARGB(ParseColor("#F5F5F5", Colors.White), seed, 0.08f);
            return BlendARGB(ParseColor("#1E1E1E", Colors.Black), seed, 0.08f);
        }

        /// <summary>
        /// Fixed greys with no seed influence. AdaptTextColor also returns these for transparent
        /// and extreme grey inputs.
        /// </summary>
        public static Color TextPrimary(bool isDark) => isDark ? ParseColor("#E0E0E0", Colors.White) : ParseColor("#212121", Colors.Black);
        public static Color TextSecondary(bool isDark) => isDark ? ParseColor("#A0A0A0", Colors.LightGray) : ParseColor("#757575", Colors.Gray);
        public static Color TextTertiary(bool isDark) => isDark ? ParseColor("#888888", Colors.Gray) : ParseColor("#9E9E9E", Colors.Gray);
        
        public static Color TextHint(bool isDark, Color seed)
        {
            // Hints should be derived from the seed but stay muted/faint
            return BlendARGB(isDark ? ParseColor("#666666", Colors.Gray) : ParseColor("#BDBDBD", Colors.Gray), seed, 0.35f);
        }
        
        public static Color TextAccent(bool isDark, Color seed)
        {
            // In light mode the accent is the raw seed; in dark mode it is lifted 40% toward
            // white.
            return isDark ? BlendARGB(seed, Colors.White, 0.4f) : seed;
        }

        public static Color TextHeader(bool isDark, Color seed)
        {
            // Table/Header titles match the Seed color to maintain brand unity
            return isDark ? BlendARGB(seed, Colors.White, 0.1f) : BlendARGB(seed, Colors.Black, 0.2f);
        }

        public static Color ButtonBackgroundNormal(bool isDark, Color seed)
        {
            // Seed share rises from 18% for a normal button to 60% for a focused one in light
            // mode.
            if (!isDark) return BlendARGB(Colors.White, seed, 0.18f);
            return BlendARGB(ParseColor("#1E1E1E", Colors.Black), seed, 0.15f);
        }

        public static Color ButtonBackgroundFocus(bool isDark, Color seed)
        {
            if (!isDark) return BlendARGB(Colors.White, seed, 0.6f);
            // Mixes from black, not from #1E1E1E, so focused dark buttons carry 70% of the seed.
            return BlendARGB(Colors.Black, seed, 0.7f);
        }

        public static Color ButtonBorder(bool isDark, Color seed)
        {
            // Dark mode lightens the seed 30% so borders stay visible on dark fills.
            return isDark ? Lighten(seed, 0.3f) : seed;
        }

        public static Color InputBackgroundNormal(bool isDark) => isDark ? ParseColor("#1E1E1E", Colors.Black) : ParseColor("#FAFAFA", Colors.White);
        public static Color InputBackgroundFocus(bool isDark) => isDark ? Colors.Black : Colors.White;
        public static Color InputBorder(bool isDark, Color? seed = null) => isDark ? ParseColor("#A0A0A0", Colors.DarkGray) : ParseColor("#666666", Colors.Gray);
        /// <summary>
        /// Seed share is 40% over the dark grey and 50% over the light grey.
        /// </summary>
        public static Color LoginInputBorder(bool isDark, Color seed) => isDark ? BlendARGB(ParseColor("#A0A0A0", Colors.DarkGray), seed, 0.4f) : BlendARGB(ParseColor("#666666", Colors.Gray), seed, 0.5f);
        
        public static Color InputBorderFocus(bool isDark, Color? seed = null) => isDark ? ParseColor("#ADD8E6", Colors.LightGray) : ParseColor("#424242", Colors.Black);
        
        public static Color ControlActive(bool isDark, Color seed) 
        {
            // FormControlActive is used for Toggle Switches, CheckBoxes, and Focus Accents.
            if (!isDark) return seed; 
            // On dark surfaces the active accent is the seed darkened by 20%.
            return BlendARGB(seed, Colors.Black, 0.2f);
        }

        public static Color ControlInactive(bool isDark) => isDark ? ParseColor("#424242", Colors.DarkGray) : ParseColor("#BDBDBD", Colors.Gray);
        public static Color CheckBoxCheckMark(bool isDark) => isDark ? Colors.White : Colors.Black;
        public static Color CheckBoxCheckedBorder(bool isDark) => isDark ? Colors.White : Colors.Black;
        /// <summary>
        /// The checked box inverts the surface: a black fill with white mark and border in dark
        /// mode, and the reverse in light mode.
        /// </summary>
        public static Color CheckBoxCheckedBackground(bool isDark) => isDark ? Colors.Black : Colors.White;

        public static Color StatusBarBackground(bool isDark, Color seed)
        {
            if (!isDark) return BlendARGB(ParseColor("#EEEEEE", Colors.LightGray), seed, 0.08f);
            // Status bar bases sit just off the window bases, #181818 and #EEEEEE, each with an 8%
            // seed tint.
            return BlendARGB(ParseColor("#181818", Colors.Black), seed, 0.08f);
        }

        public static Color StatusBarBorder(bool isDark, Color seed)
        {
            if (!isDark) return BlendARGB(ParseColor("#E0E0E0", Colors.Gray), seed, 0.15f);
            return BlendARGB(ParseColor("#2C2C2C", Colors.Black), seed, 0.15f);
        }

        public static Color StatusBarForeground(bool isDark) => isDark ? ParseColor("#ADD8E6", Colors.LightGray) : ParseColor("#BDBDBD", Colors.DarkGray);

        public static Color FormBaseBackground(bool isDark) => isDark ? ParseColor("#121212", Colors.Black) : ParseColor("#FAFAFA", Colors.White);
        
        /// <summary>
        /// Dark mode moves the base 10% toward white: #121212 becomes #292929. Light mode moves
        /// #FAFAFA 10% toward black, to #E1E1E1.
        /// </summary>
        public static Color TableBackground(bool isDark) => isDark ? BlendARGB(FormBaseBackground(true), Colors.White, 0.1f) : BlendARGB(FormBaseBackground(false), Colors.Black, 0.1f);
        public static Color TableRowAlt(bool isDark) => FormBaseBackground(isDark);
        /// <summary>
        /// Table headers, grid lines and inactive tabs reuse the button colors, so they follow the
        /// same seed mix.
        /// </summary>
        public static Color TableHeaderBackground(bool isDark, Color seed) => ButtonBackgroundNormal(isDark, seed);
        public static Color TableHeaderForeground(bool isDark) => TextPrimary(isDark);
        public static Color TableGridLines(bool isDark, Color seed) => ButtonBorder(isDark, seed);
        
        public static Color TableFocus(bool isDark, Color seed, Color? baseColor = null)
        {
            Color accent = ControlActive(isDark, seed);
            // Callers can tint a different base color; otherwise TableBackground is used. The
            // active accent then covers 23.5% of it.
            Color baseC = baseColor ?? TableBackground(isDark);
            return BlendARGB(baseC, accent, 0.235f); 
        }

        public static Color TableSelected(bool isDark, Color seed)
        {
            Color accent = ControlActive(isDark, seed);
            // In light mode, we use a solid-like tint instead of high transparency 
            // to ensure dark text remains readable on highlighted rows.
            if (!isDark) return BlendARGB(accent, Colors.Black, 0.15f); 
            return accent;
        }

        public static Color TableSelectedFocus(bool isDark, Color seed)
        {
            // Built on TableSelected, so the two darkenings stack in light mode. Each RGB channel
            // ends near 0.85 × 0.8 = 0.68 of the accent, apart from truncation.
            Color norm = TableSelected(isDark, seed);
            if (isDark) return BlendARGB(norm, Colors.White, 0.2f);
            return BlendARGB(norm, Colors.Black, 0.2f); // High Contrast: Deeper focus in light mode
        }

        /// <summary>
        /// Text on selected rows is black in dark mode and white in light mode.
        /// </summary>
        public static Color TableSelectedText(bool isDark) => isDark ? Colors.Black : Colors.White;

        public static Color TabBorder(bool isDark, Color seed) => isDark ? BlendARGB(seed, Colors.White, 0.4f) : seed;
        /// <summary>
        /// Transparent in both modes, so the active tab shows whatever lies behind it.
        /// </summary>
        public static Color TabBackgroundActive(bool isDark) => Colors.Transparent;
        public static Color TabBackgroundInactive(bool isDark, Color seed) => ButtonBackgroundNormal(isDark, seed);
    }
}
