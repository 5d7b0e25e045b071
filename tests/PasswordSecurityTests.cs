/*
 * Checks that PasswordSecurity.Encrypt gives ENC:-prefixed text that Decrypt turns back into the
 * password, that text without the prefix passes through as it is, and that bad or altered cipher
 * text does not yield the password.
 */
using Xunit;

namespace Galdemex.Windows.Tests;

public class PasswordSecurityTests
{
    [Fact]
    public void SavedPasswordRoundTrips()
    {
        var cipher = PasswordSecurity.Encrypt("s3cret-Pa55");

        Assert.StartsWith("ENC:", cipher);
        Assert.DoesNotContain("s3cret", cipher);
        Assert.Equal("s3cret-Pa55", PasswordSecurity.Decrypt(cipher));
    }

    [Fact]
    public void TextWithoutPrefixPassesThroughAndDamagedCipherGivesNull()
    {
        Assert.Equal("plain", PasswordSecurity.Decrypt("plain"));
        Assert.Null(PasswordSecurity.Decrypt("ENC:not base64!"));
        // Eight zero bytes are valid base64 but not a valid cipher, so the result is null.
        Assert.Null(PasswordSecurity.Decrypt("ENC:" + Convert.ToBase64String(new byte[8])));

        var cipher = PasswordSecurity.Encrypt("another");
        var bytes = Convert.FromBase64String(cipher.Substring(4));
        bytes[^1] ^= 0xFF;
        // Only inequality is asserted, so changing the last byte may give null or other text.
        Assert.NotEqual("another", PasswordSecurity.Decrypt("ENC:" + Convert.ToBase64String(bytes)));
    }
}
