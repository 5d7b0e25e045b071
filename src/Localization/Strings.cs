/*
 * Exposes one fixed label, "Multiscan", as a static property for forms to read.
 */
namespace Galdemex.Windows.Localization
{
    public static class Strings
    {
        public static string form_barcode_multiscan_item_count => "Multiscan";
    }
}
