/*
 * Info calls vanish from non-DEBUG builds; messages gain a "[debug]" prefix.
 */
using System.Diagnostics;

namespace RandomMoons;

internal static class DebugLog
{
    [Conditional("DEBUG")]
    public static void Info(string message)
    {
        RandomMoons.Logger.LogInfo("[debug] " + message);
    }
}
