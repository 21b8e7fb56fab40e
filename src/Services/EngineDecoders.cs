using System.IO;

namespace RelayPlayer.Services;

/// <summary>
/// Reports which of the optional LibVLC decoders the bundled engine build actually holds,
/// by looking for their plugin modules on disk rather than keeping a list that would drift.
/// </summary>
public static class EngineDecoders
{
    /// <summary>
    /// Filled once per process on first read and never refreshed, so plugins added later are not
    /// seen.
    /// </summary>
    private static Dictionary<string, bool>? _cache;

    /// <summary>
    /// Module names as they appear under the engine's plugins folder, each mapped to whether
    /// its plugin file was found.
    /// </summary>
    public static IReadOnlyDictionary<string, bool> Decoders => _cache ??= Scan();

    /// <summary>True when the engine can turn Teletext VBI data into subtitles.</summary>
    public static bool TeletextAvailable => Decoders.TryGetValue("zvbi", out var v) && v;

    /// <summary>True when the engine was built with DVB subtitle (EN 300 743) support.</summary>
    public static bool DvbSubtitlesAvailable => Decoders.TryGetValue("dvbsub", out var v) && v;

    /// <summary>The engine's plugins directory this process is bound to.</summary>
    public static string? PluginsPath { get; private set; }

    private static Dictionary<string, bool> Scan()
    {
        var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
        {
            ["zvbi"] = false, ["dvbsub"] = false,
            ["substx3g"] = false, ["subsdec"] = false, ["cc"] = false,
        };

        try
        {
            // Searches the whole application folder tree, since the bundled engine may sit under a
            // platform subfolder.
            var candidates = Directory
                .EnumerateDirectories(AppContext.BaseDirectory, "plugins", SearchOption.AllDirectories)
                .ToList();

            // With no plugins folder every decoder reports false and PluginsPath stays null.
            if (candidates.Count == 0) return result;
            // Only the first folder found is recorded, though all of them are scanned below.
            PluginsPath = candidates[0];

            foreach (var dir in candidates)
            foreach (var dll in Directory.EnumerateFiles(dir, "*.dll", SearchOption.AllDirectories))
            {
                var name = Path.GetFileNameWithoutExtension(dll);
                // Keys are copied to a list because assigning through the indexer while
                // enumerating the dictionary's keys would throw.
                foreach (var key in result.Keys.ToList())
                {
                    // Matches plugin files named "lib<module>_plugin", e.g. "libzvbi_plugin.dll"
                    // for the "zvbi" key.
                    if (name.Equals("lib" + key + "_plugin", StringComparison.OrdinalIgnoreCase))
                        result[key] = true;
                }
            }
        }
        catch { }

        return result;
    }
}
