/*
 * Splits a row between its first two children, a label on the left and a control on the right. The
 * split follows the ratio of WeightLeft to WeightRight, and each side is kept at least
 * MinWidthLeft or MinWidthRight wide. MeasureOverride and ArrangeOverride each compute the split
 * themselves, so a change to the sizing rule has to be made in both. Further children are arranged
 * over the whole panel. The panel's own MinWidth tracks the sum of the two side minimums.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galdemex.Windows.DynamicUI
{
    /// <summary>
    /// Paneli etiket-kontrol satırını ağırlıklarla böler.
    /// Toplam ağırlık 0 veya altındaysa 100 kabul edilir.
    /// </summary>
    public class ProportionalRowPanel : System.Windows.Controls.Panel
    {
        /// <summary>Sol (etiket) taraf ağırlığı.</summary>
        public double WeightLeft { get; set; } = 40;
        /// <summary>Sağ (kontrol) taraf ağırlığı.</summary>
        public double WeightRight { get; set; } = 60;

        /// <summary>Sol (etiket) tarafının minimum genişliği. Değişince MinWidth yeniden hesaplanır.</summary>
        public double MinWidthLeft
        {
            get => _minWidthLeft;
            // MinWidth is a layout-affecting framework property, so assigning it through
            // UpdateMinWidth makes the panel remeasure when a side minimum changes.
            set { _minWidthLeft = value; UpdateMinWidth(); }
        }

        /// <summary>Sağ (kontrol) tarafının minimum genişliği. Değişince MinWidth yeniden hesaplanır.</summary>
        public double MinWidthRight
        {
            get => _minWidthRight;
            set { _minWidthRight = value; UpdateMinWidth(); }
        }

        private void UpdateMinWidth()
        {
            // Keeps layout from sizing the row below both minimums together. With the UiDimensions
            // defaults of 60 and 80, that is 140.
            MinWidth = _minWidthLeft + _minWidthRight;
        }

        /// <summary>
        /// Copied from UiDimensions when the panel is created, so a later change to
        /// UiDimensions.LabelMinWidth or InputMinWidth does not reach an existing panel.
        /// </summary>
        private double _minWidthLeft = UiDimensions.LabelMinWidth;
        private double _minWidthRight = UiDimensions.InputMinWidth;

        public ProportionalRowPanel()
        {
            // The field initializers bypass the property setters, so MinWidth has to be computed
            // once here.
            UpdateMinWidth();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (InternalChildren.Count == 0)
                return new Size(0, 0);

            // A lone child gets the whole constraint, and no side minimums apply to it.
            if (InternalChildren.Count == 1)
            {
                InternalChildren[0].Measure(constraint);
                return InternalChildren[0].DesiredSize;
            }

            double totalWeight = WeightLeft + WeightRight;
            // Replacing a non-positive sum with 100 keeps the division below from dividing by
            // zero. With both weights at 0, the left share starts at 0 and is then raised to
            // MinWidthLeft.
            if (totalWeight <= 0) totalWeight = 100;

            // Toplam minimum genişlik
            double totalMinWidth = MinWidthLeft + MinWidthRight;

            // Genişlik sınırsız veya geçersizse: minimumlarla ölç, istenen boyutu döndür
            if (double.IsPositiveInfinity(constraint.Width) || constraint.Width <= 0)
            {
                // With an infinite width, Math.Max keeps infinity and the children measure
                // unconstrained. With a zero or negative width, each child is offered just its
                // side minimum.
                InternalChildren[0].Measure(new Size(Math.Max(MinWidthLeft, constraint.Width), constraint.Height));
                InternalChildren[1].Measure(new Size(Math.Max(MinWidthRight, constraint.Width), constraint.Height));
                return new Size(
                    Math.Max(totalMinWidth, InternalChildren[0].DesiredSize.Width + InternalChildren[1].DesiredSize.Width),
                    Math.Max(InternalChildren[0].DesiredSize.Height, InternalChildren[1].DesiredSize.Height));
            }

            // Alan yeterli olsa bile ağırlığa göre bölüyoruz, minimumlar korunsun
            double leftWidth = constraint.Width * (WeightLeft / totalWeight);
            double rightWidth = constraint.Width - leftWidth;

            // When the width covers both minimums, raising one side to its minimum still leaves
            // the other at least its own, since W minus MinWidthLeft is at least MinWidthRight.
            // Example with weights 40/60 and minimums 60/80: W = 145 gives left 58, raised to 60,
            // and right 85.
            if (constraint.Width >= totalMinWidth)
            {
                // Alan yeterli: ağırlığa göre böl, minimumlar zaten garanti
                if (leftWidth < MinWidthLeft)
                {
                    leftWidth = MinWidthLeft;
                    rightWidth = constraint.Width - leftWidth;
                }
                else if (rightWidth < MinWidthRight)
                {
                    rightWidth = MinWidthRight;
                    leftWidth = constraint.Width - rightWidth;
                }
            }
            else
            {
                // Alan yetersiz: minimumları uygula, sığmayan overflow olacak
                leftWidth = MinWidthLeft;
                // The two minimums then add up to more than the constraint, and the returned width
                // reports that larger size.
                rightWidth = MinWidthRight;
            }

            InternalChildren[0].Measure(new Size(Math.Max(0, leftWidth), constraint.Height));
            InternalChildren[1].Measure(new Size(Math.Max(0, rightWidth), constraint.Height));

            // Extra children (overlays) are measured with the full constraint
            for (int i = 2; i < InternalChildren.Count; i++)
                InternalChildren[i].Measure(constraint);

            // İki çocuğun en yükseğini al
            double height = Math.Max(InternalChildren[0].DesiredSize.Height, InternalChildren[1].DesiredSize.Height);
            // Only the first two children set the height, so overlays do not enlarge the row.
            // MinHeight acts as a floor.
            height = Math.Max(height, MinHeight);

            // Never reports less than the sum of the side minimums, even when the constraint is
            // smaller.
            return new Size(Math.Max(constraint.Width, totalMinWidth), height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (InternalChildren.Count == 0)
                return arrangeSize;

            if (InternalChildren.Count == 1)
            {
                InternalChildren[0].Arrange(new Rect(0, 0, arrangeSize.Width, arrangeSize.Height));
                return arrangeSize;
            }

            double totalWeight = WeightLeft + WeightRight;
            if (totalWeight <= 0) totalWeight = 100;

            // Toplam minimum genişlik
            double totalMinWidth = MinWidthLeft + MinWidthRight;

            // Ağırlıklara göre dağılım, ardından minimumlara zorla
            double effectiveWidth = Math.Max(arrangeSize.Width, totalMinWidth);
            // Widening to totalMinWidth first means a too-narrow arrange size still yields both
            // minimums. Example: arrangeSize 100 with minimums 60/80 puts the right child at 60
            // with width 80, ending at 140.
            double leftWidth = effectiveWidth * (WeightLeft / totalWeight);
            double rightWidth = effectiveWidth - leftWidth;

            if (effectiveWidth >= totalMinWidth)
            {
                if (leftWidth < MinWidthLeft)
                {
                    leftWidth = MinWidthLeft;
                    rightWidth = effectiveWidth - leftWidth;
                }
                else if (rightWidth < MinWidthRight)
                {
                    rightWidth = MinWidthRight;
                    leftWidth = effectiveWidth - rightWidth;
                }
            }
            else
            {
                leftWidth = MinWidthLeft;
                rightWidth = MinWidthRight;
            }

            // Both children take the full arranged height, and the right child starts where the
            // left one ends.
            InternalChildren[0].Arrange(new Rect(0, 0, Math.Max(0, leftWidth), arrangeSize.Height));
            InternalChildren[1].Arrange(new Rect(Math.Max(0, leftWidth), 0, Math.Max(0, rightWidth), arrangeSize.Height));

            // Extra children (overlays) are arranged to fill the entire panel
            for (int i = 2; i < InternalChildren.Count; i++)
                InternalChildren[i].Arrange(new Rect(0, 0, arrangeSize.Width, arrangeSize.Height));

            // Can be wider than arrangeSize when the minimums do not fit.
            return new Size(effectiveWidth, arrangeSize.Height);
        }
    }
}
