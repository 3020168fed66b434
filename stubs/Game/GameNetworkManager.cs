// Stand-in for the game's network manager: its own save keys, lobby and connection checks, each a method
// the plugin patches and so kept from inlining.
using System.Runtime.CompilerServices;
using System.Text;
using Steamworks;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public const string VersionKey = "FileGameVers";
    public const string PlanetKey = "PlanetIndex";
    public const string QuotaKey = "QuotasFulfilled";
    public const int GameVersion = 1;

    public GameNetworkManager() => Instance = this;

    public static GameNetworkManager Instance { get; private set; }

    public string currentSaveFileName = "LCSaveFile1";
    public bool isHostingGame;

    /// <summary>
    /// One of the game's own saved numbers, 0 when the save doesn't hold it.
    /// </summary>
    public int LoadGameValue(string key) => ES3.KeyExists(key, currentSaveFileName) ? ES3.Load<int>(key, currentSaveFileName) : 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameValues()
    {
        if (!isHostingGame)
        {
            return;
        }

        var round = StartOfRound.Instance;
        ES3.Save(VersionKey, GameVersion, currentSaveFileName);
        ES3.Save(PlanetKey, System.Array.IndexOf(round.levels, round.currentLevel), currentSaveFileName);
        ES3.Save(QuotaKey, TimeOfDay.Instance.timesFulfilledQuota, currentSaveFileName);
    }

    /// <summary>
    /// The crew was fired: the save starts over.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues()
    {
        ES3.DeleteKey(PlanetKey, currentSaveFileName);
        ES3.DeleteKey(QuotaKey, currentSaveFileName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SteamMatchmaking_OnLobbyCreated(Result result, Lobby lobby)
    {
        if (result == Result.OK)
        {
            lobby.SetData("vers", GameVersion.ToString());
        }
    }

    /// <summary>
    /// The game's own check: a lobby of another game version can't be joined.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool LobbyDataIsJoinable(Lobby lobby)
    {
        var version = lobby.GetData("vers");
        return version.Length == 0 || version == GameVersion.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetConnectionDataBeforeConnecting()
    {
        NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(GameVersion.ToString());
    }

    /// <summary>
    /// The game's own check: every connection is approved.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConnectionApproval(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        response.Approved = true;
    }
}
