using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using Dawn;
using UnityEngine;

namespace RandomMoons.Moons;

/// <summary>
/// Hides the moons that aren't offered by taking over their purchase predicates.
/// </summary>
internal static class MoonHiding {
    private static readonly List<OfferPredicate> Predicates = new();

    /// <summary>
    /// Warns when DawnLib's Vanilla Compatibility is on, and takes over the predicates once
    /// the moons have been tagged.
    /// </summary>
    public static void Init() {
        // This only warns. Route refusals still apply whatever the setting.
        if (Dawn.Internal.DawnConfig.VanillaCompatibility.Value) {
            string who = Chainloader.PluginInfos.ContainsKey(RandomMoons.LethalLevelLoaderGuid)
                ? "LethalLevelLoader's moons catalogue will list every moon"
                : "the game's moons catalogue will list every vanilla moon";
            RandomMoons.Logger.LogWarning(
                $"DawnLib's \"Vanilla Compatibility\" is on, so {who}, offered or not. Routing to a moon that isn't offered is still refused.");
        }

        // Wrapping waits for tagging because it skips moons by their Company and Unimplemented
        // tags.
        LethalContent.Moons.AfterTagging += WrapPredicates;
    }

    /// <summary>
    /// Every moon whose purchase predicate has been taken over.
    /// </summary>
    public static IReadOnlyList<OfferPredicate> Moons => Predicates;

    /// <summary>
    /// Null when no predicate with this key has been taken over.
    /// </summary>
    public static OfferPredicate Find(string key) {
        for (int i = 0; i < Predicates.Count; i++) {
            if (Predicates[i].Key == key) {
                return Predicates[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Null when the level has no Dawn info or its predicate isn't an OfferPredicate, as for a
    /// skipped moon.
    /// </summary>
    public static OfferPredicate Find(SelectableLevel level) =>
        level.GetDawnInfo()?.DawnPurchaseInfo.PurchasePredicate as OfferPredicate;

    /// <summary>
    /// The taken-over predicate for a routed-to level, when there is one and the current
    /// offer doesn't include that moon; null when nothing should be refused.
    /// </summary>
    public static OfferPredicate FindNotOffered(int levelId) {
        if (!Offer.IsActive) {
            return null;
        }

        SelectableLevel[] levels = StartOfRound.Instance.levels;
        // An id outside levels isn't refused.
        if (levelId < 0 || levelId >= levels.Length) {
            return null;
        }

        OfferPredicate moon = Find(levels[levelId]);
        if (moon == null || Offer.Contains(moon.Key)) {
            return null;
        }

        return moon;
    }

    private static void WrapPredicates() {
        try {
            foreach (DawnMoonInfo moon in LethalContent.Moons.Values) {
                // The Company building, unimplemented moons and moons without a route node are
                // never wrapped. The offer therefore never hides or refuses them.
                if (moon.HasTag(Tags.Company) || moon.HasTag(Tags.Unimplemented) || moon.RouteNode == null) {
                    continue;
                }

                // Wraps whatever predicate is in place, which still rules once the moon is
                // offered.
                OfferPredicate predicate = new OfferPredicate(moon, moon.DawnPurchaseInfo.PurchasePredicate);
                moon.DawnPurchaseInfo.PurchasePredicate = predicate;
                Predicates.Add(predicate);
            }

            RandomMoons.Logger.LogInfo($"Took over the purchase predicates of {Predicates.Count} moons.");
        } catch (Exception exception) {
            RandomMoons.Logger.LogError($"Couldn't take over the moons' purchase predicates:\n{exception}");
        }
    }
}
