/*
 * Checks that the universe's embedded branding images can be read and that its build settings come
 * through unchanged.
 */
using System.Globalization;
using System.IO;
using FenrefenEngine.Universes;
using Xunit;

namespace Tests;

public class UniversesTests
{
    private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    /// <summary>
    /// Reads only the first PngSignature.Length bytes. A null stream fails the assertion, and a
    /// shorter stream makes ReadExactly throw.
    /// </summary>
    private static byte[] Head(Stream stream)
    {
        Assert.NotNull(stream);
        var head = new byte[PngSignature.Length];
        stream.ReadExactly(head);
        return head;
    }

    [Fact]
    public void BrandingImagesAreEmbeddedAndMissingVariantGivesNull()
    {
        Assert.Equal(PngSignature, Head(UniverseProperties.GetSplash()));
        Assert.Equal(PngSignature, Head(UniverseProperties.GetIcon()));
        // A variant name with no matching image yields null rather than throwing.
        Assert.Null(UniverseProperties.GetIcon("Dark"));
    }

    [Fact]
    public void SettingsComeFromTheBuildWhateverTheCulture()
    {
        // The tests build the universe with SplashRelativeSize=1.5; a comma-decimal culture must not misread it.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, UniverseProperties.SplashRelativeSize);
        }
        finally
        {
            // Restoring the culture in finally keeps a failed assertion from leaving de-DE in
            // place for later tests on this thread.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.True(UniverseProperties.IsDefaultUniverse);
        Assert.Equal(string.Empty, UniverseProperties.SplashLoadingOffset);
    }
}
