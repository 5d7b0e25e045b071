using System.Windows;

namespace Galdemex.Windows;

public static class WindowExtensions
{
    /// <summary>
    /// Shows the window as a modal dialog, owned by <paramref name="owner"/> when that window is loaded.
    /// </summary>
    public static bool? ShowOwnerModal(this Window window, Window? owner)
    {
        if (owner != null && owner.IsLoaded && owner != window)
        {
            window.Owner = owner;
        }
        return window.ShowDialog();
    }
}
