using System.Collections.Generic;
using LethalNetworkAPI;
using LethalNetworkAPI.Utils;

namespace RandomMoons.Moons;

/// <summary>
/// Sends the host's offer to the lobby.
/// </summary>
internal static class OfferSync {
    /// <summary>
    /// The offered moons' keys, in the order they joined the offer.
    /// </summary>
    private static LNetworkVariable<string[]> _offer;

    public static void Init() {
        // onValueChanged covers later changes. OnInitialized covers a value the host set before
        // this client connected.
        _offer = LNetworkVariable<string[]>.Connect(
            "OfferedMoons",
            onValueChanged: (_, received) => Receive(received));

        _offer.OnInitialized += () => Receive(_offer.Value);
    }

    public static void Publish() {
        IReadOnlyList<string> offer = Offer.Moons;
        // Copied in order, so clients list the moons as the host does.
        string[] keys = new string[offer.Count];
        for (int i = 0; i < keys.Length; i++) {
            keys[i] = offer[i];
        }

        _offer.Value = keys;
    }

    /// <summary>
    /// Puts the offer last received from the host in force.
    /// </summary>
    public static void PutReceivedInForce() => PutInForce(_offer.Value);

    private static void PutInForce(string[] keys) {
        // The host hasn't published an offer, so none is in force and nothing is refused.
        if (keys == null) {
            Offer.Clear();
        } else {
            Offer.Set(keys);
        }
    }

    /// <summary>
    /// On a client: applies the host's offer and, when there is one, says what it is.
    /// </summary>
    private static void Receive(string[] keys) {
        // The host's Offer is where the value came from, so it isn't applied twice.
        if (LNetworkUtils.IsHostOrServer) {
            return;
        }

        PutInForce(keys);
        // With no offer in force, there is neither a log line nor a tip.
        if (!Offer.IsActive) {
            return;
        }

        RandomMoons.Logger.LogInfo($"Received the host's offer: {OfferTip.OfferedMoonNames()}.");
        OfferTip.ShowOnceSpawned();
    }
}
