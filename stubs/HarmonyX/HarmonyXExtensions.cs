// Stand-in for the two HarmonyX members src/ calls that Lib.Harmony lacks; each hands on to Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);

    public static CodeMatcher MatchForward(this CodeMatcher matcher, bool useEnd, params CodeMatch[] matches) =>
        useEnd ? matcher.MatchEndForward(matches) : matcher.MatchStartForward(matches);
}
