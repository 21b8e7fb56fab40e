using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using RelayPlayer.Models;

namespace RelayPlayer.Services;

/// <summary>
/// Checks and tidies the address, port and URL typed or pasted into the channel edit window.
/// </summary>
public static class AddressNormaliser
{
    public sealed class Result
    {
        public string Address { get; init; } = "";
        public string Port { get; init; } = "";
        public string? Error { get; init; }
        public string? Warning { get; init; }
        public string? Note { get; init; }
        public bool IsValid => Error == null;
    }

    // A VLC address such as "udp://@239.0.0.1:1234": optional scheme and "@", a host with no colon,
    // then the port. An IPv6 address has more colons and never matches.
    private static readonly Regex PastedPort = new(@"^(?:[A-Za-z][A-Za-z0-9+.-]*://)?@?[^:/]*:(\d+)(?:/|$)");

    /// <summary>
    /// Gives back the bare host, moving a port pasted with it into an empty port box, and checks
    /// both for the stream kind.
    /// </summary>
    public static Result Normalise(string address, string port, StreamKind kind)
    {
        var raw = (address ?? "").Trim();
        var host = Channel.CleanHost(raw);
        var portText = (port ?? "").Trim();
        if (portText.Length == 0 && PastedPort.Match(raw) is { Success: true } match)
            portText = match.Groups[1].Value;

        string? error = null, warning = null, note = null;
        if (kind == StreamKind.UdpUnicast)
        {
            if (host.Length > 0) note = "The address is not used: UDP unicast listens on this computer's port.";
        }
        else if (host.Length == 0)
        {
            // "rtp://@:port" listens locally, so only multicast needs an address.
            if (kind == StreamKind.UdpMulticast) error = "Enter the multicast address, e.g. 239.0.0.1.";
        }
        else if (IPAddress.TryParse(host, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork
                 && ip.GetAddressBytes()[0] is < 224 or > 239)
        {
            warning = $"{host} is not a multicast address (224.0.0.0 to 239.255.255.255).";
        }

        if (error == null && portText.Length == 0)
            error = "Enter the port number.";
        else if (error == null && !(int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out var number)
                                    && number is >= 1 and <= 65535))
            error = "The port must be a whole number from 1 to 65535.";

        return new Result { Address = host, Port = portText, Error = error, Warning = warning, Note = note };
    }

    /// <summary>Trims the URL and checks it is an absolute address with a scheme.</summary>
    public static Result NormaliseUrl(string url)
    {
        var text = (url ?? "").Trim();
        string? error = null;
        if (text.Length == 0)
            error = "Enter the stream's URL.";
        else if (!Uri.TryCreate(text, UriKind.Absolute, out var uri)
                 || !text.StartsWith(uri.Scheme + "://", StringComparison.OrdinalIgnoreCase))
            error = "Enter a full URL with its scheme, e.g. https://example.com/live/stream.m3u8.";

        return new Result { Address = text, Error = error };
    }
}
