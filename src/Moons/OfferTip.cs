using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace RandomMoons.Moons;

/// <summary>
/// Tells the players on this ship which moons are offered, in a HUD tip.
/// </summary>
internal static class OfferTip {
    /// <summary>
    /// Shows the tip once the local player is in control, when a round is running.
    /// </summary>
    public static void ShowOnceSpawned() {
        StartOfRound round = StartOfRound.Instance;
        // With no round, such as on the menu, no tip is shown; the offer still applies.
        if (round == null) {
            return;
        }

        // Runs on StartOfRound, so the wait ends with the round's object.
        round.StartCoroutine(ShowOnceInControl());
    }

    /// <summary>
    /// The offered moons' names, or "no moon" when there are none.
    /// </summary>
    public static string OfferedMoonNames() {
        StringBuilder names = new StringBuilder();
        IReadOnlyList<string> offer = Offer.Moons;
        for (int i = 0; i < offer.Count; i++) {
            if (names.Length > 0) {
                names.Append(", ");
            }

            // Falls back to the key when no predicate with that key was taken over.
            names.Append(MoonHiding.Find(offer[i])?.Moon.GetNumberlessPlanetName() ?? offer[i]);
        }

        return names.Length > 0 ? names.ToString() : "no moon";
    }

    private static IEnumerator ShowOnceInControl() {
        yield return new WaitUntil(() => StartOfRound.Instance != null && StartOfRound.Instance.localClientHasControl);

        HUDManager.Instance.DisplayTip("Offered Moons", Text(), false);
    }

    private static string Text() {
        // The Company building is never wrapped, so the tip always lists it.
        if (Offer.Moons.Count == 0) {
            return "Only the Company building is available.";
        }

        return OfferedMoonNames() + ", and the Company building.";
    }
}
