/*
 * After the terminal parses a sentence, a node whose buyRerouteToMoon is -2 becomes the refusal
 * node of the moon it names, if that moon isn't offered.
 */
using HarmonyLib;
using RandomMoons.Moons;
using UnityEngine;

namespace RandomMoons.Patches;

/// <summary>
/// Refuses the terminal's route to a moon that isn't offered.
/// </summary>
[HarmonyPatch(typeof(Terminal))]
public class TerminalPatch {
    [HarmonyPatch(nameof(Terminal.ParsePlayerSentence))]
    [HarmonyPostfix]
    private static void RefuseRoutesToMoonsNotOffered(ref TerminalNode __result) {
        if (__result == null || __result.buyRerouteToMoon != -2) {
            return;
        }

        // displayPlanetInfo is read as an index into StartOfRound's levels. The result is null
        // when no offer is active, the index is out of range, or the moon is offered.
        OfferPredicate moon = MoonHiding.FindNotOffered(__result.displayPlanetInfo);
        if (moon != null) {
            __result = moon.Refusal;
        }
    }
}
