using System;
using System.Windows.Controls;

namespace Galdemex.Windows.DynamicUI;

/// <summary>
/// The grid that holds one Browse. The session window finds it above the focused element to send
/// the selected values with a key action, and the browse's buttons find it the same way.
/// </summary>
public class BrowseContainer : Grid, IBrowseControl
{
    /// <summary>
    /// The Browse this container shows.
    /// </summary>
    public Browse? Model { get; set; }

    public Func<string>? GetSelectedValuesFunc { get; set; }

    public string GetSelectedValues()
    {
        return GetSelectedValuesFunc?.Invoke() ?? string.Empty;
    }
}
