/*
 * Runs a local HttpListener that serves a sample M3U index, and drives GlobalTvCatalog's fetch,
 * cache, load and clear against it. The base class points AppPaths at a temporary folder, so the
 * cache is written there.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using RelayPlayer.Services;
using Xunit;

namespace RelayPlayer.Tests;

public class GlobalTvCatalogTests : DataFolderTests
{
    /// <summary>
    /// The first EXTINF line has a comma inside a quoted attribute, so the name must be taken after
    /// the first comma outside quotes. The EXTVLCOPT line must be skipped, and the CRLF endings
    /// must be trimmed. The result is two channels.
    /// </summary>
    private const string Index =
        "#EXTM3U\n" +
        "#EXTINF:-1 tvg-id=\"a\" group-title=\"News, Weather\",Alpha News\n" +
        "https://example.com/alpha.m3u8\n" +
        "#EXTVLCOPT:http-user-agent=Test\n" +
        "#EXTINF:-1,Beta\r\n" +
        "rtsp://example.com/beta\r\n";

    private readonly HttpListener _server = new();
    private readonly string _baseUrl;

    public GlobalTvCatalogTests()
    {
        // A free loopback port: /index.m3u serves the index, any other path a page with no channels.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 makes the system pick a free port. The probe is stopped so that HttpListener can
        // bind to that port.
        _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _server.Prefixes.Add(_baseUrl);
        _server.Start();
        // Serves one request at a time on a background task. Once the listener is closed,
        // GetContextAsync throws and the loop ends.
        _ = Task.Run(async () =>
        {
            while (_server.IsListening)
            {
                try
                {
                    var context = await _server.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath == "/index.m3u" ? Index : "<html>Not here</html>");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
                catch (Exception) { return; }
            }
        });
    }

    [Fact]
    public async Task Fetch_caches_the_index_and_reads_it_as_the_Global_TV_list()
    {
        var result = await GlobalTvCatalog.FetchAsync(_baseUrl + "index.m3u", new Progress<string>());
        _server.Close();

        Assert.True(result.Success, result.Message);
        Assert.Equal("Downloaded 2 channels.", result.Message);
        Assert.NotNull(GlobalTvCatalog.CachedAtUtc);
        // The cache holds the downloaded bytes unchanged, so its size equals the index's UTF-8
        // byte count.
        Assert.Equal(Encoding.UTF8.GetByteCount(Index), GlobalTvCatalog.CacheBytes);

        var list = GlobalTvCatalog.LoadList()!;
        Assert.Equal("Global TV", list.Name);
        Assert.True(list.IsReadOnly);
        // For these CustomUrl channels, Url is the line after each EXTINF line, and numbering
        // follows file order from 1.
        Assert.Equal(new[] { "1 Alpha News https://example.com/alpha.m3u8", "2 Beta rtsp://example.com/beta" },
            list.Channels.Select(c => $"{c.Number} {c.Name} {c.Url}"));
    }

    [Fact]
    public async Task A_failed_fetch_keeps_the_cache_and_ClearCache_removes_it()
    {
        await GlobalTvCatalog.FetchAsync(_baseUrl + "index.m3u", new Progress<string>());
        var bytes = GlobalTvCatalog.CacheBytes;

        // The HTML page parses to no channels, so the fetch is refused before the cache is
        // written.
        Assert.False((await GlobalTvCatalog.FetchAsync(_baseUrl + "page.html", new Progress<string>())).Success);
        Assert.False((await GlobalTvCatalog.FetchAsync("not an address", new Progress<string>())).Success);
        _server.Close();
        // With the server closed, the download throws. FetchAsync catches the error and reports
        // failure.
        Assert.False((await GlobalTvCatalog.FetchAsync(_baseUrl + "index.m3u", new Progress<string>())).Success);
        // None of the three failures changed the cached file's size.
        Assert.Equal(bytes, GlobalTvCatalog.CacheBytes);

        GlobalTvCatalog.ClearCache();
        Assert.Null(GlobalTvCatalog.CachedAtUtc);
        Assert.Equal(0, GlobalTvCatalog.CacheBytes);
        Assert.Null(GlobalTvCatalog.LoadList());
    }
}
