/*
 * Checks that AddressNormaliser splits a pasted host and port, refuses bad ports, applies address
 * rules by stream kind, and accepts only full URLs with a scheme.
 */
using RelayPlayer.Models;
using RelayPlayer.Services;
using Xunit;

namespace RelayPlayer.Tests;

public class AddressNormaliserTests
{
    /// <summary>
    /// First row: the empty port box takes the port from the pasted address. Second row: a typed
    /// port wins over the pasted one. Third row: the IPv6 address has several colons, so PastedPort
    /// can't match and both values pass through.
    /// </summary>
    [Theory]
    [InlineData("udp://@239.0.0.1:1234", "", "239.0.0.1", "1234")]
    [InlineData(" 239.0.0.1:1234 ", " 5000 ", "239.0.0.1", "5000")]
    [InlineData("ff02::1", "5000", "ff02::1", "5000")]
    public void A_pasted_address_is_split_into_host_and_port(string address, string port, string host, string cleanPort)
    {
        var result = AddressNormaliser.Normalise(address, port, StreamKind.UdpMulticast);

        Assert.True(result.IsValid, result.Error);
        Assert.Equal(host, result.Address);
        Assert.Equal(cleanPort, result.Port);
        Assert.Null(result.Warning);
    }

    /// <summary>
    /// The rows are refused in turn as empty, as not all digits under NumberStyles.None, and as
    /// above 65535.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("12a")]
    [InlineData("65536")]
    public void A_bad_port_is_refused(string port)
    {
        var result = AddressNormaliser.Normalise("239.0.0.1", port, StreamKind.Rtp);

        Assert.False(result.IsValid);
        Assert.NotNull(result.Error);
    }

    [Fact]
    public void Address_rules_follow_the_stream_kind()
    {
        // Unicast ignores the address, so it gets a note and no multicast warning.
        var unicast = AddressNormaliser.Normalise("192.0.2.1", "5000", StreamKind.UdpUnicast);
        Assert.True(unicast.IsValid);
        Assert.Null(unicast.Warning);
        Assert.NotNull(unicast.Note);

        var notMulticast = AddressNormaliser.Normalise("192.0.2.1", "5000", StreamKind.UdpMulticast);
        Assert.True(notMulticast.IsValid);
        Assert.NotNull(notMulticast.Warning);

        // A host name doesn't parse as an IP address, so no multicast warning is raised.
        Assert.Null(AddressNormaliser.Normalise("tv.example.com", "5000", StreamKind.Rtp).Warning);
        Assert.False(AddressNormaliser.Normalise("", "5000", StreamKind.UdpMulticast).IsValid);
        // An empty address is an error only for multicast. RTP with no address listens locally.
        Assert.True(AddressNormaliser.Normalise("", "5000", StreamKind.Rtp).IsValid);
    }

    /// <summary>
    /// The second row is not absolute. The third row fails the check that the text starts with its
    /// scheme and "://", even where Uri parses it as a file URI.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("example.com/live.m3u8")]
    [InlineData("/srv/live.m3u8")]
    public void An_empty_or_malformed_url_is_refused(string url)
    {
        Assert.False(AddressNormaliser.NormaliseUrl(url).IsValid);
    }

    [Fact]
    public void A_good_url_passes_through_trimmed()
    {
        var result = AddressNormaliser.NormaliseUrl("  rtsp://example.com:554/live?a=1  ");

        Assert.True(result.IsValid);
        Assert.Equal("rtsp://example.com:554/live?a=1", result.Address);
    }
}
