/*
 * Holds app-wide sizing, typography and colour settings as static properties that layout code
 * reads when it builds or sizes controls. SetCompactMode switches a group of height, spacing,
 * padding and font values between a compact set and a roomier set. The static constructor applies
 * the compact set before any member is first read. Derived members such as VerticalGap, RowMargin
 * and the min-height helpers are computed on each read, so they follow a mode switch, while values
 * already copied elsewhere do not. No change notification is raised.
 */
using System.Windows;
using System.Windows.Media;

namespace Galdemex.Windows.DynamicUI
{
    public static class UiDimensions
    {
        /// <summary>
        /// Reflects only the last SetCompactMode call. Setting the individual properties afterwards
        /// does not change it.
        /// </summary>
        public static bool IsCompactMode { get; private set; } = true;

        #region Temel Tipografi & Geometri
        public static double TextSizeSp { get; set; } = 14;
        public static double CornerRadiusDp { get; set; } = 6;
        public static double ButtonCornerRadiusDp { get; set; } = 6;
        public static double InputCornerRadiusDp { get; set; } = 0; // 0 -> Box, >0 -> Rounded
        
        /// <summary>
        /// Built on each read from the current values. StandardCornerRadius uses
        /// ButtonCornerRadiusDp.
        /// </summary>
        public static CornerRadius StandardCornerRadius => new(ButtonCornerRadiusDp);
        public static CornerRadius InputCornerRadius => new(InputCornerRadiusDp);
        
        public static double BorderWidthNormalDp { get; set; } = 1;
        public static double BorderWidthFocusDp { get; set; } = 2.0;
        #endregion

        #region İskelet & Hizalama Sabitleri
        public static double StandardControlHeight { get; set; } = 38;
        public static double ElementMarginHorizontal { get; set; } = 2;
        public static double ElementMarginVertical { get; set; } = 1.5;

        public static double HorizontalGap { get; set; } = 2;
        /// <summary>
        /// In compact mode this is 1.5 × 2 = 3; in roomier mode it is 6.
        /// </summary>
        public static double VerticalGap => ElementMarginVertical * 2;
        
        public static double FontSize { get; set; } = 15;
        public static double LabelFontSize { get; set; } = 14;
        #endregion

        #region Proportional & Responsive Sabitler
        public static double LabelMinWidth { get; set; } = 60; 
        public static double InputMinWidth { get; set; } = 80;
        public static double ButtonMinWidth { get; set; } = 60;
        public static double InputLabelSpacing { get; set; } = 6;
        #endregion

        #region Karanlık Mod, Placeholder & Özel Boyutlar
        public static bool IsDarkMode { get; set; } = false;
        public static Brush PlaceholderBrush { get; set; } = new SolidColorBrush(Color.FromRgb(140, 140, 140));
        public static FontStyle PlaceholderFontStyle { get; set; } = FontStyles.Italic;

        public static double BrowseRowHeight { get; set; } = 36;
        public static double BrowseHeaderHeight { get; set; } = 40;

        public static System.Windows.Thickness ButtonPadding { get; set; } = new System.Windows.Thickness(8, 6, 8, 6);
        #endregion

        #region Hesaplanan Kenar Boşlukları
        /// <summary>
        /// Compact mode gives 2 left and right and 1.5 top and bottom. ColMargin splits
        /// HorizontalGap across both sides, which is 1 on each side in compact mode.
        /// </summary>
        public static System.Windows.Thickness RowMargin => new System.Windows.Thickness(ElementMarginHorizontal, ElementMarginVertical, ElementMarginHorizontal, ElementMarginVertical);
        public static System.Windows.Thickness ColMargin => new System.Windows.Thickness(HorizontalGap / 2, 0, HorizontalGap / 2, 0);
        #endregion

        /// <summary>
        /// Static initializers run first, so this call overrides several of them. ButtonPadding
        /// becomes 8,4,8,4, BrowseRowHeight 30, BrowseHeaderHeight 34, FontSize 14 and
        /// LabelFontSize 13.
        /// </summary>
        static UiDimensions()
        {
            SetCompactMode(true);
        }

        public static void SetCompactMode(bool compact)
        {
            IsCompactMode = compact;
            // Only this group of values changes. TextSizeSp, corner radii, border widths, minimum
            // widths, spacing and placeholder settings keep their current values.
            if (compact)
            {
                // Kompakt
                StandardControlHeight = 38;
                ElementMarginVertical = 1.5;
                ElementMarginHorizontal = 2;
                HorizontalGap = 2;
                ButtonPadding = new System.Windows.Thickness(8, 4, 8, 4);
                BrowseRowHeight = 30;
                BrowseHeaderHeight = 34;
                FontSize = 14;
                LabelFontSize = 13;
            }
            else
            {
                // Auto / Generous
                StandardControlHeight = 48;
                ElementMarginVertical = 3;
                ElementMarginHorizontal = 4;
                HorizontalGap = 4;
                ButtonPadding = new System.Windows.Thickness(12, 8, 12, 8);
                BrowseRowHeight = 36;
                BrowseHeaderHeight = 40;
                FontSize = 15;
                LabelFontSize = 14;
            }
        }

        /// <summary>
        /// Allows for two stacked controls, each with a vertical margin above and below. Compact
        /// mode gives 2 × 38 + 4 × 1.5 = 82, and roomier mode gives 2 × 48 + 4 × 3 = 108.
        /// </summary>
        public static double GetTwoControlsMinHeight() => 2 * StandardControlHeight + 4 * ElementMarginVertical;
        /// <summary>
        /// Compact mode gives 38 + 3 = 41, and roomier mode gives 48 + 6 = 54.
        /// </summary>
        public static double GetSingleControlMinHeight() => StandardControlHeight + 2 * ElementMarginVertical;
    }
}
