/*
 * Hooks the game's save and save reset on the host: a save writes the current offer with it, and a
 * reset forgets the Absences and deletes this mod's keys. Clients do neither.
 */
using HarmonyLib;

namespace RandomMoons.Patches;

[HarmonyPatch(typeof(GameNetworkManager))]
public class GameNetworkManagerPatch
{
    [HarmonyPatch(nameof(GameNetworkManager.SaveGameValues))]
    [HarmonyPostfix]
    private static void SaveTheOffer(GameNetworkManager __instance)
    {
        if (!__instance.isHostingGame)
        {
            return;
        }

        Draws.Save();
    }

    [HarmonyPatch(nameof(GameNetworkManager.ResetSavedGameValues))]
    [HarmonyPostfix]
    private static void ForgetTheAbsences(GameNetworkManager __instance)
    {
        if (!__instance.isHostingGame)
        {
            return;
        }

        Draws.ForgetAbsences();
    }
}
