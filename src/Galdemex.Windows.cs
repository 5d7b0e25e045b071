using System.Windows;
using System.Text.Json;
using Microsoft.Win32;

namespace Galdemex.Windows
{
    /// <summary>
    /// Severity levels from lowest to highest; member order fixes the underlying values 0, 1 and 2.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
    public enum AppThemeMode
    {
        // Respetar lo que diga Windows (Claro u Oscuro según el sistema)
        System,
        // Forzar siempre colores claros
        Light,
        // Forzar siempre colores oscuros
        Dark
    }
}
