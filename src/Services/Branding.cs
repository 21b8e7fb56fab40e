using System.Globalization;
using System.IO;
using System.Reflection;

namespace RelayPlayer.Services;

/// <summary>
/// Single source of truth for the app's public identity and copy.
/// Everything user-facing in the UI binds to or reads from here rather than holding its own copy.
/// </summary>
public static class Branding
{
    public const string ProductName   = "Relay Player";
    public const string CompanyName   = "Northwind Pixel Works";
    public const string Tagline       = "Modern Desktop IPTV Viewer";
    public const string ShortDescription =
        "A desktop viewer for UDP multicast, RTP and HLS network video streams.";

    public const string WebsiteUrl    = "https://northwindpixel.example";
    public const string DonateUrl     = "https://ko-fi.com/northwindpixel";
    public const string DonateLabel   = "Buy me a beer";
    public const string ProductUrl    = "https://northwindpixel.example/relayplayer";

    public const string HelpFolderName = "Docs";
    public const string HelpEntryFile  = "index.html";

    public const string WarrantyNotice =
        "Relay Player is provided free of charge and as-is, without warranty of any kind, express or implied. " +
        "Use of this software is entirely at your own risk.";

    public const string EngineAttribution =
        "Relay Player uses LibVLC, the media engine of the VideoLAN project, licensed under the GNU Lesser " +
        "General Public License version 2.1 or later. LibVLC is distributed as separate library files which " +
        "may be replaced with your own build. Relay Player is not affiliated with or endorsed by VideoLAN. " +
        "VLC and VideoLAN are trademarks of the VideoLAN organisation.";

    /// <summary>Upstream LibVLC release this bundle is built from.</summary>
    public const string EngineVersion    = "3.0.20";
    public const string EngineLicenceUrl = "https://www.gnu.org/licenses/old-licenses/lgpl-2.1.html";
    public const string VideoLanUrl      = "https://www.videolan.org";

    public sealed record Component(string Name, string Version, string Licence, string Url)
    {
        public override string ToString() => Name + " " + Version;
    }

    public static IReadOnlyList<Component> ThirdPartyComponents { get; } = new[]
    {
        new Component("LibVLC",                 EngineVersion, "LGPL v2.1 or later", VideoLanUrl),
        new Component("LibVLCSharp",            "3.8.5",       "LGPL v2.1 or later", "https://code.videolan.org/videolan/LibVLCSharp"),
        new Component("VideoLAN.LibVLC.Windows", EngineVersion, "LGPL v2.1 or later", VideoLanUrl),
        new Component(".NET",                   "8.0",         "MIT",                "https://dotnet.microsoft.com"),
    };

    /// <summary>
    /// Numeric version from the informational attribute with any "+" suffix cut off, else
    /// Major.Minor.Build, else "unknown". Example: "2.4.1+abc123" yields "2.4.1".
    /// </summary>
    public static string Version
    {
        get
        {
            var asm = Assembly.GetExecutingAssembly();
            var infoVersion = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(infoVersion))
            {
                // Strip any "+build" metadata the SDK appends.
                var plus = infoVersion.IndexOf('+');
                // plus > 0 keeps a string that begins with "+" whole rather than returning an
                // empty version.
                return plus > 0 ? infoVersion[..plus] : infoVersion;
            }

            var v = asm.GetName().Version;
            return v is null ? "unknown" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    /// <summary>
    /// The UTC build timestamp baked into the assembly by the build. Falls back to the executable's
    /// write time when the attribute is unavailable (e.g. a local debug build).
    /// </summary>
    public static DateTime BuildDate
    {
        get
        {
            var asm = Assembly.GetExecutingAssembly();
            var meta = asm.GetCustomAttributes<AssemblyMetadataAttribute>()
                          .FirstOrDefault(a => a.Key == "BuildDate");

            // The value is read as UTC whether or not it carries a zone, and the result is
            // converted to UTC, so AgeInMonths compares like with like.
            if (meta?.Value != null &&
                DateTime.TryParse(meta.Value, CultureInfo.InvariantCulture,
                                  DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                                  out var at))
                return at;

            // Any failure reading the executable falls through to the current time, which makes
            // AgeInMonths report 0 rather than throw.
            try
            {
                var exe = Environment.ProcessPath ?? "";
                if (exe.Length > 0 && File.Exists(exe))
                    return File.GetLastWriteTimeUtc(exe);
            }
            catch { }

            return DateTime.UtcNow;
        }
    }

    /// <summary>Whole months since the build was produced (rounded down, never negative).</summary>
    public static int AgeInMonths
    {
        get
        {
            var built = BuildDate;
            var now   = DateTime.UtcNow;
            // Calendar month difference. Example: built 2024-01-31, now 2024-03-15 gives
            // (0*12)+(3-1)=2, then 15<31 lowers it to 1.
            var months = (now.Year - built.Year) * 12 + (now.Month - built.Month);
            if (now.Day < built.Day) months--;
            // A build date later than now, from clock skew or a bad attribute, is clamped to 0.
            return Math.Max(0, months);
        }
    }

    public static string DownloadsUrl => "https://northwindpixel.example/relayplayer/downloads";

    /// <summary>
    /// Address of the user guide on the website. The address alone is not proof that it exists.
    /// </summary>
    public static string HelpUrl => "https://northwindpixel.example/relayplayer/guide";

    /// <summary>
    /// Full path of the copy of the guide shipped inside the package, or null when it is absent.
    /// </summary>
    public static string? LocalHelpPath
    {
        get
        {
            try
            {
                var path = Path.Combine(AppContext.BaseDirectory, HelpFolderName, HelpEntryFile);
                // Returns null rather than a path to a missing file, so callers can fall back to
                // HelpUrl.
                return File.Exists(path) ? path : null;
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Year comes from the local clock at each read, not from BuildDate.
    /// </summary>
    public static string Copyright => $"Copyright (c) {DateTime.Now.Year} {CompanyName}";
}
