using System;
using System.IO;

namespace FenrefenEngine.Universes;

/// <summary>
/// Static definition of a universe configuration and behaviour.
/// </summary>
public static class UniverseProperties 
{
    /// <summary>
    /// Application executable/process name.
    /// </summary>
    public const string AppName = "Resonite";

    /// <summary>
    /// Official universe name. (usually same as application name)
    /// </summary>
    public const string UniverseName = "Resonite";

    /// <summary>
    /// Company that made the universe.
    /// </summary>
    public const string VendorName = "Northwind Interactive";

    /// <summary>
    /// Looks up an embedded resource by its exact manifest name. It always searches the assembly
    /// holding this class, never the caller's.
    /// </summary>
    private static Stream GetEmbededAsset(string name) 
    {
        // Rejects a null or empty name with an exception before any lookup happens.
        ArgumentException.ThrowIfNullOrEmpty(name);
        // Returns null when no resource has this name, which is how an unprovided asset shows up.
        return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
    }

    /// <summary>
    /// Returns the stream for the splash screen image.
    /// </summary>
    /// <returns>The stream for the splash screen image, or null if not provided.</returns>
    public static Stream GetSplash() 
    {
        return GetEmbededAsset("Branding.Splash");
    }

    /// <summary>
    /// Returns the stream for the icon image.
    /// </summary>
    /// <param name="variant">The custom variant of the icon to get, if there are any opt-in.</param>
    /// <returns>The stream for the icon image, or null if not provided.</returns>
    public static Stream GetIcon(string variant = "") 
    {
        // Only the empty string selects the base icon.
        if(variant == string.Empty)
            return GetEmbededAsset("Branding.Icon");
        // A variant such as "Dark" loads "Branding.Icon.Dark". A missing variant yields null
        // rather than falling back to the base icon.
        return GetEmbededAsset($"Branding.Icon.{variant}");
    }

    /// <summary>
    /// Multiplies the splash screen size by the given value.
    /// Useful for text with different sizes.
    /// Set to null for default.
    /// </summary>
    public static float? SplashRelativeSize => string.IsNullOrEmpty(ThisAssembly.SplashRelativeSize) ? null : float.Parse(ThisAssembly.SplashRelativeSize, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// True if this is the main game universe.
    /// </summary>
    public static bool IsDefaultUniverse => !string.IsNullOrEmpty(ThisAssembly.DefaultUniverse) && bool.Parse(ThisAssembly.DefaultUniverse);

    /// <summary>
    /// Additional vertical offset applied to the splash loading indicator.
    /// Provided as a string representing a millimeter value.
    /// </summary>
    public static string SplashLoadingOffset => ThisAssembly.SplashLoadingOffset;
}
