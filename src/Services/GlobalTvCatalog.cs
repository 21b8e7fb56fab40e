using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using RelayPlayer.Models;

namespace RelayPlayer.Services;

/// <summary>
/// Downloads a public M3U index of channels and keeps it as a cache in AppPaths.Folder, from
/// which the read-only "Global TV" list is read.
/// </summary>
public static class GlobalTvCatalog
{
    public sealed record FetchResult(bool Success, string Message);

    // "#EXTINF:-1 tvg-id="x" group-title="News",Channel name": the name follows the first comma
    // outside the quoted attribute values.
    private static readonly Regex ExtInf = new(@"^#EXTINF:(?:[^"",]|""[^""]*"")*,(.*)$", RegexOptions.IgnoreCase);

    private static string CachePath => Path.Combine(AppPaths.Folder, "globaltv.m3u");

    public static DateTime? CachedAtUtc => File.Exists(CachePath) ? File.GetLastWriteTimeUtc(CachePath) : null;

    public static long CacheBytes => File.Exists(CachePath) ? new FileInfo(CachePath).Length : 0;

    public static void ClearCache()
    {
        if (File.Exists(CachePath)) File.Delete(CachePath);
    }

    /// <summary>
    /// Downloads the index and, when it holds at least one channel, makes it the cache. On any
    /// failure the existing cache is left as it was.
    /// </summary>
    public static async Task<FetchResult> FetchAsync(string url, IProgress<string> progress)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            return new(false, "That is not a web address (http:// or https://).");
        try
        {
            progress.Report($"Downloading from {uri.Host}...");
            using var http = new HttpClient();
            var bytes = await http.GetByteArrayAsync(uri);

            progress.Report("Reading the channel list...");
            var count = Parse(Encoding.UTF8.GetString(bytes)).Count;
            if (count == 0) return new(false, "The download holds no channels.");

            Directory.CreateDirectory(AppPaths.Folder);
            await File.WriteAllBytesAsync(CachePath, bytes);
            return new(true, $"Downloaded {count:N0} channels.");
        }
        catch (Exception ex)
        {
            return new(false, "The download failed: " + ex.Message);
        }
    }

    /// <summary>The cached index as the read-only "Global TV" list; null when there is no cache.</summary>
    public static ChannelList? LoadList()
    {
        if (!File.Exists(CachePath)) return null;
        return new ChannelList
        {
            Name = "Global TV",
            IsReadOnly = true,
            Channels = new System.Collections.ObjectModel.ObservableCollection<Channel>(Parse(File.ReadAllText(CachePath))),
        };
    }

    // Each "#EXTINF:<attributes>,<name>" line names the stream on the next URL line; other "#"
    // lines are skipped. Channels are numbered from 1 in file order.
    private static List<Channel> Parse(string text)
    {
        var channels = new List<Channel>();
        string? name = null;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (ExtInf.Match(line) is { Success: true } info)
                name = info.Groups[1].Value.Trim();
            else if (name != null && line.Length > 0 && !line.StartsWith('#'))
            {
                channels.Add(new Channel { Number = channels.Count + 1, Name = name, Kind = StreamKind.CustomUrl, CustomUrl = line });
                name = null;
            }
        }
        return channels;
    }
}
