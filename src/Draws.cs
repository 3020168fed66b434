/*
 * Runs the random moon Draw and keeps the state it needs between Draws and across save and load.
 * Load restores the saved offer and Absences from the save file, or runs a fresh Draw when there
 * are none. Run builds the Moon Pool from unlocked, non-excluded moons, passes it with the current
 * config to the DrawModel, merges the returned Absences, puts the offer in force through Offer and
 * OfferSync, and moves the ship. Absences, LastWarnings and _firedSinceTheLastDraw are shared by
 * Load, Run, Save and ForgetAbsences. Once ForgetAbsences has run, Save writes nothing until the
 * next Draw or Load clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Dawn;
using RandomMoons.Draw;
using RandomMoons.Moons;

namespace RandomMoons;

internal static class Draws
{
    /// <summary>
    /// One Random for the whole session, created once; its NextDouble is the model's only source of
    /// chance.
    /// </summary>
    private static readonly DrawModel Model = new(new Random().NextDouble);

    // The warnings logged at the last Draw, so a Quota that lasts several Draws doesn't
    // repeat them.
    private static readonly HashSet<string> LastWarnings = [];

    // How many Draws in a row each Moon Pool moon wasn't offered, kept across load
    // screens in the save file (SaveFile.cs).
    private static readonly Dictionary<string, int> Absences = [];

    /// <summary>
    /// Set after the first debug listing, so the full moon table is logged once per game session.
    /// </summary>
    private static bool _loggedMoons;
    /// <summary>
    /// The Excluded moons text last checked; unmatched names are warned about again only when that
    /// text changes.
    /// </summary>
    private static string? _warnedExclusions;

    /// <summary>
    /// Set by ForgetAbsences so that Save doesn't write the old offer back into a save that was
    /// just reset; a Draw or a Load clears it.
    /// </summary>
    private static bool _firedSinceTheLastDraw;

    /// <summary>
    /// Clears the per-save state first, so nothing from a save loaded earlier in the same session
    /// leaks into this one.
    /// </summary>
    public static void Load(StartOfRound startOfRound)
    {
        LastWarnings.Clear();
        Absences.Clear();
        _firedSinceTheLastDraw = false;

        var saved = SaveFile.Load();
        // No saved offer, whether the save is new, lacks a key or can't be read: draw now, moving
        // the ship directly rather than by RPC.
        if (saved == null)
        {
            Run(startOfRound, atLoad: true);
            return;
        }

        // Every wrapped moon's key goes to Restore, and the locked ones are collected for
        // MoveShip.
        var moons = MoonHiding.Moons;
        var keys = new List<string>(moons.Count);
        var locked = new List<string>();
        for (var j = 0; j < moons.Count; j++)
        {
            keys.Add(moons[j].Key);

            if (moons[j].IsLocked)
            {
                locked.Add(moons[j].Key);
            }
        }

        var savedOffer = saved.Restore(keys);
        // Absences was just cleared, so it ends up holding exactly the saved counts.
        foreach (var moonAndAbsence in savedOffer.Absences)
        {
            Absences[moonAndAbsence.Key] = moonAndAbsence.Value;
        }

        PutInForce(savedOffer.OfferedMoons);
        RandomMoons.Logger.LogInfo($"Loaded the saved offer: {OfferTip.OfferedMoonNames()}.");

        // ShipMoon is null at the Company building, and a level DawnLib doesn't know is given by
        // its scene name.
        var move = savedOffer.MoveShip(ShipMoon(startOfRound.currentLevel), locked);
        MoveShip(startOfRound, move.Ship, move.ShipDestination, atLoad: true);
        OfferTip.ShowOnceSpawned();
    }

    public static void Save()
    {
        // Only an active offer is written, and nothing at all between ForgetAbsences and the next
        // Draw or Load.
        if (Offer.IsActive && !_firedSinceTheLastDraw)
        {
            SaveFile.Save(new SavedOffer(Offer.Moons, Absences));
        }
    }

    /// <summary>
    /// Empties the in-memory counts and deletes this mod's keys from the current save, then blocks
    /// Save until the next Draw.
    /// </summary>
    public static void ForgetAbsences()
    {
        Absences.Clear();
        _firedSinceTheLastDraw = true;

        SaveFile.Delete();
    }

    public static void Run(StartOfRound startOfRound, bool atLoad)
    {
        // Read fresh on every Draw, so edits to the exclusion list apply at the next Draw.
        var excluded = RandomMoons.Configuration.ExcludedMoons();
        WarnAboutUnmatchedExclusions(excluded);
        LogMoonsOnce(excluded);

        var moons = MoonPool(excluded);

        var pool = new List<PoolMoon>(moons.Count);
        for (var i = 0; i < moons.Count; i++)
        {
            var key = moons[i].Key;
            // A level without a Risk Level counts as the empty Risk Level.
            var riskLevel = moons[i].Moon.Level.riskLevel ?? "";

            // A moon with no recorded Absence starts at 1, as on a new save or when a moon first
            // enters the pool.
            pool.Add(Absences.TryGetValue(key, out var absence)
                ? new PoolMoon(key, riskLevel, absence)
                : new PoolMoon(key, riskLevel, 1));
        }

        // One-based: with timesFulfilledQuota at 0 this is Quota 1, and after two fulfilled quotas
        // it is Quota 3.
        var quota = Quota();

        var result = Model.Draw(new DrawInput
        {
            MoonPool = pool,
            Quota = quota,
            OfferedMoons = RandomMoons.Configuration.OfferedMoons,
            RiskLevelWeights = RandomMoons.Configuration.RiskLevelWeights,
            OtherRiskLevelsWeight = RandomMoons.Configuration.OtherRiskLevelsWeight,
            QuotaSettings = RandomMoons.Configuration.Quotas(),
            DefaultQuotaMode = RandomMoons.Configuration.DefaultQuotaMode,
            GuaranteedAfter = RandomMoons.Configuration.GuaranteedAfter,
            ShipMoon = ShipMoon(startOfRound.currentLevel)
        });
        // Conditional on DEBUG, so release builds drop this call along with its arguments' work.
        LogAbsences(pool, result);

        // Merged rather than replaced, so a key the result leaves out keeps its stored count.
        foreach (var moonAndAbsence in result.Absences)
        {
            Absences[moonAndAbsence.Key] = moonAndAbsence.Value;
        }

        LogNewWarnings(result.Warnings);
        // Set locally, then published to the clients.
        PutInForce(result.OfferedMoons);

        RandomMoons.Logger.LogInfo($"Draw for Quota {quota}: offering {OfferTip.OfferedMoonNames()} out of " +
                                   $"{pool.Count} moons in the Moon Pool.");
        MoveShip(startOfRound, result.Ship, result.ShipDestination, atLoad);

        // A fresh Draw lifts the block that ForgetAbsences set, so Save can write again.
        _firedSinceTheLastDraw = false;

        // Written right away; SaveFile.Save still skips a save file the game itself hasn't written
        // yet.
        Save();
        OfferTip.ShowOnceSpawned();
    }

    private static void PutInForce(IReadOnlyList<string> offeredMoons)
    {
        Offer.Set(offeredMoons);
        OfferSync.Publish();
    }

    /// <summary>
    /// Only moons wrapped by MoonHiding can enter the pool, and locked or excluded ones are
    /// dropped; the order follows MoonHiding.Moons.
    /// </summary>
    private static List<OfferPredicate> MoonPool(ExcludedMoons excluded)
    {
        var moons = MoonHiding.Moons;
        var pool = new List<OfferPredicate>(moons.Count);
        for (var j = 0; j < moons.Count; j++)
        {
            var moon = moons[j];
            if (!moon.IsLocked && !excluded.Contains(moon.Moon))
            {
                pool.Add(moon);
            }
        }

        return pool;
    }

    private static int Quota() => TimeOfDay.Instance.timesFulfilledQuota + 1;

    [Conditional("DEBUG")]
    private static void LogMoonsOnce(ExcludedMoons excluded)
    {
        if (_loggedMoons)
        {
            return;
        }

        _loggedMoons = true;

        var moons = new StringBuilder("Every moon DawnLib lists (key | " +
                                      "Risk Level | original purchase state | Moon Pool):");
        foreach (var moon in Dawn.LethalContent.Moons.Values)
        {
            // The predicate in place: MoonHiding's wrapper for a wrapped moon.
            var predicate = moon.DawnPurchaseInfo.PurchasePredicate;
            // Unwraps to show the moon's own purchase state rather than the wrapper's.
            var original = (predicate as OfferPredicate)?.Original ?? predicate;

            string eligibility;
            // A predicate that isn't MoonHiding's wrapper means the moon was never taken into the
            // pool.
            if (predicate is not OfferPredicate wrapper)
            {
                eligibility = moon.HasTag(Tags.Company)
                    ? "no, the Company building"
                    : "no, not in the catalogue or no route";
            }
            else if (wrapper.IsLocked)
            {
                eligibility = "no, locked";
            }
            else if (excluded.Contains(moon))
            {
                eligibility = "no, excluded";
            }
            else
            {
                eligibility = "yes";
            }

            moons.Append($"\n  {moon.Key} | {moon.Level.riskLevel} | " +
                         $"{PurchaseState(original.CanPurchase())} | {eligibility}");
        }

        RandomMoons.Logger.LogInfo(moons.ToString());
    }

    // Each Pool moon's Absence before and after this Draw.
    [Conditional("DEBUG")]
    private static void LogAbsences(List<PoolMoon> pool, DrawResult result)
    {
        var absences = new StringBuilder("Absence before -> after this Draw:");
        for (var i = 0; i < pool.Count; i++)
        {
            absences.Append($"\n  {pool[i].Key} ({pool[i].RiskLevel}): " +
                            $"{pool[i].Absence} -> {result.Absences[pool[i].Key]}");
        }

        DebugLog.Info(absences.ToString());
    }

    // Only the warnings that weren't logged at the previous Draw, so the ones about
    // Quota-dependent parts of the config don't repeat every Draw. A warning that
    // recurs after vanishing logs again.
    private static void LogNewWarnings(IReadOnlyList<string> warnings)
    {
        // Copy, then clear, so LastWarnings ends holding exactly this Draw's warnings. Example:
        // warnings A,B and then B,C log only C; a later A,B logs A again.
        var kept = new HashSet<string>(LastWarnings);
        LastWarnings.Clear();

        for (var i = 0; i < warnings.Count; i++)
        {
            LastWarnings.Add(warnings[i]);
            if (!kept.Contains(warnings[i]))
            {
                RandomMoons.Logger.LogWarning(warnings[i]);
            }
        }
    }

    private static void WarnAboutUnmatchedExclusions(ExcludedMoons excluded)
    {
        // _warnedExclusions starts null, so the first Draw always runs the check.
        if (excluded.Setting == _warnedExclusions)
        {
            return;
        }

        _warnedExclusions = excluded.Setting;

        var unmatched = excluded.Unmatched(Dawn.LethalContent.Moons.Values);
        if (unmatched.Count > 0)
        {
            RandomMoons.Logger.LogWarning($"Excluded moons: no moon is called " +
                                          $"{string.Join(", ", unmatched)}.");
        }
    }

    /// <summary>
    /// The order matters: a hidden result that is also a failure must match before the plain hidden
    /// case, and anything unmatched reads as routable.
    /// </summary>
    private static string PurchaseState(TerminalPurchaseResult result) => result switch
    {
        TerminalPurchaseResult.FailedPurchaseResult => "locked",
        TerminalPurchaseResult.HiddenPurchaseResult { IsFailure: true } => "hidden and locked",
        TerminalPurchaseResult.HiddenPurchaseResult => "hidden",
        _ => "routable"
    };

    /// <summary>
    /// Null at the Company building; a level without DawnLib info falls back to its scene name as
    /// its key.
    /// </summary>
    private static string? ShipMoon(SelectableLevel level)
    {
        var info = level.GetDawnInfo();
        if (info == null)
        {
            return level.sceneName;
        }

        return info.HasTag(Tags.Company) ? null : info.Key.ToString();
    }

    private static void MoveShip(StartOfRound startOfRound, ShipMove ship, string? offeredMoon, bool atLoad)
    {
        SelectableLevel? destination = null;
        if (ship == ShipMove.MoveToOfferedMoon)
        {
            // With MoveToOfferedMoon, offeredMoon is taken to be set; a key MoonHiding can't find
            // leaves the ship where it is.
            destination = MoonHiding.Find(offeredMoon!)?.Moon.Level;
        }
        else if (ship == ShipMove.MoveToCompanyBuilding)
        {
            destination = CompanyBuilding();
        }

        // Any other ShipMove, or no destination found, leaves the ship in place.
        if (destination == null)
        {
            return;
        }

        // ChangeLevel and the RPC take the level's index in startOfRound.levels, not the level
        // itself.
        var index = Array.IndexOf(startOfRound.levels, destination);
        if (index < 0)
        {
            RandomMoons.Logger.LogError($"Can't move the ship to {destination.PlanetName}: it isn't in the game's levels.");
            return;
        }

        RandomMoons.Logger.LogInfo($"Moving the ship from {startOfRound.currentLevel.PlanetName} " +
                                   $"to {destination.PlanetName}.");

        // At load, the level is changed directly on this machine; during play, the change goes
        // through the server RPC with the terminal's current credits.
        if (atLoad)
        {
            startOfRound.ChangeLevel(index);
            startOfRound.ChangePlanet();
            return;
        }

        startOfRound.ChangeLevelServerRpc(index, UnityEngine.Object.FindObjectOfType<Terminal>().groupCredits);
    }

    private static SelectableLevel? CompanyBuilding()
    {
        // The first DawnLib moon tagged as the Company is taken; with none, the ship doesn't move.
        foreach (var moon in Dawn.LethalContent.Moons.Values)
        {
            if (moon.HasTag(Tags.Company))
            {
                return moon.Level;
            }
        }

        return null;
    }
}
