using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Galdemex.Windows.DynamicUI;

public static class DynamicUIFunctions
{
    /// <summary>
    /// Sends a browse button's action to the window the browse is in, with the browse's selected
    /// values. The clicked button, or the table whose Enter raised the click, has the keyboard
    /// focus, so the browse is the one around the focused element, never a browse with the same
    /// id in another window.
    /// </summary>
    public static void ExecuteButtonByName(string? browseId, string action)
    {
        BrowseContainer? browse = FindBrowse(Keyboard.FocusedElement as DependencyObject, browseId);
        if (browse?.Model == null || Window.GetWindow(browse) is not IFormActionListener listener)
        {
            return;
        }
        var parameters = new Dictionary<string, string> { { "Event_SelectedValues", browse.GetSelectedValues() } };
        listener.OnBrowseAction(browse.Model, action, parameters);
    }

    private static BrowseContainer? FindBrowse(DependencyObject? element, string? browseId)
    {
        while (element != null)
        {
            if (element is BrowseContainer browse && Equals(browse.Tag, browseId))
            {
                return browse;
            }
            DependencyObject? parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            element = parent ?? LogicalTreeHelper.GetParent(element);
        }
        return null;
    }
}
