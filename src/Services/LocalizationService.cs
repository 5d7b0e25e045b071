/*
 * Serves English display texts from one static table that is built once when the type is first
 * used; callers pass a key and GetString returns the matching text.
 */
using System.Collections.Generic;

namespace Galdemex.Windows.Services
{
    /// <summary>
    /// A null key makes GetString throw ArgumentNullException, because Dictionary.TryGetValue
    /// rejects null before the fallback to the key can apply.
    /// </summary>
    public static class LocalizationService
    {
        /// <summary>
        /// Keys are matched with the default ordinal, case-sensitive comparer, so "ok" does not
        /// find "OK". BrowseFilterOperator keys give readable labels such as "Does not equal",
        /// while BrowseOperator keys give one-word forms such as "NotEqual". A repeated key in this
        /// index initializer would silently overwrite the earlier value.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["Browse"] = "Browse",
            ["OK"] = "OK",
            ["BrowseFilterOperatorEqual"] = "Equals",
            ["BrowseFilterOperatorNotEqual"] = "Does not equal",
            ["BrowseFilterOperatorLike"] = "Like",
            ["BrowseFilterOperatorNotLike"] = "Not like",
            ["BrowseFilterOperatorBeginWith"] = "Begins with",
            ["BrowseFilterOperatorEndWith"] = "Ends with",
            ["BrowseFilterOperatorContain"] = "Contains",
            ["BrowseFilterOperatorNotContain"] = "Does not contain",
            ["BrowseFilterOperatorGreaterThan"] = "Greater than",
            ["BrowseFilterOperatorSmallerThainOrEqual"] = "Less than or equal",
            ["BrowseOperatorEqual"] = "Equal",
            ["BrowseOperatorNotEqual"] = "NotEqual",
            ["BrowseOperatorLike"] = "Like",
            ["BrowseOperatorNotLike"] = "NotLike",
            ["BrowseOperatorBeginWith"] = "StartsWith",
            ["BrowseOperatorEndWith"] = "EndsWith",
            ["BrowseOperatorContaining"] = "Contains",
            ["BrowseOperatorNotContaining"] = "DoesNotContain",
            ["BrowseOperatorGreaterThan"] = "GreaterThan",
            ["BrowseOperatorSmallerThainOrEqual"] = "LessThanOrEqual"
        };

        /// <summary>
        /// Returns the text of a key, or the key itself when it has none.
        /// </summary>
        public static string GetString(string key) => Texts.TryGetValue(key, out var text) ? text : key;
    }
}
