using System;
using System.Collections.Generic;
using Dawn;
using UnityEngine;

namespace RandomMoons.Moons;

/// <summary>
/// The set of moons the crew may purchase. Only means something while that moon's
/// purchase predicate has been taken over.
/// </summary>
internal static class Offer {
    /// <summary>
    /// Keys serves lookups; InOrder keeps the order for publishing and display. Set and Clear
    /// change both together. A duplicate key lands once in Keys but twice in InOrder.
    /// </summary>
    private static readonly HashSet<string> Keys = new();
    private static readonly List<string> InOrder = new();

    /// <summary>
    /// Whether an offer is in force in this lobby.
    /// </summary>
    public static bool IsActive { get; private set; }

    /// <summary>
    /// The offered moons' keys, in the order they joined the offer.
    /// </summary>
    public static IReadOnlyList<string> Moons => InOrder;

    /// <summary>
    /// Doesn't look at IsActive; callers check that first.
    /// </summary>
    public static bool Contains(string key) => Keys.Contains(key);

    /// <summary>
    /// Puts these keys in force as the offer, keeping their order.
    /// </summary>
    public static void Set(IReadOnlyList<string> keys) {
        // Replaces the offer; nothing from the earlier one is kept.
        Keys.Clear();
        InOrder.Clear();

        for (int i = 0; i < keys.Count; i++) {
            Keys.Add(keys[i]);
            InOrder.Add(keys[i]);
        }

        // An empty list still puts an offer in force, and then every taken-over moon is refused.
        // Clear is different: there nothing is refused.
        IsActive = true;
    }

    public static void Clear() {
        Keys.Clear();
        InOrder.Clear();
        // With no offer in force, every OfferPredicate defers to its original.
        IsActive = false;
    }
}

/// <summary>
/// Wraps a moon's original purchase predicate: a moon that isn't offered is hidden and
/// refused, otherwise the original decides.
/// </summary>
internal sealed class OfferPredicate : ITerminalPurchasePredicate {
    private readonly TerminalPurchaseResult _notOffered;

    public OfferPredicate(DawnMoonInfo moon, ITerminalPurchasePredicate original) {
        Moon = moon;
        Key = moon.Key.ToString();
        Original = original;

        // One refusal node per moon, made once. The terminal patch and the not-offered result
        // share it.
        Refusal = ScriptableObject.CreateInstance<TerminalNode>();
        Refusal.name = "RandomMoons" + moon.GetNumberlessPlanetName() + "NotOffered";
        Refusal.displayText =
            moon.GetNumberlessPlanetName() + " isn't offered right now.\n\n";
        Refusal.clearPreviousText = true;

        // Hidden and failed, with the refusal as its fail node: the moon is left off the
        // catalogue, and buying it shows the refusal.
        _notOffered = TerminalPurchaseResult.Hidden().SetFailure(true).SetFailNode(Refusal);
    }

    public DawnMoonInfo Moon { get; }

    public string Key { get; }

    public ITerminalPurchasePredicate Original { get; }

    public TerminalNode Refusal { get; }

    public bool IsLocked {
        // Locked only when the original refuses. A hidden result that isn't a failure doesn't
        // count.
        get => Original.CanPurchase() is TerminalPurchaseResult.FailedPurchaseResult or TerminalPurchaseResult.HiddenPurchaseResult { IsFailure: true };
    }

    public TerminalPurchaseResult CanPurchase() {
        if (!Offer.IsActive) {
            return Original.CanPurchase();
        }

        if (!Offer.Contains(Key)) {
            return _notOffered;
        }

        // An offered moon isn't hidden: a hidden result that isn't a failure becomes a
        // success, and any other ruling of the original stands.
        TerminalPurchaseResult result = Original.CanPurchase();
        return result is not TerminalPurchaseResult.HiddenPurchaseResult { IsFailure: false }
            ? result
            : TerminalPurchaseResult.Success();
    }
}
