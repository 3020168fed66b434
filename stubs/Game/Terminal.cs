// Stand-in for the game's ship terminal: the typed words to a node; a route page's confirm sends the
// host's route RPC.
using System;
using System.Runtime.CompilerServices;
using Dawn;
using UnityEngine;

public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public bool clearPreviousText;
    public int buyRerouteToMoon = -1;
    public int displayPlanetInfo = -1;
}

public class Terminal : MonoBehaviour
{
    public int groupCredits = 60;

    /// <summary>
    /// The words the player typed, and the node the terminal shows.
    /// </summary>
    public string typedText = "";
    public TerminalNode currentNode;

    /// <summary>
    /// "moons" gives the catalogue, a moon's name its route page and "confirm" after a route page
    /// routes the ship.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TerminalNode ParsePlayerSentence()
    {
        var words = typedText.Trim();
        var levels = StartOfRound.Instance.levels;
        if (words.Equals("moons", StringComparison.OrdinalIgnoreCase))
        {
            return Node(LethalContent.Moons.Catalogue());
        }

        if (words.Equals("confirm", StringComparison.OrdinalIgnoreCase) && currentNode is { buyRerouteToMoon: -2 } route)
        {
            StartOfRound.Instance.ChangeLevelServerRpc(route.displayPlanetInfo, groupCredits);
            return Node($"Routing autopilot to {levels[route.displayPlanetInfo].PlanetName}.");
        }

        foreach (var level in levels)
        {
            var info = level.GetDawnInfo();
            if (info != null && (words.Equals(level.PlanetName, StringComparison.OrdinalIgnoreCase) ||
                                 words.Equals(info.GetNumberlessPlanetName(), StringComparison.OrdinalIgnoreCase)))
            {
                return info.RouteNode ?? Node($"There is no route to {level.PlanetName}.");
            }
        }

        return Node($"Unknown command: {words}");
    }

    private static TerminalNode Node(string text)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = text;
        return node;
    }
}
