using System;
using System.Text;
using HarmonyLib;
using RandomMoons.Moons;
using Unity.Netcode;
using UnityEngine;

namespace RandomMoons.Patches;

// A lobby is tagged with the mod's GUID when it's created, refused by
// LobbyDataIsJoinable when the tag's missing (the host isn't running the mod), and a client
// announces itself on connection, turned away when the host can tell it doesn't.
[HarmonyPatch(typeof(GameNetworkManager))]
public class ModCheckPatch
{
    // A character that can't be part of a GUID.
    private const char Separator = ',';

    [HarmonyPatch(nameof(GameNetworkManager.SteamMatchmaking_OnLobbyCreated))]
    [HarmonyPostfix]
    private static void MarkTheLobbyAsRandomMoons(Steamworks.Result result, ref Steamworks.Data.Lobby lobby)
    {
        // Only a successfully created lobby gets the tag. Its value is the version, but only the
        // tag's presence is checked.
        if (result != Steamworks.Result.OK)
        {
            return;
        }

        lobby.SetData(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_VERSION);
    }

    [HarmonyPatch(nameof(GameNetworkManager.LobbyDataIsJoinable))]
    [HarmonyPostfix]
    private static void RefuseLobbiesWithoutRandomMoons(ref Steamworks.Data.Lobby lobby, ref bool __result)
    {
        // Vanilla already refused it.
        if (!__result)
        {
            return;
        }

        // A lobby without the tag was made by a host that isn't running this mod.
        if (!string.IsNullOrEmpty(lobby.GetData(PluginInfo.PLUGIN_GUID)))
        {
            return;
        }

        __result = false;
        // Shows the reason for the refusal on the loading screen.
        UnityEngine.Object.FindObjectOfType<MenuManager>()
            .SetLoadingScreen(false, Steamworks.RoomEnter.DoesntExist,
                "The server host isn't running the Random Moons mod.");

        RandomMoons.Logger.LogInfo($"Refused lobby {lobby.Id}: its host isn't running " +
                              $"{PluginInfo.PLUGIN_NAME}.");
    }

    [HarmonyPatch(nameof(GameNetworkManager.SetConnectionDataBeforeConnecting))]
    [HarmonyPostfix]
    private static void AnnounceRandomMoons()
    {
        var config = NetworkManager.Singleton.NetworkConfig;

        // The GUID is appended to the existing connection data, so other mods' entries survive.
        // Empty data becomes the separator plus the GUID, which the Split on the host still
        // matches.
        var mods = Encoding.ASCII.GetString(config.ConnectionData);

        config.ConnectionData = Encoding.ASCII.GetBytes(mods + Separator + PluginInfo.PLUGIN_GUID);
    }

    [HarmonyPatch(nameof(GameNetworkManager.ConnectionApproval))]
    [HarmonyPostfix]
    private static void TurnAwayClientsWithoutRandomMoons(
        ref NetworkManager.ConnectionApprovalRequest request,
        NetworkManager.ConnectionApprovalResponse response)
    {
        // The host's own connection, or one vanilla already refused.
        if (request.ClientNetworkId == NetworkManager.Singleton.LocalClientId || !response.Approved)
        {
            return;
        }

        // The GUID has to be a whole entry between separators. A GUID that is only part of an
        // entry doesn't count.
        var mods = Encoding.ASCII.GetString(request.Payload).Split(Separator);
        if (Array.IndexOf(mods, PluginInfo.PLUGIN_GUID) >= 0)
        {
            return;
        }

        response.Approved = false;
        response.Reason = "This lobby requires the Random Moons mod.";

        RandomMoons.Logger.LogInfo($"Turned away client {request.ClientNetworkId}: {PluginInfo.PLUGIN_NAME} isn't loaded.");
    }
}
