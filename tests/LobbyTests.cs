/*
 * Runs the example either as a client given a host's offer, or as a host handling lobby and
 * connection commands. It checks that the offer reaches the client's terminal, and that lobbies
 * and connections without the RandomMoons GUID are refused.
 */
namespace RandomMoons.Tests;

/// <summary>
/// The client's and the lobby's jobs, through the plugin as the example loads it.
/// </summary>
public class LobbyTests
{
    [Fact]
    public void AClientPutsTheHostsOfferInForce()
    {
        // The offer command republishes the offer mid-game, so a client that joined with Vow and
        // Titan later sees Dine arrive.
        var output = new Example().Run("offer lethal_company:dine\n", "client", "lethal_company:vow,lethal_company:titan");

        Assert.Contains("Received the host's offer: Vow, Titan.", output);
        Assert.Contains("[Tip] Offered Moons: Vow, Titan, and the Company building.", output);
        Assert.Contains("Received the host's offer: Dine.", output);
        Assert.DoesNotContain("Received", new Example().Run("orbit\n"));
    }

    [Fact]
    public void AClientsTerminalHidesAndRefusesWhatTheHostDoesntOffer()
    {
        var output = new Example().Run("terminal moons\nterminal rend\n", "client", "lethal_company:vow");

        Assert.Contains("Moons:\n* Vow [C]\n* Gordion []\n", output);
        Assert.Contains("Rend isn't offered right now.", output);
    }

    [Fact]
    public void TheHostsLobbyHoldsTheGuid()
    {
        Assert.Contains("Lobby data: vers=1, RandomMoons=1.0.0", new Example().Run("lobby\n"));
    }

    [Fact]
    public void ALobbyWithoutTheGuidIsRefused()
    {
        // The first lobby lacks the RandomMoons key and is refused, while the second carries it.
        var output = new Example().Run("join vers=1\njoin RandomMoons=1.0.0\n");

        Assert.Contains("[Loading screen] The server host isn't running the Random Moons mod.\n" +
                        "[Info: Random Moons] Refused lobby 2: its host isn't running Random Moons.\nThe lobby can't be joined.\n" +
                        "The lobby can be joined.", output);
    }

    [Fact]
    public void TheConnectionDataAnnouncesTheGuid()
    {
        Assert.Contains("Connection data: 1,RandomMoons", new Example().Run("announce\n"));
    }

    [Fact]
    public void TheHostTurnsAwayClientsWithoutTheGuid()
    {
        // RandomMoonsX is turned away, so the GUID must match in full.
        var output = new Example().Run("connect 1,RandomMoons\nconnect 1,RandomMoonsX\n");

        Assert.Contains("Approved.\n", output);
        Assert.Contains("Turned away: This lobby requires the Random Moons mod.", output);
    }
}
