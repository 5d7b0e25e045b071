/*
 * Checks the captions a BarcodeStorageEntry shows: title and subtitle for single, named and
 * multiscan entries, and the symbology of a multiscan whose items agree, differ or are missing.
 */
using Galdemex.Windows.Localization;
using Xunit;

namespace Galdemex.Windows.Tests;

public class BarcodeStorageEntryTests
{
    /// <summary>
    /// Every item gets code "x", so only the symbology differs between items.
    /// </summary>
    private static BarcodeStorageEntry Multi(params string[] types) => new()
    {
        IsMultiscan = true,
        MultiItems = types.Select(t => new ScannedBarcodeItem { Code = "x", Symbology = t }).ToList()
    };

    [Fact]
    public void CaptionsOfHistoryAndPresets()
    {
        var single = new BarcodeStorageEntry { Code = "4006381333931", Symbology = "EAN-13" };
        Assert.Equal(("4006381333931", "EAN-13"), (single.DisplayTitle, single.DisplaySubTitle));

        var named = new BarcodeStorageEntry { Name = "Pallet", Code = "4006381333931", Symbology = "EAN-13" };
        Assert.Equal(("Pallet", "4006381333931 - EAN-13"), (named.DisplayTitle, named.DisplaySubTitle));

        var multi = Multi("QR Code", "QR Code");
        Assert.Equal($"{Strings.form_barcode_multiscan_item_count} (2 kod)", multi.DisplayTitle);
        Assert.Equal("QR Code", multi.DisplaySubTitle);

        var namedMulti = Multi("QR Code");
        namedMulti.Name = "Set";
        // With a name, the count text moves into the subtitle, joined to the shared symbology by "
        // • ".
        Assert.Equal($"{Strings.form_barcode_multiscan_item_count} (1 kod) • QR Code", namedMulti.DisplaySubTitle);
    }

    [Fact]
    public void SymbologyOfMixedAndEmptyMultiscans()
    {
        Assert.Equal("Karışık", Multi("QR Code", "EAN-13").DisplaySymbology);
        // Symbologies are compared case-sensitively, so "QR Code" and "qr code" count as
        // different.
        Assert.Equal("Karışık", Multi("QR Code", "qr code").DisplaySymbology);
        Assert.Equal("Boş", Multi().DisplaySymbology);
    }
}
