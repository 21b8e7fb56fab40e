using System.IO;
using System.Text.Json;

namespace RelayPlayer.Services;

/// <summary>
/// Where the program keeps its per-user data, and the JSON options every read and write uses.
/// </summary>
public static class AppPaths
{
    /// <summary>ApplicationData/RelayPlayer; settable so tests can point it at a temporary folder.</summary>
    public static string Folder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RelayPlayer");

    public static string LibraryPath => Path.Combine(Folder, "library.json");

    /// <summary>The v1.0 flat channel file that ChannelLibraryStore.Load migrates.</summary>
    public static string LegacyChannelsPath => Path.Combine(Folder, "channels.json");

    /// <summary>Created when missing, since picked icons are copied straight into it.</summary>
    public static string IconsFolder => Directory.CreateDirectory(Path.Combine(Folder, "icons")).FullName;

    public static JsonSerializerOptions Json { get; } = new() { WriteIndented = true };

    /// <summary>Writes value as JSON, creating the folder first; false when the write fails.</summary>
    public static bool WriteJson<T>(string path, T value)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, JsonSerializer.Serialize(value, Json));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Moves a damaged file aside under a name holding the label and the time, so the next start
    /// begins clean. Never throws: Load calls it from its catch.
    /// </summary>
    public static void Quarantine(string path, string label)
    {
        try
        {
            var name = $"{label}.damaged-{DateTime.Now:yyyyMMdd-HHmmss}{Path.GetExtension(path)}";
            TryMove(path, Path.Combine(Path.GetDirectoryName(path)!, name));
        }
        catch (Exception) { }
    }

    /// <summary>Moves a file, replacing the destination. Never throws.</summary>
    public static void TryMove(string from, string to)
    {
        try
        {
            File.Move(from, to, overwrite: true);
        }
        catch (Exception) { }
    }
}

/// <summary>The user's settings, kept in settings.json in AppPaths.Folder.</summary>
public class AppSettings
{
    public string GlobalTvUrl { get; set; } = "";

    /// <summary>When the user first downloaded the Global TV index.</summary>
    public DateTime? GlobalTvAcceptedUtc { get; set; }

    private static string SettingsPath => Path.Combine(AppPaths.Folder, "settings.json");

    /// <summary>A missing or unreadable file gives the defaults.</summary>
    public static AppSettings Load()
    {
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath), AppPaths.Json) ?? new();
        }
        catch (Exception)
        {
            return new();
        }
    }

    public bool Save() => AppPaths.WriteJson(SettingsPath, this);
}
