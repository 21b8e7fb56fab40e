/*
 * Deinterlace turns the user's deinterlace mode and algorithm choice into LibVLC settings in two
 * ways: as option strings attached to media before it loads, and by calling SetDeinterlace on a
 * player that is already running. Both paths resolve the algorithm through Find, so an
 * unrecognised name is replaced by the first entry and never reaches the engine. ApplyLive takes
 * the player as a plain object and locates the method by reflection.
 */
using System.Collections;
using LibVLCSharp.Shared;

namespace RelayPlayer.Services;

/// <summary>
/// The deinterlace filter algorithms LibVLC offers. Values map to its deinterlace-mode option.
/// </summary>
public static class Deinterlace
{
    public const string DefaultAlgorithm = "yadif";
    public const string ModeAuto  = "Auto";
    public const string ModeOn    = "On";
    public const string ModeOff   = "Off";

    public sealed record Algorithm(string Value, string Label, string Description)
    {
        public override string ToString() => Label;
    }

    public static IReadOnlyList<Algorithm> Algorithms { get; } = new[]
    {
        new Algorithm("yadif",   "Yadif",   "Good quality and modest CPU. The sensible default for live television."),
        new Algorithm("yadif2x", "Yadif 2x","Yadif at double frame rate: smoothest motion, roughly twice the CPU."),
        new Algorithm("blend",   "Blend",   "Merges both fields. Very cheap, slightly soft. Good on weak hardware."),
        new Algorithm("x",       "X",       "Adaptive. Higher quality than blend, heavier than yadif."),
        new Algorithm("linear",  "Linear",  "Interpolates between lines. Cheap, softer than yadif."),
        new Algorithm("bob",     "Bob",     "Shows each field in turn at double rate. Smooth motion, visible line flicker."),
        new Algorithm("mean",    "Mean",    "Averages the two fields into half height. Fast, loses vertical detail."),
        new Algorithm("discard", "Discard", "Throws away one field. Fastest, halves vertical resolution."),
        new Algorithm("phosphor","Phosphor","Simulates a CRT. A stylistic choice rather than a practical one."),
    };

    /// <summary>
    /// The match ignores case and falls back to Algorithms[0] when nothing matches, including null:
    /// Find("BOB") returns Bob, while Find("sharp") returns Yadif.
    /// </summary>
    public static Algorithm Find(string value) =>
        Algorithms.FirstOrDefault(a => string.Equals(a.Value, value, StringComparison.OrdinalIgnoreCase)) ?? Algorithms[0];

    /// <summary>
    /// Media options that set deinterlacing at load time. Auto leaves detection to VLC;
    /// Off disables it; On applies the chosen algorithm.
    /// </summary>
    public static IEnumerable<string> MediaOptions(string mode, string algorithm)
    {
        // The mode comparison is case-sensitive, so "off" or "on" in lower case fall through to
        // the Auto branch.
        switch (mode)
        {
            case ModeOff:
                yield return ":deinterlace=0";
                break;
            case ModeOn:
                yield return ":deinterlace=1";
                yield return ":deinterlace-mode=" + Find(algorithm).Value;
                break;
            default: // Auto. Sent explicitly rather than left to the filter's unset state.
                yield return ":deinterlace=-1";
                yield return ":deinterlace-mode=" + Find(algorithm).Value;
                break;
        }
    }

    /// <summary>
    /// Applies deinterlacing to a playing player. Locates the SetDeinterlace overload by its
    /// parameter count and types.
    /// </summary>
    public static bool ApplyLive(object mediaPlayer, bool enabled, string algorithm)
    {
        try
        {
            var type = mediaPlayer.GetType();
            var value = Find(algorithm).Value;

            // Methods are taken in the order GetMethods returns them, and the first SetDeinterlace
            // whose parameters match one of the two accepted shapes is invoked. Any other overload
            // is skipped.
            foreach (var m in type.GetMethods())
            {
                if (m.Name != "SetDeinterlace") continue;
                var p = m.GetParameters();

                if (p.Length == 2 && p[0].ParameterType == typeof(int) && p[1].ParameterType == typeof(string))
                {
                    // When disabled, this passes 0 with a null algorithm, so the chosen algorithm
                    // is only sent while deinterlacing is on.
                    m.Invoke(mediaPlayer, new object?[] { enabled ? 1 : 0, enabled ? value : null });
                    return true;
                }
                if (p.Length == 1 && p[0].ParameterType == typeof(string))
                {
                    m.Invoke(mediaPlayer, new object?[] { enabled ? value : null });
                    return true;
                }
            }
        }
        catch { }

        // Reached when no overload has a matching shape, or when reflection or the invoked call
        // throws, since the empty catch swallows every exception.
        return false;
    }
}
