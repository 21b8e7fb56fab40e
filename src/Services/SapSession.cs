using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using RelayPlayer.Models;

namespace RelayPlayer.Services;

/// <summary>
/// A stream seen in an SAP announcement. This is only a candidate - acting on every
/// announcement would keep a school's channel list rewriting itself whenever any device
/// anywhere on the network mentioned a stream.
/// </summary>
public sealed class SapSession
{
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Address { get; init; } = "";
    public string Port { get; init; } = "";
    public StreamKind Kind { get; init; }
    public string Tool { get; init; } = "";
    /// <summary>
    /// Settable, unlike the other properties, so a repeat announcement can refresh it on the
    /// existing instance.
    /// </summary>
    public DateTime LastSeenUtc { get; set; } = DateTime.UtcNow;
    public string Origin { get; init; } = "";

    public Channel ToChannel(int number) => new()
    {
        Number = number,
        Name = Name.Length > 0 ? Name : Address + ":" + Port,
        Kind = Kind,
        Address = Address,
        Port = Port
    };
}
