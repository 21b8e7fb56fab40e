using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RelayPlayer.Services;

/// <summary>
/// Container formats RelayPlayer offers for recording. The input stream is never
/// transcoded, so the chosen format only decides how those frames are wrapped.
/// </summary>
public static class RecordingFormats
{
    public const string DefaultId = "ts";

    /// <summary>
    /// An id that matches no entry, including null or empty, falls back to the first entry, so
    /// callers always get a usable format and never null.
    /// </summary>
    public static Format Find(string id) =>
        All.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase)) ?? All[0];

    /// <summary>
    /// Order matters: Find falls back to index 0, so the first entry is the effective default and
    /// should stay in step with DefaultId.
    /// </summary>
    public static IReadOnlyList<Format> All { get; } = new[]
    {
        new Format("ts", ".ts", "ts", "MPEG-TS  (recommended)",
            "Written continuously, so a recording survives a crash or power loss and can still be played. " +
            "This is what broadcast streams already are, so nothing is repackaged."),
        new Format("mp4", ".mp4", "mp4", "MP4", "Widest compatibility with editors and players. The index is written when " +
            "recording stops, so a file cut short by a crash may not open."),
        new Format("ps", ".mpg", "ps", "MPEG Program Stream", "Older MPEG container. Useful for legacy playout equipment " +
            "that will not read TS."),
        new Format("mov", ".mov", "avformat{mux=mov}", "QuickTime MOV", "For editing suites that prefer MOV. Same caveat as " +
            "MP4 about being closed cleanly.")
    };

    public sealed record Format(string Id, string Extension, string Mux, string Label, string Description)
    {
        /// <summary>
        /// Returning the label lets a format object be bound directly into a list or combo box.
        /// </summary>
        public override string ToString() => Label;
    }
}

/// <summary>
/// Builds the libVLC sout chain that records the live feed to disk. It does NOT run any
/// filter or transcode - the source stream is copied through untouched.
///
/// The chain is added as playback options on the same Media that is displayed, so a
/// single opened stream feeds both the screen and the file. That avoids connecting to
/// the source twice, which matters for UDP and for sources that limit connections.
/// </summary>
public static class RecordingService
{
    // Characters that are illegal in many sout string values are replaced here rather than
    // escaped, because libVLC's escaping rules differ for command-line vs string options.
    private static readonly char[] SoutDelimiters = { '{', '}', ',', '\'', '"' };

    /// <summary>
    /// File name only, sanitised for Windows. Kept separate from the full path because
    /// the UI shows the destination folder once rather than repeating it per row.
    /// </summary>
    public static string BuildFileName(string channelName, string formatId)
    {
        // An unknown format id still yields a valid extension through Find's fallback.
        var format = RecordingFormats.Find(formatId);
        var baseName = Sanitise(channelName);

        // If the channel name sanitises down to nothing, fall back to a stable name
        // rather than producing a file name that starts with the timestamp separator.
        if (baseName.Length == 0)
        {
            baseName = "recording";
        }

        // Only the channel part is capped at 60 characters; the timestamp and extension are always
        // appended in full.
        if (baseName.Length > 60)
        {
            baseName = baseName[..60];
        }
        // Local time to the second, so two recordings of one channel started within the same
        // second get the same name.
        return $"{baseName}_{DateTime.Now:yyyy-MM-dd_HHmmss}{format.Extension}";
    }

    /// <summary>Full destination path, assuming the file name has already been validated.</summary>
    public static string BuildFullPath(string folder, string channelName, string formatId) =>
        Path.Combine(folder, BuildFileName(channelName, formatId));

    /// <summary>
    /// The sout option set: the stream is duplicated to the display and to a file,
    /// wrapped in the chosen container without transcoding.
    /// </summary>
    public static IEnumerable<string> SoutOptions(string fullPath, string formatId, bool allTracks)
    {
        var format = RecordingFormats.Find(formatId);

        // Braces are doubled to emit literal ones. Backslashes become forward slashes, so a folder
        // C:\Rec gives dst="C:/Rec/name.ts" inside std{...}.
        var chain = $":sout=#duplicate{{dst=display,dst=std{{access=file,mux={format.Mux}," +
                    $"dst=\"{fullPath.Replace('\\', '/')}\"}}}}";
        // The chain must be yielded before the track option; both are meant to be added to the
        // same Media.
        yield return chain;

        // :sout-all keeps every elementary stream in the recording rather than only the
        // selected ones; :no-sout-all records just the selected tracks.
        yield return allTracks ? ":sout-all" : ":no-sout-all";
    }

    /// <summary>
    /// Returns false with a message when the folder path contains a character that the
    /// sout chain has no safe escaping for. Quoting the path in the sout string is
    /// enough for ordinary spaces, but these cannot be neutralised without risking a
    /// silently corrupted destination, so the user is asked to pick a different folder.
    /// </summary>
    public static bool IsPathUsableInSout(string path, out string problem)
    {
        // These are the same characters as SoutDelimiters; a path carrying any of them would end a
        // sout value early.
        foreach (var c in new[] { '{', '}', ',', '"', '\'' })
        {
            if (path.Contains(c))
            {
                problem = $"The folder path contains a '{c}', which cannot be used for recording. " +
                          "Choose a folder without that character.";
                return false;
            }
        }
        // Cleared on success so the out value is never stale text.
        problem = "";
        return true;
    }

    /// <summary>
    /// Result of checking that a folder can actually take a recording, so a missing share
    /// or a locked recordings tree is reported up front instead of failing silently.
    /// </summary>
    public sealed class DestinationCheck
    {
        public bool Usable;
        public string Message = "";
        public bool IsNetworkPath;
        /// <summary>
        /// -1 means the free space could not be read, which the message step shows as "Ready"
        /// instead of a size.
        /// </summary>
        public long FreeBytes = -1;
    }

    public static DestinationCheck CheckDestination(string folder)
    {
        var result = new DestinationCheck();
        if (string.IsNullOrWhiteSpace(folder))
        {
            result.Message = "No recording folder has been set.";
            return result;
        }
        try
        {
            // A leading double backslash marks a UNC path; drive letters are checked separately
            // because they can map to shares too.
            result.IsNetworkPath = folder.StartsWith(@"\\", StringComparison.Ordinal)
                                   || IsMappedNetworkDrive(folder);
            if (!Directory.Exists(folder))
            {
                result.Message = result.IsNetworkPath
                    ? @"That network location cannot be reached. Check the share is available and that this account can open it."
                    : @"That folder does not exist.";
                return result;
            }

            // Actually write something. A folder that exists can still refuse new files
            // (common on read-only shares and locked-down servers), and only a real write
            // attempt finds that out before the user sits through a recording that lost data.
            var probe = Path.Combine(folder, $".relayplayer-write-test-{Guid.NewGuid():N}");
            // The probe name carries a new GUID, so concurrent checks or leftovers never collide
            // with a real file.
            File.WriteAllText(probe, "");
            // Deleted straight away; if the delete throws, the folder is reported unusable even
            // though the write succeeded.
            File.Delete(probe);

            // Free space is read only after the write test, so a readable size never implies the
            // folder takes files.
            result.FreeBytes = FreeSpace(folder);
            result.Usable = true;
            result.Message = result.FreeBytes >= 0
                ? $"{FormatBytes(result.FreeBytes)} free"
                : "Ready";
            if (result.IsNetworkPath)
            {
                result.Message += ". Network location - recording will stop if the share drops out.";
            }
        }
        catch (UnauthorizedAccessException)
        {
            result.Message = "This account does not have permission to write there.";
        }
        catch (Exception ex)
        {
            result.Message = "Cannot write to that folder: " + ex.Message;
        }
        return result;
    }

    private static bool IsMappedNetworkDrive(string path)
    {
        // A drive letter can be a mapped network share, which still falls over when the
        // share goes away. Best effort only - UNC paths are the common case.
        try
        {
            var root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root))
            {
                return false;
            }
            var info = new DriveInfo(root);
            // Any failure below reports false, so an unreadable drive is treated as local.
            return info.DriveType == DriveType.Network;
        }
        catch
        {
            return false;
        }
    }

    private static long FreeSpace(string folder)
    {
        try
        {
            var root = Path.GetPathRoot(folder);
            if (string.IsNullOrEmpty(root))
            {
                return -1;
            }
            return new DriveInfo(root).AvailableFreeSpace;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>Human-readable size, for both the disk-space readout and the file list.</summary>
    public static string FormatBytes(double bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        var i = 0;
        // Stops at TB, so larger values stay in TB, e.g. 1536 gives "1.5 KB" and 2048 TB stays
        // "2048 TB".
        while (bytes >= 1024 && i < units.Length - 1)
        {
            bytes /= 1024;
            i++;
        }
        // One optional decimal place: 1024 shows as "1 KB", not "1.0 KB".
        return $"{bytes:0.#} {units[i]}";
    }

    private static string Sanitise(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sb = new StringBuilder(name.Length);
        foreach (var ch in name)
        {
            // Replacing (not dropping) keeps "News/7" distinct from "News7".
            sb.Append(invalid.Contains(ch) || SoutDelimiters.Contains(ch) ? '_' : ch);
        }
        // Windows does not keep trailing dots or spaces in file names, so they are trimmed; this
        // can leave an empty string, which the caller replaces.
        return sb.ToString().Trim().TrimEnd('.');
    }
}
