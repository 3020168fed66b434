// Plays the game's part for the plugin: makes the host's objects (or, with "client KEYS", a client's
// of a host whose offer is KEYS), loads the plugin as BepInEx does, starts the round, then runs the
// commands typed on standard input, one a line, stepping a frame after each. See README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using Dawn;
using LethalNetworkAPI;
using Steamworks;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;

// Client mode needs both the word client and a second argument, the host's comma-separated offer.
// "client" alone runs as the host.
var client = args.Length > 1 && args[0] == "client";

// The host is the server with client id 0, while a client is not the server and takes id 1.
var network = new NetworkManager { IsServer = !client, LocalClientId = client ? 1UL : 0UL };
var game = new GameNetworkManager { currentSaveFileName = "LCSaveFile1", isHostingGame = !client };
var terminal = new Terminal();
var timeOfDay = new TimeOfDay();
_ = new HUDManager();
_ = new MenuManager();

(string Name, string RiskLevel)[] moons =
[
    ("41 Experimentation", "B"), ("220 Assurance", "D"), ("56 Vow", "C"), ("21 Offense", "B"), ("61 March", "B"),
    ("20 Adamance", "B"), ("85 Rend", "A"), ("7 Dine", "S"), ("8 Titan", "S+"), ("68 Artifice", "S+"),
    ("5 Embrion", "S"), ("71 Gordion", ""), ("44 Liquidation", "")
];
// Levels keep the order of moons, so a level's index is its position in that list. Index 0,
// Experimentation, is where the round starts.
var levels = new SelectableLevel[moons.Length];
var predicates = new Dictionary<string, PlainPurchasePredicate>(StringComparer.OrdinalIgnoreCase);
for (var i = 0; i < moons.Length; i++)
{
    // The scene name drops everything up to the first space: "85 Rend" gives "Rend", and "71
    // Gordion" gives "Gordion".
    var name = moons[i].Name[(moons[i].Name.IndexOf(' ') + 1)..];
    levels[i] = new SelectableLevel { PlanetName = moons[i].Name, sceneName = name, riskLevel = moons[i].RiskLevel };
    var route = new TerminalNode
    {
        displayText = $"Route to {moons[i].Name}? Type CONFIRM.", buyRerouteToMoon = -2, displayPlanetInfo = i
    };
    // Gordion is tagged as the Company and Liquidation as unimplemented, and every other moon gets
    // no tag.
    NamespacedKey[] tags = name switch { "Gordion" => [Tags.Company], "Liquidation" => [Tags.Unimplemented], _ => [] };
    // There is one predicate per moon, keyed by scene name in any case, so "lock embrion" and
    // "lock Embrion" reach the same one.
    predicates[name] = new PlainPurchasePredicate();
    // Keys are the lower-cased scene name in the lethal_company namespace, such as
    // lethal_company:rend. Liquidation is the only moon registered without a route node.
    LethalContent.Moons.Register(new DawnMoonInfo(new NamespacedKey("lethal_company", name.ToLowerInvariant()), levels[i],
        name == "Liquidation" ? null : route, predicates[name], tags));
}

// The round starts at levels[0], so a ship that has to move leaves from Experimentation.
var round = new StartOfRound { levels = levels, currentLevel = levels[0] };

// As BepInEx's chainloader: the plugin is made, listed by its GUID and woken.
var plugin = new RandomMoons.RandomMoons();
Chainloader.PluginInfos[typeof(RandomMoons.RandomMoons).GetCustomAttribute<BepInPlugin>()!.GUID] = plugin;
// Awake is non-public, so it is found and called by reflection.
typeof(RandomMoons.RandomMoons).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);
LethalContent.Moons.Tag();

// The lobby's offer, which a client finds already published as it joins.
var offer = LNetworkVariable<string[]>.Connect("OfferedMoons");
if (client)
{
    // A client takes the host's offer before the round starts, so the offer is in place for Start.
    offer.Join(args[1].Split(','));
}

round.Start();
// Only the host loads the saved time and planet.
if (!client)
{
    round.SetTimeAndPlanetToSavedSettings();
}

round.localClientHasControl = true;
// One frame runs before the first command is read.
MonoBehaviour.StepFrame();

while (Console.ReadLine() is { } line)
{
    var command = line.Trim();
    // The argument is everything after the first space, trimmed: "lock  Embrion" gives "Embrion",
    // and a command with no space gets an empty argument.
    var argument = command.Contains(' ') ? command[(command.IndexOf(' ') + 1)..].Trim() : "";
    switch (command.Split(' ')[0])
    {
        case "orbit":
            round.SetShipReadyToLand();
            break;
        case "quota":
            timeOfDay.timesFulfilledQuota++;
            Console.WriteLine($"Quota met: {timeOfDay.timesFulfilledQuota} so far.");
            break;
        case "terminal":
            terminal.typedText = argument;
            terminal.currentNode = terminal.ParsePlayerSentence();
            Console.WriteLine(terminal.currentNode.displayText.TrimEnd());
            break;
        case "rpc":
            // FindIndex gives -1 when no scene name matches, as for "rpc nowhere", and that -1 is
            // passed on as the level. The terminal's credits go with it.
            round.ChangeLevelServerRpc(Array.FindIndex(levels, level => level.sceneName.Equals(argument, StringComparison.OrdinalIgnoreCase)),
                terminal.groupCredits);
            break;
        case "lock":
            // The name must be one of the scene names registered above, in any case, and any other
            // name throws KeyNotFoundException.
            predicates[argument].Result = new TerminalPurchaseResult.FailedPurchaseResult();
            Console.WriteLine($"{argument} is locked.");
            break;
        case "save":
            game.SaveGameValues();
            break;
        case "reset":
            game.ResetSavedGameValues();
            break;
        case "offer":
            offer.Value = argument.Split(',');
            break;
        case "lobby":
            var created = new Lobby(1);
            game.SteamMatchmaking_OnLobbyCreated(Result.OK, created);
            Console.WriteLine("Lobby data: " + string.Join(", ", created.Data.Select(pair => $"{pair.Key}={pair.Value}")));
            break;
        case "join":
            var lobby = new Lobby(2);
            // Each comma-separated entry is key=value, split at the first '=' and trimmed. An
            // entry without '=' sets its key to an empty string, and empty entries are skipped.
            foreach (var pair in argument.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                lobby.SetData(pair.Split('=')[0].Trim(), pair.Contains('=') ? pair[(pair.IndexOf('=') + 1)..].Trim() : "");
            }

            Console.WriteLine(game.LobbyDataIsJoinable(lobby) ? "The lobby can be joined." : "The lobby can't be joined.");
            break;
        case "announce":
            game.SetConnectionDataBeforeConnecting();
            // The connection data is shown as ASCII text, the same encoding the connect command
            // sends.
            Console.WriteLine("Connection data: " + Encoding.ASCII.GetString(network.NetworkConfig.ConnectionData));
            break;
        case "connect":
            var response = new NetworkManager.ConnectionApprovalResponse();
            // The argument's ASCII bytes become the payload of a request from client id 5.
            game.ConnectionApproval(new NetworkManager.ConnectionApprovalRequest { ClientNetworkId = 5, Payload = Encoding.ASCII.GetBytes(argument) },
                response);
            Console.WriteLine(response.Approved ? "Approved." : $"Turned away: {response.Reason}");
            break;
        default:
            Console.WriteLine($"Unknown command: {command}");
            break;
    }

    // A frame is stepped after every line, unknown commands included.
    MonoBehaviour.StepFrame();
}
