using System.Diagnostics;

namespace RelayPlayer.Views;

/// <summary>
/// Links from the program's windows. Only Open is used so far; there is no About screen yet.
/// </summary>
public static class AboutWindow
{
    /// <summary>Opens the address in the default browser.</summary>
    public static void Open(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
}
