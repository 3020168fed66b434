// Stand-in for the game's round: its levels, the moon the ship orbits, the save's planet and quota count,
// and the host's route RPC. Every method a patch targets is kept from inlining.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Netcode;

public class SelectableLevel : ScriptableObject
{
    public string PlanetName = "";
    public string sceneName = "";
    public string riskLevel = "";
}

public class StartOfRound : NetworkBehaviour
{
    public StartOfRound() => Instance = this;

    public static StartOfRound Instance { get; private set; }

    public SelectableLevel[] levels = [];
    public SelectableLevel currentLevel;
    public bool isChallengeFile;
    public bool localClientHasControl;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        localClientHasControl = false;
    }

    /// <summary>
    /// On the host: the planet and the quota count the save holds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTimeAndPlanetToSavedSettings()
    {
        ChangeLevel(GameNetworkManager.Instance.LoadGameValue(GameNetworkManager.PlanetKey));
        ChangePlanet();
        TimeOfDay.Instance.timesFulfilledQuota = GameNetworkManager.Instance.LoadGameValue(GameNetworkManager.QuotaKey);
    }

    /// <summary>
    /// The ship is back in orbit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShipReadyToLand()
    {
        Console.WriteLine($"The ship is back in orbit around {currentLevel.PlanetName}.");
    }

    public void ChangeLevel(int levelID) => currentLevel = levels[levelID];

    public void ChangePlanet() => Console.WriteLine($"The ship is orbiting {currentLevel.PlanetName}.");

    /// <summary>
    /// The host routes the ship and takes the crew's new credits. A challenge file routes nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevelServerRpc(int levelID, int newGroupCreditsAmount)
    {
        if (!isChallengeFile)
        {
            FindObjectOfType<Terminal>().groupCredits = newGroupCreditsAmount;
            ChangeLevel(levelID);
            ChangePlanet();
        }
    }
}

public class TimeOfDay : MonoBehaviour
{
    public TimeOfDay() => Instance = this;

    public static TimeOfDay Instance { get; private set; }

    public int timesFulfilledQuota;
}

public class HUDManager : MonoBehaviour
{
    public HUDManager() => Instance = this;

    public static HUDManager Instance { get; private set; }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false) =>
        Console.WriteLine($"[Tip] {headerText}: {bodyText}");
}

public class MenuManager : MonoBehaviour
{
    public void SetLoadingScreen(bool isLoading, Steamworks.RoomEnter result, string overrideMessage) =>
        Console.WriteLine($"[Loading screen] {overrideMessage}");
}
