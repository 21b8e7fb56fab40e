using System.IO;
using System.Text.Json;
using RelayPlayer.Models;

namespace RelayPlayer.Services;

/// <summary>
/// Reads and writes the channel library, with migration from the v1.0 flat file.
/// </summary>
public static class ChannelLibraryStore
{
    /// <summary>
    /// Loads the library, migrating a v1.0 channels.json into a single "Default" list when one is
    /// present. A damaged file is quarantined and an empty library returned rather than crashing.
    /// </summary>
    public static ChannelLibrary Load()
    {
        // Any exception, including from migration, ends in the catch below and an empty default
        // library, so loading never throws.
        try
        {
            if (File.Exists(AppPaths.LibraryPath))
            {
                var library = JsonSerializer.Deserialize<ChannelLibrary>(File.ReadAllText(AppPaths.LibraryPath), AppPaths.Json);
                // A file that parses but holds no lists is treated as damaged, moved aside and
                // replaced by the default below.
                if (library is not null && library.Lists.Count > 0) return library;

                AppPaths.Quarantine(AppPaths.LibraryPath, "library");
            }
            else if (File.Exists(AppPaths.LegacyChannelsPath))
            {
                var migrated = MigrateFromV10();
                if (migrated is not null)
                {
                    // Saving straight away means the next start reads the new file and takes the
                    // first branch instead of migrating again.
                    Save(migrated);
                    return migrated;
                }
            }
        }
        catch (Exception)
        {
            // The legacy file is never quarantined here, so a failed migration is retried on the
            // next start.
            if (File.Exists(AppPaths.LibraryPath)) AppPaths.Quarantine(AppPaths.LibraryPath, "library");
        }

        return ChannelLibrary.CreateDefault();
    }

    public static bool Save(ChannelLibrary library) => AppPaths.WriteJson(AppPaths.LibraryPath, library);

    /// <summary>
    /// Imports a .json channel file, accepting either a Relay Player list (with a Name) or a bare JSON
    /// array of channels. Returns null when the file cannot be read.
    /// </summary>
    public static ChannelList? ImportList(string path)
    {
        try
        {
            var text = File.ReadAllText(path);
            // Parsing first only to see the root kind; a malformed file throws here and returns
            // null.
            using var doc = JsonDocument.Parse(text);

            if (doc.RootElement.ValueKind == JsonValueKind.Array)
            {
                // A bare array takes its list name from the file name, e.g. "sports.json" becomes
                // "sports".
                var channels = JsonSerializer.Deserialize<List<Channel>>(text, AppPaths.Json) ?? new();
                return new ChannelList
                {
                    Name     = Path.GetFileNameWithoutExtension(path),
                    Channels = new System.Collections.ObjectModel.ObservableCollection<Models.Channel>(channels),
                };
            }

            var list = JsonSerializer.Deserialize<ChannelList>(text, AppPaths.Json);
            if (list is null) return null;
            // A fresh id keeps an imported list from clashing with one already in the library,
            // including a re-import of its own export.
            list.Id = Guid.NewGuid().ToString("N");   // never reuse an exporter's id
            return list;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static bool ExportList(ChannelList list, string path) => AppPaths.WriteJson(path, list);

    private static ChannelLibrary? MigrateFromV10()
    {
        // Throws on unreadable JSON; Load catches that and leaves the legacy file in place.
        var legacy = JsonSerializer.Deserialize<List<Channel>>(File.ReadAllText(AppPaths.LegacyChannelsPath), AppPaths.Json);
        if (legacy is null) return null;

        var library = new ChannelLibrary();
        library.Lists.Add(new ChannelList
        {
            Name     = "Default",
            Channels = new System.Collections.ObjectModel.ObservableCollection<Channel>(legacy),
        });

        // Keep a copy of the old file rather than deleting it, but stop it being read again.
        AppPaths.TryMove(AppPaths.LegacyChannelsPath,
                         Path.Combine(AppPaths.Folder, "channels.v10.bak"));
        return library;
    }
}

/// <summary>Retained for source compatibility; shared-folder logo storage is no longer used.</summary>
public static class ChannelStore
{
    /// <summary>
    /// The argument is ignored; the result is always AppPaths.IconsFolder.
    /// </summary>
    public static string GetIconsFolder(string channelsFilePath) => AppPaths.IconsFolder;
}
