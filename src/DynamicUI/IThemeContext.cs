namespace Galdemex.Windows.DynamicUI;
using System.Windows.Media;

/// <summary>
/// Contrato framework-level para el contexto de tema de la aplicación.
/// Permite que los controles UDF accedan al estado de tema sin depender de la fábrica principal.
/// </summary>
public interface IThemeContext
{
    // --- Estado Actual (Inmutable por función) ---
    Color SeedColor { get; }
    string SeedHex { get; }
    bool IsDark { get; }
    bool IsCompact { get; }

    // --- Acceso a Almacén (Diccionarios UI) ---
    /// <summary>Busca un recurso de color del tema (e.g. "PrimaryBrush")</summary>
    Brush? FindThemeBrush(string resourceKey);

    // --- Escalado (Zoom) ---
    double UiScale { get; }
    /// <summary>
    /// Carries the new scale value. Subscribers should detach when done, since the context
    /// otherwise keeps them alive.
    /// </summary>
    event Action<double>? ScaleChanged;
    
    /// <summary>
    /// These members are the contract for changing UiScale; ScaleChanged reports the result.
    /// </summary>
    void ZoomIn();
    void ZoomOut();
    void ResetZoom();
}
