/*
 * A Grid that keeps a finite width when its parent passes unbounded width. The fallback width
 * comes from the parent ScrollViewer's viewport, then its actual width, then the hosting window's
 * width. Star-sized columns can then share a real width, and the grid reports at least that width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galdemex.Windows.DynamicUI;

public class FormLayoutGrid : Grid
{
    private readonly ScrollViewer _parentScrollViewer;
    public FormLayoutGrid(ScrollViewer parentScrollViewer)
    {
        this._parentScrollViewer = parentScrollViewer;
    }
    protected override Size MeasureOverride(Size constraint)
    {
        var effectiveWidth = constraint.Width;
        if (double.IsPositiveInfinity(effectiveWidth)){
            // Viewport width comes first because it excludes the scroll bars. Actual width is used
            // only before the viewport is laid out.
            var candidate = _parentScrollViewer.ViewportWidth > 0
                ? _parentScrollViewer.ViewportWidth
                : _parentScrollViewer.ActualWidth > 0 ? _parentScrollViewer.ActualWidth : 0;
            if (candidate <= 0)
            {
                var window = Window.GetWindow(_parentScrollViewer)
                    ?? Application.Current?.MainWindow;
                if (window is { ActualWidth: > 0 })
                {
                    // The window's own scale wins over the global one. Dividing converts pixels to
                    // layout units, e.g. a 1200-wide window at scale 1.5 gives 800. Scales within
                    // 0.001 of 1 are skipped.
                    var scale = (window as IThemeContext)?.UiScale ?? ScaleManager.CurrentScale;
                    candidate = scale > 0 && Math.Abs(scale - 1.0) > 0.001
                        ? window.ActualWidth / scale
                        : window.ActualWidth;
                }
            }
            if (candidate > 0)
            {
                effectiveWidth = candidate;
            }
        }
        var plannedHorizontalConstraint = new Size(effectiveWidth, constraint.Height);
        var finalDesiredSize = base.MeasureOverride(plannedHorizontalConstraint);
        // The grid reports at least the substituted width so it fills the viewport. If none was
        // found, it falls back to the children's width.
        return new Size(double.IsPositiveInfinity(effectiveWidth)
            ? finalDesiredSize.Width
            : Math.Max(effectiveWidth, finalDesiredSize.Width), finalDesiredSize.Height);
    }
}
