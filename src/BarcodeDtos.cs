/*
 * Defines the barcode data shapes: a DTO read from JSON keys "value" and "type", a scanned item,
 * and a storage entry holding either one code or a list of scanned items. The storage entry's
 * display properties are left out of JSON and build labels from its stored fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Security.Cryptography;
using Galdemex.Windows.Localization;

namespace Galdemex.Windows
{
    public class MultiscanBarcodeDto
    {
        [System.Text.Json.Serialization.JsonPropertyName("value")]
        public string Value { get; set; } = "";
        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string Type { get; set; } = "";
    }

    public class ScannedBarcodeItem
    {
        public string Code { get; set; } = "";
        public string Symbology { get; set; } = "Unknown";
        public string RawSymbology { get; set; } = "Unknown";
        /// <summary>
        /// DateTime.Now gives local time, and it is set when the item is constructed.
        /// </summary>
        public System.DateTime ScannedAt { get; set; } = System.DateTime.Now;
    }

    /// <summary>
    /// Geçmiş (History) veya Hazır Kodlar (Presets) olarak dosyaya kaydedilen öğe.
    /// Tekli ve çoklu barkod classes destekler.
    /// </summary>
    public class BarcodeStorageEntry
    {
        /// <summary>
        /// Each new entry gets a GUID as 32 hex digits without dashes; an id in the JSON replaces
        /// it on load.
        /// </summary>
        public string Id { get; set; } = System.Guid.NewGuid().ToString("N");
        public string? Name { get; set; }
        public string Code { get; set; } = "";
        public string Symbology { get; set; } = "Unknown";
        public bool IsMultiscan { get; set; } = false;
        public List<ScannedBarcodeItem> MultiItems { get; set; } = new();
        public System.DateTime Timestamp { get; set; } = System.DateTime.Now;

        // UI Binding Properties for ComboBox.ItemTemplate
        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplayTitle => string.IsNullOrWhiteSpace(Name) ? (IsMultiscan ? $"{Strings.form_barcode_multiscan_item_count} ({MultiItems.Count} kod)" : Code) : Name!;

        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplaySubTitle => string.IsNullOrWhiteSpace(Name) ? DisplaySymbology : (IsMultiscan ? $"{Strings.form_barcode_multiscan_item_count} ({MultiItems.Count} kod) • {DisplaySymbology}" : $"{Code} - {DisplaySymbology}");

        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplaySymbology
        {
            get
            {
                // Single entries return the stored Symbology even when MultiItems has elements.
                if (!IsMultiscan) return Symbology;
                if (MultiItems.Count == 0) return "Boş";
                
                // Distinct compares strings exactly, so "QR" and "qr" count as two; items QR, QR,
                // EAN13 give two values and "Karışık".
                var distinct = MultiItems.Select(m => m.Symbology).Distinct().ToList();
                if (distinct.Count == 1) return distinct[0];
                return "Karışık";
            }
        }
    }
}
