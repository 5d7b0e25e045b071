using System.Collections.Generic;

namespace Galdemex.Windows.DynamicUI;

/// <summary>
/// The browse filter choices of this session: the last column per browse and the last operator
/// per column. They are kept in memory only.
/// </summary>
public static class BrowseFilterSettings
{
    private static readonly Dictionary<string, int> LastColumnIndexes = new();

    private static readonly Dictionary<int, int> LastOperatorIndexes = new();

    /// <summary>
    /// The original index of the column last filtered in this browse, or -1.
    /// </summary>
    public static int GetLastColumnIndex(string? browseId)
    {
        return browseId != null && LastColumnIndexes.TryGetValue(browseId, out int columnIndex) ? columnIndex : -1;
    }

    public static void SetLastColumnIndex(string? browseId, int columnIndex)
    {
        if (browseId != null)
        {
            LastColumnIndexes[browseId] = columnIndex;
        }
    }

    /// <summary>
    /// The position in the operator list last chosen for this column, or -1.
    /// </summary>
    public static int GetLastOperatorIndex(int columnIndex)
    {
        return LastOperatorIndexes.TryGetValue(columnIndex, out int operatorIndex) ? operatorIndex : -1;
    }

    public static void SetLastOperatorIndex(int columnIndex, int operatorIndex)
    {
        LastOperatorIndexes[columnIndex] = operatorIndex;
    }
}
