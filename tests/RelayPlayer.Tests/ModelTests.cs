/*
 * Tests Channel URL building, change notification and cloning. It also tests the default library's
 * lists and lookup, and how a SAP session becomes a channel.
 */
using RelayPlayer.Models;
using RelayPlayer.Services;
using Xunit;

namespace RelayPlayer.Tests;

public class ChannelTests
{
    /// <summary>
    /// The rows show that a scheme and "@" in the address are stripped and rebuilt, and that the
    /// port is trimmed. An IPv6 host goes in without brackets, unicast drops the address, and HLS
    /// and custom URLs use the trimmed CustomUrl.
    /// </summary>
    [Theory]
    [InlineData(StreamKind.UdpMulticast, "udp://@239.0.0.1:1234", "1234", "udp://@239.0.0.1:1234")]
    [InlineData(StreamKind.UdpMulticast, "@239.0.0.1:1234", " 1234 ", "udp://@239.0.0.1:1234")]
    [InlineData(StreamKind.Rtp, "239.0.0.1:1234", "1234", "rtp://@239.0.0.1:1234")]
    [InlineData(StreamKind.Rtp, "ff02::1", "5004", "rtp://@ff02::1:5004")]
    [InlineData(StreamKind.UdpUnicast, "239.0.0.1", "5000", "udp://@:5000")]
    [InlineData(StreamKind.Hls, "239.0.0.1", "5000", "https://example.com/live.m3u8")]
    [InlineData(StreamKind.CustomUrl, "", "", "https://example.com/live.m3u8")]
    public void Url_is_built_for_each_kind(StreamKind kind, string address, string port, string url)
    {
        var channel = new Channel { Kind = kind, Address = address, Port = port, CustomUrl = " https://example.com/live.m3u8 " };

        Assert.Equal(url, channel.Url);
    }

    [Fact]
    public void Url_change_is_raised_by_each_field_it_is_built_from()
    {
        var channel = new Channel();
        var raised = new List<string?>();
        channel.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        channel.Kind = StreamKind.Rtp;
        channel.Address = "239.0.0.1";
        channel.Port = "5000";
        channel.CustomUrl = "http://example.com";
        channel.Name = "Renamed";

        // Each field that Url is built from raises its own change and then Url. Name raises only
        // itself.
        Assert.Equal(new[] { "Kind", "Url", "Address", "Url", "Port", "Url", "CustomUrl", "Url", "Name" }, raised);
    }

    [Fact]
    public void Clone_carries_every_field()
    {
        var channel = new Channel
        {
            Number = 9, Name = "News", Kind = StreamKind.Hls, Address = "239.0.0.1", Port = "5000",
            CustomUrl = "https://example.com/a.m3u8", IconPath = "icons/news.png", IsAudioOnly = true,
        };

        var copy = channel.Clone();

        Assert.NotSame(channel, copy);
        // Reflection compares every public property, so any property that Clone doesn't copy fails
        // this test.
        foreach (var property in typeof(Channel).GetProperties())
            Assert.Equal(property.GetValue(channel), property.GetValue(copy));
    }
}

public class ChannelLibraryTests
{
    [Fact]
    public void Default_library_has_Default_then_one_Favourites_and_lookups_fall_back_to_the_first()
    {
        var library = ChannelLibrary.CreateDefault();
        library.EnsureFavourites();

        Assert.Equal(new[] { "Default", "Favourites" }, library.Lists.Select(l => l.Name));
        Assert.True(library.Lists[1].IsFavourites);
        Assert.Same(library.Lists[1], library.GetList("favourites"));
        // The key "favourites" finds the favourites list, and an unknown key falls back to the
        // first list.
        Assert.Same(library.Lists[0], library.GetList("no such list"));
    }
}

public class SapSessionTests
{
    [Fact]
    public void ToChannel_names_an_unnamed_stream_after_its_address_and_port()
    {
        var session = new SapSession { Address = "239.1.1.1", Port = "5000", Kind = StreamKind.Rtp };

        var channel = session.ToChannel(7);

        Assert.Equal(7, channel.Number);
        // A session with no name is named "address:port".
        Assert.Equal("239.1.1.1:5000", channel.Name);
        Assert.Equal("rtp://@239.1.1.1:5000", channel.Url);
        Assert.Equal("Studio", new SapSession { Name = "Studio" }.ToChannel(1).Name);
    }
}
