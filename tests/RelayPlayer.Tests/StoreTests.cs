/*
 * Tests the library store's save, load, migration, quarantine, import and export, and the settings
 * file. Every test runs in its own temporary data folder through DataFolderTests. Because
 * AppPaths.Folder is one static value, tests run one at a time so their folders don't overwrite
 * each other.
 */
using System.Text.Json;
using RelayPlayer.Models;
using RelayPlayer.Services;
using Xunit;

// AppPaths.Folder is process-wide, so tests that point it at their own folder run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RelayPlayer.Tests;

/// <summary>Points AppPaths at a fresh temporary folder for each test.</summary>
public abstract class DataFolderTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so the folder exists by the time
    /// AppPaths is pointed at it.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory("relayplayer-").FullName;

    protected DataFolderTests() => AppPaths.Folder = Folder;

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test's files
    /// are removed.
    /// </summary>
    public void Dispose() => Directory.Delete(Folder, recursive: true);

    protected string Write(string name, string text)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllText(path, text);
        return path;
    }
}

public class ChannelLibraryStoreTests : DataFolderTests
{
    [Fact]
    public void Shipped_sample_imports_with_one_channel_of_each_kind()
    {
        // The sample is expected in the test output folder. Its channels must follow StreamKind's
        // declaration order, one of each kind. The length check only confirms that each kind
        // builds a URL longer than a bare scheme.
        var list = ChannelLibraryStore.ImportList(Path.Combine(AppContext.BaseDirectory, "channels.sample.json"));

        Assert.NotNull(list);
        Assert.Equal(Enum.GetValues<StreamKind>(), list.Channels.Select(c => c.Kind));
        Assert.All(list.Channels, c => Assert.True(c.Url.Length > 8, c.Url));
    }

    [Fact]
    public void Save_then_load_gives_the_library_back_with_kinds_by_name()
    {
        var library = ChannelLibrary.CreateDefault();
        library.Lists[0].Channels.Add(new Channel { Number = 3, Name = "Studio", Kind = StreamKind.Rtp, Address = "239.1.2.3", Port = "5004" });

        Assert.True(ChannelLibraryStore.Save(library));
        // Kinds are written as names, not numbers.
        Assert.Contains("\"Kind\": \"Rtp\"", File.ReadAllText(AppPaths.LibraryPath));

        var loaded = ChannelLibraryStore.Load();
        Assert.Equal(new[] { "Default", "Favourites" }, loaded.Lists.Select(l => l.Name));
        // List Ids survive a save and load, unlike an import.
        Assert.Equal(library.Lists[1].Id, loaded.Lists[1].Id);
        Assert.Equal("rtp://@239.1.2.3:5004", Assert.Single(loaded.Lists[0].Channels).Url);
    }

    [Fact]
    public void Load_migrates_a_v10_channel_file_into_one_Default_list()
    {
        Write("channels.json", """[{ "Number": 1, "Name": "Old", "Kind": "Hls", "CustomUrl": "https://example.com/a.m3u8" }]""");

        var library = ChannelLibraryStore.Load();

        var list = Assert.Single(library.Lists);
        Assert.Equal("Default", list.Name);
        Assert.Equal("Old", Assert.Single(list.Channels).Name);
        // Migration renames the old file to channels.v10.bak and writes library.json. The result
        // holds only Default, with no favourites list.
        Assert.True(File.Exists(Path.Combine(Folder, "channels.v10.bak")));
        Assert.False(File.Exists(AppPaths.LegacyChannelsPath));
        Assert.True(File.Exists(AppPaths.LibraryPath));
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("""{ "Lists": [] }""")]
    public void Load_quarantines_a_damaged_library_and_returns_the_default(string text)
    {
        Write("library.json", text);

        var library = ChannelLibraryStore.Load();

        Assert.Equal(new[] { "Default", "Favourites" }, library.Lists.Select(l => l.Name));
        Assert.False(File.Exists(AppPaths.LibraryPath));
        // The damaged file is the only file starting with "library" and keeps its content
        // unchanged. The default library was not written back.
        Assert.Equal(text, File.ReadAllText(Assert.Single(Directory.GetFiles(Folder, "library*"))));
    }

    [Fact]
    public void Import_reads_a_bare_array_or_a_list_and_refuses_a_broken_file()
    {
        var array = ChannelLibraryStore.ImportList(Write("sports.json", """[{ "Name": "Match", "Kind": "UdpUnicast", "Port": "5000" }]"""));
        // A bare array takes its list name from the file name without the extension.
        Assert.Equal("sports", array!.Name);
        Assert.Equal("udp://@:5000", Assert.Single(array.Channels).Url);

        var list = ChannelLibraryStore.ImportList(Write("list.json", """{ "Id": "abc", "Name": "Films", "Channels": [] }"""));
        Assert.Equal("Films", list!.Name);
        // An imported list gets a fresh Id rather than the file's.
        Assert.NotEqual("abc", list.Id);

        Assert.Null(ChannelLibraryStore.ImportList(Write("broken.json", "[{")));
        Assert.Null(ChannelLibraryStore.ImportList(Path.Combine(Folder, "missing.json")));
    }

    [Fact]
    public void Export_then_import_gives_the_list_back_and_a_bad_path_fails()
    {
        var list = new ChannelList { Name = "Radio", Channels = { new Channel { Name = "One", Kind = StreamKind.CustomUrl, CustomUrl = "http://example.com/one", IsAudioOnly = true } } };
        var path = Path.Combine(Folder, "out", "radio.json");

        Assert.True(ChannelLibraryStore.ExportList(list, path));
        var back = ChannelLibraryStore.ImportList(path)!;

        Assert.Equal("Radio", back.Name);
        Assert.NotEqual(list.Id, back.Id);
        Assert.True(Assert.Single(back.Channels).IsAudioOnly);
        // A path under an existing file can't be created, so the export returns false.
        Assert.False(ChannelLibraryStore.ExportList(list, Path.Combine(path, "under-a-file.json")));
    }
}

public class AppSettingsTests : DataFolderTests
{
    [Fact]
    public void Save_then_load_gives_the_settings_back_and_a_damaged_file_gives_defaults()
    {
        // The Utc kind lets the value compare equal after the round trip.
        var accepted = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        Assert.True(new AppSettings { GlobalTvUrl = "https://example.com/index.m3u", GlobalTvAcceptedUtc = accepted }.Save());

        var loaded = AppSettings.Load();
        Assert.Equal("https://example.com/index.m3u", loaded.GlobalTvUrl);
        Assert.Equal(accepted, loaded.GlobalTvAcceptedUtc);

        Write("settings.json", "{ broken");
        // Damaged settings give the defaults, so the timestamp is null.
        Assert.Null(AppSettings.Load().GlobalTvAcceptedUtc);
    }
}
