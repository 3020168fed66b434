using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RandomMoons.Moons;
using Unity.Netcode;

namespace RandomMoons.Patches;

/// <summary>
/// Keeps the lobby's offer in step with the round, and refuses the host's routes to a moon
/// that isn't offered.
/// </summary>
[HarmonyPatch(typeof(StartOfRound))]
public class StartOfRoundPatch {
    /// <summary>
    /// Starts the round from the right offer: the host clears it, a client puts the one it
    /// received in force.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.Start))]
    [HarmonyPrefix]
    private static void StartWithThisLobbysOffer(StartOfRound __instance) {
        // Offer is static, so it outlives a lobby. The host starts with none in force until the
        // save loads. A client puts the host's last published value in force rather than keep what
        // its static state held.
        if (__instance.IsServer) {
            Offer.Clear();
        } else {
            OfferSync.PutReceivedInForce();
        }
    }

    /// <summary>
    /// After the save's planet has been set: loads this lobby's offer.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.SetTimeAndPlanetToSavedSettings))]
    [HarmonyPostfix]
    private static void LoadTheOfferWhenTheSaveLoads(StartOfRound __instance) {
        // A challenge file loads no offer. On the host it stays cleared from Start, so no route is
        // refused.
        if (__instance.isChallengeFile) {
            return;
        }

        Draws.Load(__instance);
    }

    /// <summary>
    /// As the ship arrives back in orbit: the host runs the day's draw.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.SetShipReadyToLand))]
    [HarmonyPostfix]
    private static void DrawBackInOrbit(StartOfRound __instance) {
        // Only the host draws; clients get the result through OfferSync.
        if (!__instance.IsServer || __instance.isChallengeFile) {
            return;
        }

        Draws.Run(__instance, atLoad: false);
    }

    /// <summary>
    /// Adds a check to the host's route handling, so a moon that isn't offered isn't routed
    /// to, whoever asked.
    /// </summary>
    [HarmonyPatch(nameof(StartOfRound.ChangeLevelServerRpc))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> RefuseRoutesToMoonsNotOffered(IEnumerable<CodeInstruction> instructions) {
        // Stops on the branch that follows the isChallengeFile load. ThrowIfInvalid fails the
        // patch at load rather than inserting at the wrong place when the method's code differs.
        CodeMatcher matcher = new CodeMatcher(instructions)
            .MatchForward(
                true,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(StartOfRound), nameof(StartOfRound.isChallengeFile))),
                new CodeMatch(instruction => instruction.Branches(out _)))
            .ThrowIfInvalid("Couldn't find the host's route check in StartOfRound.ChangeLevelServerRpc.");
        // The inserted check jumps to this same label, so a refused route leaves by the path the
        // game takes for a challenge file.
        Label route = (Label)matcher.Operand;

        // Inserted right after that branch. Argument 1 is the RPC's level id (argument 0 is the
        // instance), and a true from IsNotOffered takes the jump.
        return matcher
            .Advance(1)
            .Insert(
                new CodeInstruction(OpCodes.Ldarg_1),
                CodeInstruction.Call(typeof(StartOfRoundPatch), nameof(IsNotOffered)),
                new CodeInstruction(OpCodes.Brtrue, route))
            .InstructionEnumeration();
    }

    /// <summary>
    /// True refuses the route. False when no offer is in force, when the id is outside levels, or
    /// when the moon's predicate wasn't taken over.
    /// </summary>
    private static bool IsNotOffered(int levelId) {
        OfferPredicate moon = MoonHiding.FindNotOffered(levelId);
        if (moon == null) {
            return false;
        }

        RandomMoons.Logger.LogInfo($"Refused a route to {moon.Moon.GetNumberlessPlanetName()}: it isn't offered. The credits go back to the crew.");
        return true;
    }
}
