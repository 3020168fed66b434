using System.Collections.Generic;

namespace RandomMoons.Draw;

/// <summary>
/// Everything the draw looks at, already read out of the config and the lobby's state.
/// </summary>
public sealed class DrawInput {
    /// <summary>
    /// How many moons to offer, before any quota's settings.
    /// </summary>
    public int OfferedMoons { get; set; }

    /// <summary>
    /// How a quota's Risk Level weights combine with the earlier ones when the quota
    /// doesn't say.
    /// </summary>
    public QuotaMode DefaultQuotaMode { get; set; }

    /// <summary>
    /// The key of the moon the ship is headed for, or null to leave the ship alone.
    /// </summary>
    public string ShipMoon { get; set; }

    /// <summary>
    /// The moons a draw can offer, with their Risk Levels and absences.
    /// </summary>
    public IReadOnlyList<PoolMoon> MoonPool { get; set; } = System.Array.Empty<PoolMoon>();

    /// <summary>
    /// The current quota's number, from 1: how many quotas' settings apply.
    /// </summary>
    public int Quota { get; set; } = 1;

    /// <summary>
    /// The Risk Level weights setting, such as "D=1,C=2", before any quota's settings.
    /// </summary>
    public string RiskLevelWeights { get; set; } = "";

    /// <summary>
    /// The weight of a Risk Level the weights don't list.
    /// </summary>
    public int OtherRiskLevelsWeight { get; set; } = 1;

    /// <summary>
    /// Each quota's settings, in order: index zero holds the first quota's.
    /// </summary>
    public IReadOnlyList<QuotaSettings> QuotaSettings { get; set; } = System.Array.Empty<QuotaSettings>();

    /// <summary>
    /// The absence at which a moon is picked ahead of its Risk Level's other moons.
    /// </summary>
    public int GuaranteedAfter { get; set; } = 6;
}
