namespace RandomMoons.Draw;

/// <summary>
/// How a quota's Risk Level weights combine with the earlier ones.
/// </summary>
public enum QuotaMode {
    /// <summary>
    /// Risk Levels the quota doesn't list keep their earlier weights.
    /// </summary>
    Merge,

    /// <summary>
    /// Risk Levels the quota doesn't list get the other Risk Levels' weight.
    /// </summary>
    Replace
}
