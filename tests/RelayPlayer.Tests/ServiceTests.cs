/*
 * Tests the recording helpers: format lookup, file names, sout options, path and folder checks,
 * and byte formatting. It also tests deinterlace options, decoder plugin detection under the
 * program folder, and build metadata. The deinterlace test needs the native LibVLC library.
 */
using System.Globalization;
using System.Reflection;
using LibVLCSharp.Shared;
using RelayPlayer.Services;
using Xunit;

namespace RelayPlayer.Tests;

public class RecordingServiceTests
{
    [Fact]
    public void An_unknown_format_falls_back_to_MPEG_TS()
    {
        // Format lookup ignores case, and an unknown id falls back to "ts".
        Assert.Equal("ts", RecordingFormats.Find("nope").Id);
        Assert.Equal("mp4", RecordingFormats.Find("MP4").Id);
    }

    /// <summary>
    /// "/", "{" and "}" become "_". A name of only dots and spaces becomes "recording". An unknown
    /// format gives ".ts". The pattern expects the stem, then groups of four, two, two and six
    /// digits, then the extension.
    /// </summary>
    [Theory]
    [InlineData("News/{7}", "mp4", "News__7_", ".mp4")]
    [InlineData(" ... ", "ts", "recording", ".ts")]
    [InlineData("Sports", "unknown", "Sports", ".ts")]
    public void BuildFileName_sanitises_the_name_and_adds_time_and_extension(string name, string format, string stem, string extension)
    {
        Assert.Matches($"^{stem}_\\d{{4}}-\\d{{2}}-\\d{{2}}_\\d{{6}}\\{extension}$", RecordingService.BuildFileName(name, format));
    }

    [Fact]
    public void BuildFileName_caps_the_channel_part_at_60_characters()
    {
        // An 80-character name is cut to 60 characters before the underscore that precedes the
        // time.
        Assert.StartsWith(new string('a', 60) + "_", RecordingService.BuildFileName(new string('a', 80), "ts"));
    }

    [Fact]
    public void SoutOptions_duplicate_to_the_display_and_a_file()
    {
        // Backslashes become forward slashes, the path is quoted, and "mov" is muxed through
        // avformat. With allTracks the last option is ":sout-all", otherwise ":no-sout-all".
        Assert.Equal(new[] { ":sout=#duplicate{dst=display,dst=std{access=file,mux=avformat{mux=mov},dst=\"C:/Rec/a.mov\"}}", ":sout-all" },
            RecordingService.SoutOptions(@"C:\Rec\a.mov", "mov", allTracks: true));
        Assert.Equal(":no-sout-all", RecordingService.SoutOptions("/rec/a.ts", "ts", allTracks: false).Last());
    }

    [Fact]
    public void IsPathUsableInSout_refuses_sout_delimiters()
    {
        // A comma separates sout options, so a path containing one is refused and the problem
        // names the character. A usable path gives an empty problem.
        Assert.False(RecordingService.IsPathUsableInSout(@"C:\Rec,old", out var problem));
        Assert.Contains("','", problem);
        Assert.True(RecordingService.IsPathUsableInSout(@"C:\My Recordings", out problem));
        Assert.Equal("", problem);
    }

    [Fact]
    public void CheckDestination_reports_an_empty_a_missing_and_a_writable_folder()
    {
        Assert.Equal("No recording folder has been set.", RecordingService.CheckDestination(" ").Message);

        var folder = Directory.CreateTempSubdirectory("relayplayer-rec-").FullName;
        try
        {
            var missing = RecordingService.CheckDestination(Path.Combine(folder, "missing"));
            Assert.False(missing.Usable);
            Assert.Equal("That folder does not exist.", missing.Message);

            var usable = RecordingService.CheckDestination(folder);
            Assert.True(usable.Usable, usable.Message);
            Assert.True(usable.FreeBytes > 0);
            Assert.EndsWith(" free", usable.Message);
            // Checking that the folder can be written leaves no files behind.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    /// <summary>
    /// Units step by 1024, so 1536 bytes is 1.5 KB. TB is the largest unit, so 2048 TB is not
    /// turned into a larger unit.
    /// </summary>
    [Theory]
    [InlineData(500, "500 B")]
    [InlineData(1024, "1 KB")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(2048.0 * 1024 * 1024 * 1024 * 1024, "2048 TB")]
    public void FormatBytes_picks_the_unit(double bytes, string text)
    {
        // Fixes the decimal separator as "." so the expected text matches on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(text, RecordingService.FormatBytes(bytes));
    }
}

public class DeinterlaceTests
{
    [Fact]
    public void Find_ignores_case_and_falls_back_to_yadif()
    {
        // The lookup ignores case, and an unknown name falls back to "yadif".
        Assert.Equal("bob", Deinterlace.Find("BOB").Value);
        Assert.Equal("yadif", Deinterlace.Find("nope").Value);
    }

    [Fact]
    public void MediaOptions_follow_the_mode()
    {
        // On gives 1 plus the mode. Off gives 0 alone. Auto gives -1, and its unknown mode falls
        // back to yadif.
        Assert.Equal(new[] { ":deinterlace=1", ":deinterlace-mode=blend" }, Deinterlace.MediaOptions("On", "blend"));
        Assert.Equal(new[] { ":deinterlace=0" }, Deinterlace.MediaOptions("Off", "blend"));
        Assert.Equal(new[] { ":deinterlace=-1", ":deinterlace-mode=yadif" }, Deinterlace.MediaOptions("Auto", "unknown"));
    }

    [Fact]
    public void ApplyLive_sets_deinterlacing_on_a_real_player_and_fails_on_anything_else()
    {
        // A real player with video output off and quiet logging.
        using var libVlc = new LibVLC("--no-video", "--quiet");
        using var player = new MediaPlayer(libVlc);

        Assert.True(Deinterlace.ApplyLive(player, true, "bob"));
        Assert.True(Deinterlace.ApplyLive(player, false, "bob"));
        // Any object that is not a player gives false instead of throwing.
        Assert.False(Deinterlace.ApplyLive(new object(), true, "bob"));
    }
}

public class EngineDecodersTests
{
    [Fact]
    public void A_plugins_folder_under_the_program_folder_is_scanned_for_decoders()
    {
        var plugins = Path.Combine(AppContext.BaseDirectory, "engine", "plugins");
        Directory.CreateDirectory(Path.Combine(plugins, "codec"));
        // An empty file with the right name is enough for teletext to be detected. DVB subtitles
        // stay unavailable because no file for them exists.
        File.WriteAllText(Path.Combine(plugins, "codec", "libzvbi_plugin.dll"), "");
        try
        {
            Assert.True(EngineDecoders.TeletextAvailable);
            Assert.False(EngineDecoders.DvbSubtitlesAvailable);
            Assert.Equal(plugins, EngineDecoders.PluginsPath);
        }
        finally
        {
            // Removes the whole engine folder so later tests find no plugins.
            Directory.Delete(Path.Combine(AppContext.BaseDirectory, "engine"), recursive: true);
        }
    }
}

public class BrandingTests
{
    private static readonly Assembly App = typeof(Branding).Assembly;

    [Fact]
    public void Version_drops_the_build_suffix()
    {
        var informational = App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;

        // Version is the informational version up to the "+" build suffix.
        Assert.Equal(informational.Split('+')[0], Branding.Version);
    }

    [Fact]
    public void BuildDate_is_read_from_the_baked_metadata_and_a_fresh_build_is_zero_months_old()
    {
        var baked = App.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BuildDate").Value!;

        // BuildDate is the baked metadata string parsed with invariant culture and adjusted to
        // UTC.
        Assert.Equal(DateTime.Parse(baked, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal), Branding.BuildDate);
        Assert.Equal(DateTimeKind.Utc, Branding.BuildDate.Kind);
        Assert.Equal(0, Branding.AgeInMonths);
    }

    [Fact]
    public void LocalHelpPath_is_null_without_a_shipped_guide()
    {
        Assert.Null(Branding.LocalHelpPath);
    }
}
