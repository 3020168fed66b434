/*
 * Binds every Random Moons setting: the Draw section, the Defaults, and a run of numbered Quota
 * sections whose count is read once, here. Each getter reads its entry's current Value, so edits
 * made while the game runs reach the next Draw, except the section count. Quotas() snapshots each
 * section's raw text and mode per call, with list index 0 standing for Quota 1. A section's
 * Default mode becomes a null Mode, and the draw receives DefaultQuotaMode alongside it.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using RandomMoons.Draw;

namespace RandomMoons;

// Binds the config at startup. Strings are kept as typed; parsing happens per Draw,
// so each Quota can get feedback about problems in its own section.
internal sealed class RandomMoonsConfig
{
    /// <summary>
    /// Section names as they appear in the config file.
    /// </summary>
    private const string Draw = "Draw";
    private const string Defaults = "Defaults";

    private readonly ConfigEntry<int> _guaranteedAfter;
    private readonly ConfigEntry<string> _excludedMoons;
    private readonly ConfigEntry<QuotaMode> _defaultQuotaMode;

    private readonly ConfigEntry<int> _offeredMoons;
    private readonly ConfigEntry<string> _riskLevelWeights;
    private readonly ConfigEntry<int> _otherRiskLevelsWeight;

    private readonly List<QuotaSection> _quotas = new();

    public RandomMoonsConfig(ConfigFile file)
    {
        // BepInEx keeps the value inside 1 to 100.
        _guaranteedAfter = file.Bind(Draw, "Guaranteed after", 6,
            new ConfigDescription(
                "How many Draws in a row a moon can go without being offered " +
                "before it is guaranteed: it is then offered whenever its " +
                "Risk Level gets a pick, the moon that has waited longest " +
                "first. Lower makes moons come back faster. Until then, a " +
                "moon's chance grows with each Draw it isn't offered, and a " +
                "moon just offered sits out the next Draw unless too few other " +
                "moons of its Risk Level are left.",
                new AcceptableValueRange<int>(1, 100)));

        // Kept as raw text; ExcludedMoons() parses it again on every call.
        _excludedMoons = file.Bind(Draw, "Excluded moons", "",
            "Moons that are never offered, separated by commas. Use a moon's " +
            "name, with or without its number (Experimentation, 41 " +
            "Experimentation), or its DawnLib key (lethal_company:experimentation). " +
            "The log warns about names that match no moon.");

        _defaultQuotaMode = file.Bind(Draw, "Default quota mode", QuotaMode.Merge,
            "How a Quota section's Risk Level weights combine with the earlier " +
            "Quotas', unless the section sets its own Mode. Merge: Risk Levels " +
            "the section doesn't list keep their earlier weights. Replace: they " +
            "get the Other Risk Levels weight.");

        // A local read only below to size _quotas, which is why a change needs a restart.
        var quotaSections = file.Bind(Draw, "Quota sections", 5,
            new ConfigDescription(
                "How many Quota sections ([Quota 1], [Quota 2]...) Random Moons " +
                "reads. Every Quota after the last section keeps that section's " +
                "settings. Takes effect after a restart. Lowering it leaves the " +
                "sections above it in this file, where they are ignored.",
                new AcceptableValueRange<int>(0, 100)));

        // 0 is allowed, which offers no moons beyond the Company building.
        _offeredMoons = file.Bind(Defaults, "Offered Moons", 3,
            new ConfigDescription(
                "How many moons each Draw offers. The Company building is always " +
                "available on top.",
                new AcceptableValueRange<int>(0, 100)));

        _riskLevelWeights = file.Bind(Defaults, "Risk Level weights", "",
            "How large a share of the Offered Moons each Risk Level gets, " +
            "relative to the others, as Risk Level=weight pairs separated by " +
            "commas (D=1, C=1, B=2). Risk Levels are the letter grades the " +
            "terminal shows, including LunarConfig's changes; case doesn't matter. " +
            "A weight of 0 means that Risk Level is never offered. The log warns " +
            "about malformed entries and names the Risk Levels not listed here.");

        _otherRiskLevelsWeight = file.Bind(Defaults, "Other Risk Levels weight", 1,
            new ConfigDescription(
                "The weight of every Risk Level that Risk Level weights doesn't " +
                "list, such as a modded moon's.",
                new AcceptableValueRange<int>(0, 100)));

        // Quota numbers start at 1 to match Draws' Quota(): a value of 5 binds [Quota 1] through
        // [Quota 5], and 0 binds none.
        for (var quota = 1; quota <= quotaSections.Value; quota++)
        {
            _quotas.Add(new QuotaSection(file, quota));
        }
    }

    public int GuaranteedAfter => _guaranteedAfter.Value;
    public QuotaMode DefaultQuotaMode => _defaultQuotaMode.Value;
    public int OfferedMoons => _offeredMoons.Value;
    public string RiskLevelWeights => _riskLevelWeights.Value;
    public int OtherRiskLevelsWeight => _otherRiskLevelsWeight.Value;

    public Moons.ExcludedMoons ExcludedMoons() => new(_excludedMoons.Value);

    /// <summary>
    /// Built fresh on every call, so each Draw sees the current text of every section.
    /// </summary>
    public IReadOnlyList<QuotaSettings> Quotas()
    {
        var quotas = new List<QuotaSettings>(_quotas.Count);
        foreach (var quota in _quotas)
        {
            quotas.Add(quota.Settings());
        }

        return quotas;
    }

    /// <summary>
    /// Adds Default on top of QuotaMode, so that a section can defer to the Default quota mode
    /// setting.
    /// </summary>
    internal enum QuotaSectionMode
    {
        Default,
        Merge,
        Replace
    }

    private sealed class QuotaSection
    {
        /// <summary>
        /// Strings rather than ints, so that empty or -1 can mean "inherit"; the draw does the
        /// parsing.
        /// </summary>
        private readonly ConfigEntry<string> _offeredMoons;
        private readonly ConfigEntry<string> _riskLevelWeights;
        private readonly ConfigEntry<string> _otherRiskLevelsWeight;
        private readonly ConfigEntry<QuotaSectionMode> _mode;

        public QuotaSection(ConfigFile file, int quota)
        {
            var section = $"Quota {quota}";
            // Only used in the descriptions: Quota 1 points back to the [Defaults], and Quota 3
            // points to "Quota 2's".
            var fallback = quota == 1 ? "the [Defaults]" : $"Quota {quota - 1}'s";

            _offeredMoons = file.Bind(section, "Offered Moons", "",
                $"How many moons each Draw offers during Quota {quota}. Empty or -1 uses {fallback}.");

            _riskLevelWeights = file.Bind(section, "Risk Level weights", "",
                $"The Risk Level weights during Quota {quota}, written like the [Defaults] ones. Mode " +
                $"decides what the Risk Levels not listed here get. Empty or -1 uses {fallback}.");

            _otherRiskLevelsWeight = file.Bind(section, "Other Risk Levels weight", "",
                $"The weight of every Risk Level that no weight lists, during Quota {quota}. Empty or -1 " +
                $"uses {fallback}.");

            _mode = file.Bind(section, "Mode", QuotaSectionMode.Default,
                "How this section's Risk Level weights combine with the earlier ones. Default: as Default " +
                "quota mode says. Merge: Risk Levels not listed here keep their earlier weights. Replace: " +
                "they get the Other Risk Levels weight.");
        }

        /// <summary>
        /// Passes the text through unparsed; Merge and Replace map across, and Default maps to a
        /// null Mode.
        /// </summary>
        public QuotaSettings Settings() => new()
        {
            OfferedMoons = _offeredMoons.Value,
            RiskLevelWeights = _riskLevelWeights.Value,
            OtherRiskLevelsWeight = _otherRiskLevelsWeight.Value,
            Mode = _mode.Value switch
            {
                QuotaSectionMode.Merge => QuotaMode.Merge,
                QuotaSectionMode.Replace => QuotaMode.Replace,
                _ => null
            }
        };
    }
}
