using System;
using System.Collections.Generic;
using System.Text;

namespace RandomMoons.Draw;

/// <summary>
/// Picks what a day's draw offers. The offered moons are shared among the Risk Levels by
/// weight; within a Risk Level, a moon whose absence has reached the guaranteed-after is
/// picked first, and the rest at random, weighted by absence. Also decides whether the
/// ship stays, heads for an offered moon or goes to the Company building.
/// </summary>
public sealed class DrawModel {
    private readonly Func<double> _random;

    /// <summary>
    /// The draw's source of random numbers, from 0 up to 1.
    /// </summary>
    public DrawModel(Func<double> random) {
        // The clamps in RandomWeighted and RandomBelow also tolerate a value of exactly 1.
        _random = random;
    }

    public DrawResult Draw(DrawInput input) {
        IReadOnlyList<PoolMoon> pool = input.MoonPool;
        List<string> warnings = new List<string>();
        // Parse warnings are collected here and only added to the notices after the empty-offer
        // notice.
        QuotaValues quota = CurrentSettings(input, warnings);
        List<RiskLevel> riskLevels = RiskLevels(pool, quota.Weights, quota.OtherWeight);
        // SharePicks caps each Risk Level at its moon count, so PickMoons never runs out of moons.
        SharePicks(riskLevels, quota.OfferedMoons);

        // At least 1, so a moon offered the day before (absence 0) is never guaranteed.
        int guaranteedAfter = Math.Max(1, input.GuaranteedAfter);
        List<int> indices = new List<int>();
        foreach (RiskLevel riskLevel in riskLevels) {
            indices.AddRange(PickMoons(riskLevel, pool, guaranteedAfter));
        }

        // Sorting the pool indices gives Moon Pool order, whatever order the Risk Levels were
        // picked in.
        indices.Sort();
        List<string> offered = new List<string>(indices.Count);
        foreach (int index in indices) {
            offered.Add(pool[index].Key);
        }

        Dictionary<string, int> absences = new Dictionary<string, int>(pool.Count);
        foreach (PoolMoon moon in pool) {
            // Absence after this day. A moon at 3 that isn't offered goes to 4; an offered one is
            // set to 0 below. Negative absences count as 0.
            absences[moon.Key] = Absence(moon) + 1;
        }

        foreach (string key in offered) {
            absences[key] = 0;
        }

        List<string> notices = new List<string>();
        // Only the first reason that applies is given. Offered stays empty when no Risk Level has
        // both weight and moons.
        if (pool.Count == 0) {
            notices.Add("No moon can be offered: the Moon Pool is empty. Only the Company building is available.");
        } else if (quota.OfferedMoons == 0) {
            notices.Add("No moon can be offered: Offered Moons is 0. Only the Company building is available.");
        } else if (offered.Count == 0) {
            notices.Add(
                "No moon can be offered: every Risk Level in the Moon Pool has weight 0. Only the Company building is available.");
        }

        notices.AddRange(warnings);

        string unlisted = DescribeUnlisted(riskLevels, pool);
        if (unlisted.Length > 0) {
            notices.Add("Risk Level weights: no weight listed for " + unlisted + ", so they use the Other Risk Levels " +
                        $"weight ({quota.OtherWeight}).");
        }

        ShipMove ship = ShipMove.Stay;
        string shipDestination = null;
        // A ship already headed for an offered moon stays. A null ShipMoon leaves the ship alone.
        if (input.ShipMoon != null && !offered.Contains(input.ShipMoon)) {
            if (offered.Count == 0) {
                ship = ShipMove.MoveToCompanyBuilding;
            } else {
                ship = ShipMove.MoveToOfferedMoon;
                // Every offered moon is equally likely.
                shipDestination = offered[RandomBelow(offered.Count)];
            }
        }

        return new DrawResult(offered, absences, ship, shipDestination, notices);
    }

    /// <summary>
    /// The settings the draw runs under: the defaults, with each quota's settings laid over
    /// them in turn, up to the current quota. A blank or -1 setting keeps the earlier value;
    /// a quota in Replace mode drops the earlier weights before adding its own.
    /// </summary>
    private static QuotaValues CurrentSettings(DrawInput input, List<string> malformed) {
        // Negative defaults become 0. Quota values can't be negative: a sign makes them malformed,
        // and -1 means keep.
        QuotaValues current = new QuotaValues(
            Math.Max(0, input.OfferedMoons),
            Math.Max(0, input.OtherRiskLevelsWeight),
            ParseWeights(input.RiskLevelWeights, "[Defaults]", malformed));

        // How many quotas' settings apply. Quota 5 with 3 quotas' settings applies all 3; Quota 0
        // applies the first; no quota settings apply none.
        int applied = Math.Min(Math.Max(1, input.Quota), input.QuotaSettings.Count);
        for (int i = 0; i < applied; i++) {
            QuotaSettings quota = input.QuotaSettings[i];
            string section = $"[Quota {i + 1}]";

            current.OfferedMoons = ParseQuotaNumber(quota.OfferedMoons, section + " Offered Moons", malformed) ??
                                   current.OfferedMoons;
            current.OtherWeight = ParseQuotaNumber(
                                      quota.OtherRiskLevelsWeight,
                                      section + " Other Risk Levels weight",
                                      malformed) ??
                                  current.OtherWeight;

            // Checked before parsing, because "-1" would be a malformed weights entry.
            if (quota.RiskLevelWeights.Trim() == "-1") {
                continue;
            }

            Dictionary<string, int> weights = ParseWeights(quota.RiskLevelWeights, section, malformed);
            // Blank, or nothing but malformed entries: the earlier weights stay, even in Replace
            // mode.
            if (weights.Count == 0) {
                continue;
            }

            // Earlier D=1,C=2, this quota C=5. Merging gives D=1,C=5; Replace gives C=5 alone, and
            // D falls back to the other weight.
            if ((quota.Mode ?? input.DefaultQuotaMode) == QuotaMode.Replace) {
                current.Weights.Clear();
            }

            foreach (KeyValuePair<string, int> entry in weights) {
                current.Weights[entry.Key] = entry.Value;
            }
        }

        return current;
    }

    /// <summary>
    /// A quota setting's whole number, or null for blank or -1, which keep the current value.
    /// Malformed values are named and keep it too.
    /// </summary>
    private static int? ParseQuotaNumber(string text, string setting, List<string> malformed) {
        string trimmed = text.Trim();
        if (trimmed.Length == 0 || trimmed == "-1") {
            return null;
        }

        // NumberStyles.None rejects signs and inner spaces, so "+2" and "-3" are malformed. A
        // value too big for an int is malformed too.
        if (int.TryParse(trimmed, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out int value)) {
            return value;
        }

        malformed.Add($"{setting}: ignoring \"{trimmed}\", which is neither a whole number of 0 or more nor -1 (or empty) to use the earlier Quota's.");
        return null;
    }

    /// <summary>
    /// A Risk Level weights setting's entries: a Risk Level listed once, = and a whole number
    /// of 0 or more. Malformed entries are named in the warnings.
    /// </summary>
    private static Dictionary<string, int> ParseWeights(string text, string section, List<string> malformed) {
        // Names are case-insensitive, so "d=2" after "D=1" is a duplicate and goes to the
        // malformed list.
        Dictionary<string, int> weights = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        List<string> bad = new List<string>();

        foreach (string entry in text.Split(',')) {
            string trimmed = entry.Trim();
            if (trimmed.Length == 0) {
                continue;
            }

            // "D" gives one part and "D=1=2" three; both are malformed.
            string[] parts = trimmed.Split('=');
            string name = parts[0].Trim();
            if (parts.Length == 2 && name.Length > 0 && !weights.ContainsKey(name) &&
                int.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out int weight)) {
                weights.Add(name, weight);
            } else {
                bad.Add(trimmed);
            }
        }

        if (bad.Count > 0) {
            malformed.Add(
                $"{section} Risk Level weights: ignoring \"{string.Join("\", \"", bad)}\". Each entry is a Risk Level listed once, \"=\" and a whole number of 0 or more, such as D=1.");
        }

        return weights;
    }

    /// <summary>
    /// The pool's moons grouped by Risk Level, in order of first appearance, each group with
    /// its listed weight or else the other Risk Levels' weight.
    /// </summary>
    private static List<RiskLevel> RiskLevels(
        IReadOnlyList<PoolMoon> pool,
        Dictionary<string, int> weights,
        int otherWeight) {
        List<RiskLevel> riskLevels = new List<RiskLevel>();
        Dictionary<string, RiskLevel> byName = new Dictionary<string, RiskLevel>(StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < pool.Count; i++) {
            // Trimmed, so " D" and "D" share a group. A blank Risk Level gets its own group and
            // always the other weight, since a blank weight name is malformed.
            string riskLevel = pool[i].RiskLevel.Trim();
            if (!byName.TryGetValue(riskLevel, out RiskLevel group)) {
                bool listed = weights.TryGetValue(riskLevel, out int weight);
                group = new RiskLevel(riskLevel, listed ? weight : otherWeight, listed);
                byName.Add(riskLevel, group);
                riskLevels.Add(group);
            }

            group.Moons.Add(i);
        }

        return riskLevels;
    }

    private static string DescribeUnlisted(List<RiskLevel> riskLevels, IReadOnlyList<PoolMoon> pool) {
        StringBuilder text = new StringBuilder();
        foreach (RiskLevel riskLevel in riskLevels) {
            if (riskLevel.IsListed) {
                continue;
            }

            if (text.Length > 0) {
                text.Append(", ");
            }

            text.Append(riskLevel.Name.Length > 0 ? riskLevel.Name : "(blank)").Append(" (");
            for (int i = 0; i < riskLevel.Moons.Count; i++) {
                if (i > 0) {
                    text.Append(", ");
                }

                text.Append(pool[riskLevel.Moons[i]].Key);
            }

            text.Append(')');
        }

        return text.ToString();
    }

    /// <summary>
    /// Shares the picks among the Risk Levels in proportion to their weights, never more than
    /// a Risk Level has moons left. The picks left over from rounding go at random, weighted
    /// by how far each Risk Level's share fell short of a whole pick.
    /// </summary>
    private void SharePicks(List<RiskLevel> riskLevels, int picks) {
        // Two picks, A weight 1 and B weight 2, total 3. A's credit is 2: owed 0, remainder 2. B's
        // credit is 4: owed 1, remainder 1. The leftover pick goes to A with chance 2/3, to B with
        // 1/3.
        List<long> credits = new List<long>(riskLevels.Count);
        // Ends when the picks are given out or no Risk Level has both weight and room. In the
        // second case the offer is smaller than Offered Moons.
        while (picks > 0) {
            long total = 0;
            foreach (RiskLevel level in riskLevels) {
                if (level.CanTakeMorePicks) {
                    // A long, because int weights can add up past int.MaxValue.
                    total += level.Weight;
                }
            }

            if (total == 0) {
                return;
            }

            int remaining = picks;
            int unpaid = remaining;
            credits.Clear();
            foreach (RiskLevel level in riskLevels) {
                long remainder = 0;
                if (level.CanTakeMorePicks) {
                    // The product of a pick count and a weight can overflow an int.
                    long credit = (long) remaining * level.Weight;
                    int owed = (int) (credit / total);
                    unpaid -= owed;
                    // Picks cut off by the cap stay in picks, and the next pass shares them among
                    // Risk Levels that still have room.
                    int awarded = Math.Min(owed, level.Room); // no more than the Risk Level has moons left
                    level.Picks += awarded;
                    picks -= awarded;
                    // A Risk Level filled by the cap keeps remainder 0, so it can't win a leftover
                    // pick.
                    if (level.CanTakeMorePicks) {
                        remainder = credit % total;
                    }
                }

                credits.Add(remainder);
            }

            // Remainders add up to unpaid × total, each below total, so enough Risk Levels hold
            // one. A Risk Level filled by the cap gives up its remainder, so they can run out; the
            // break then leaves the rest to the next pass. Zeroing a winner's credit gives each
            // Risk Level at most one leftover per pass.
            for (; unpaid > 0; unpaid--) {
                int winner = RandomWeighted(credits);
                if (winner < 0) {
                    break;
                }

                riskLevels[winner].Picks++;
                picks--;
                credits[winner] = 0;
            }
        }
    }

    private List<int> PickMoons(RiskLevel riskLevel, IReadOnlyList<PoolMoon> pool, int guaranteedAfter) {
        List<int> moons = new List<int>(riskLevel.Moons);
        List<long> absences = new List<long>(moons.Count);
        foreach (int index in moons) {
            absences.Add(Absence(pool[index]));
        }

        List<int> picked = new List<int>(riskLevel.Picks);
        for (int i = 0; i < riskLevel.Picks; i++) {
            // A moon whose absence has reached guaranteedAfter comes first. Next comes a draw
            // weighted by absence, and if every absence is 0, an even draw.
            int pick = LongestGuaranteed(absences, guaranteedAfter);
            if (pick < 0) {
                pick = RandomWeighted(absences);
            }

            if (pick < 0) {
                pick = RandomBelow(moons.Count);
            }

            picked.Add(moons[pick]);
            // Both lists shrink together, so an index still means the same moon in each.
            moons.RemoveAt(pick);
            absences.RemoveAt(pick);
        }

        return picked;
    }

    /// <summary>
    /// The longest-absent moon whose absence has reached the guaranteed-after, ties broken
    /// at random; -1 when none has.
    /// </summary>
    private int LongestGuaranteed(List<long> absences, int guaranteedAfter) {
        // The threshold starts with no ties, so an absence equal to guaranteedAfter counts. With
        // guaranteedAfter 6 and absences 6, 8, 8, 2, one of the two 8s is taken at random.
        long absence = guaranteedAfter;
        int ties = 0;
        for (int i = 0; i < absences.Count; i++) {
            if (absences[i] > absence) {
                absence = absences[i];
                ties = 1;
            } else if (absences[i] == absence) {
                ties++;
            }
        }

        if (ties == 0) {
            return -1;
        }

        int pick = RandomBelow(ties);
        for (int i = 0; i < absences.Count; i++) {
            // Counts down to the chosen tie.
            if (absences[i] == absence && pick-- == 0) {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// A moon's absence, never below 0.
    /// </summary>
    private static int Absence(PoolMoon moon) => Math.Max(0, moon.Absence);

    /// <summary>
    /// An index picked at random, each with a chance of its weight over the total;
    /// -1 when every weight is 0.
    /// </summary>
    private int RandomWeighted(List<long> weights) {
        long total = 0;
        foreach (long weight in weights) {
            total += weight;
        }

        if (total == 0) {
            return -1;
        }

        // Kept below the total even if the random source returns 1.
        long chosen = Math.Min(total - 1, (long) (_random() * total));
        // Weights 2 and 1 with a random value of 0.7: chosen is 2, which isn't below 2, then 0,
        // which is below 1, so index 1.
        for (int i = 0; i < weights.Count; i++) {
            if (chosen < weights[i]) {
                return i;
            }

            chosen -= weights[i];
        }

        return -1;
    }

    /// <summary>
    /// Count must be above 0; every caller passes a non-empty count.
    /// </summary>
    private int RandomBelow(int count) => Math.Min(count - 1, (int) (_random() * count));

    /// <summary>
    /// The settings that apply now, starting from the defaults and laid over by each
    /// quota's settings in order.
    /// </summary>
    private sealed class QuotaValues {
        public QuotaValues(int offeredMoons, int otherWeight, Dictionary<string, int> weights) {
            OfferedMoons = offeredMoons;
            OtherWeight = otherWeight;
            Weights = weights;
        }

        public int OfferedMoons { get; set; }

        public int OtherWeight { get; set; }

        /// <summary>
        /// Risk Level name to weight, for the Risk Levels where this setting has a say.
        /// </summary>
        public Dictionary<string, int> Weights { get; }
    }

    /// <summary>
    /// A Risk Level's moons in the pool, its weight and the picks it has been given.
    /// </summary>
    private sealed class RiskLevel {
        public RiskLevel(string name, int weight, bool isListed) {
            Name = name;
            Weight = weight;
            IsListed = isListed;
        }

        public string Name { get; }

        public int Weight { get; }

        /// <summary>
        /// Whether the weights gave this Risk Level a weight of its own.
        /// </summary>
        public bool IsListed { get; }

        /// <summary>
        /// The pool's indices of this Risk Level's moons.
        /// </summary>
        public List<int> Moons { get; } = new List<int>();

        public int Picks { get; set; }

        public int Room => Moons.Count - Picks;

        /// <summary>
        /// A Risk Level with weight 0 never takes picks, however many moons it has.
        /// </summary>
        public bool CanTakeMorePicks => Weight > 0 && Room > 0;
    }
}

/// <summary>
/// A day's offer: the moons it names, each moon's absence, the ship's destination and the
/// notices about the settings as the draw has to run them.
/// </summary>
public sealed class DrawResult {
    internal DrawResult(
        IReadOnlyList<string> offeredMoons,
        IReadOnlyDictionary<string, int> absences,
        ShipMove ship,
        string shipDestination,
        IReadOnlyList<string> warnings) {
        OfferedMoons = offeredMoons;
        Absences = absences;
        Ship = ship;
        ShipDestination = shipDestination;
        Warnings = warnings;
    }

    /// <summary>
    /// The offered moons' keys, in Moon Pool order.
    /// </summary>
    public IReadOnlyList<string> OfferedMoons { get; }


    /// <summary>
    /// Each pool moon's absence after this day: 0 for an offered moon, one more than before
    /// for the rest.
    /// </summary>
    public IReadOnlyDictionary<string, int> Absences { get; }

    public ShipMove Ship { get; }

    public string ShipDestination { get; }

    public IReadOnlyList<string> Warnings { get; }
}

/// <summary>
/// One Moon Pool entry as the draw sees it: a moon's key, its Risk Level, and how many
/// days it has gone unoffered.
/// </summary>
public sealed class PoolMoon {
    /// <summary>
    /// Absence defaults to 1, so a new moon has a weight in the absence draw.
    /// </summary>
    public PoolMoon(string key, string riskLevel, int absence = 1) {
        Key = key;
        RiskLevel = riskLevel;
        Absence = absence;
    }

    /// <summary>
    /// How many days the moon has gone unoffered.
    /// </summary>
    public int Absence { get; }

    public string Key { get; }

    public string RiskLevel { get; }
}

/// <summary>
/// One quota's settings; a setting the quota leaves blank keeps the earlier quota's.
/// </summary>
public sealed class QuotaSettings {
    /// <summary>
    /// How this quota's Risk Level weights combine with the earlier ones; null takes the
    /// rule's default.
    /// </summary>
    public QuotaMode? Mode { get; set; }

    /// <summary>
    /// This quota's Offered Moons; blank or -1 keeps the earlier value.
    /// </summary>
    public string OfferedMoons { get; set; } = "";

    /// <summary>
    /// This quota's Risk Level weights, such as "D=1,C=2"; blank or -1 keeps the earlier ones.
    /// </summary>
    public string RiskLevelWeights { get; set; } = "";

    /// <summary>
    /// This quota's weight for Risk Levels the weights don't list; blank or -1 keeps the
    /// earlier value.
    /// </summary>
    public string OtherRiskLevelsWeight { get; set; } = "";
}
