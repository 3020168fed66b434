// Stand-in for DawnLib's moons: the registry, each moon's key, tags and purchase predicate, and
// DawnLib's part of the terminal's moons catalogue.
using System;
using System.Collections.Generic;
using System.Text;

namespace Dawn;

public static class LethalContent
{
    public static MoonRegistry Moons { get; } = new();
}

public sealed class MoonRegistry
{
    private readonly List<DawnMoonInfo> _moons = new();

    public IEnumerable<DawnMoonInfo> Values => _moons;

    /// <summary>
    /// Raised once the moons are registered and tagged.
    /// </summary>
    public event Action AfterTagging;

    /// <summary>
    /// The example's part, as a moon's mod registers it.
    /// </summary>
    public void Register(DawnMoonInfo moon) => _moons.Add(moon);

    /// <summary>
    /// The example's part: the moons are tagged.
    /// </summary>
    public void Tag() => AfterTagging?.Invoke();

    internal DawnMoonInfo Find(SelectableLevel level) => _moons.Find(moon => moon.Level == level);

    /// <summary>
    /// Every moon with a route, less those whose predicate hides them.
    /// </summary>
    public string Catalogue()
    {
        var text = new StringBuilder("Moons:\n");
        foreach (var moon in _moons)
        {
            if (moon.RouteNode != null && moon.DawnPurchaseInfo.PurchasePredicate.CanPurchase() is not TerminalPurchaseResult.HiddenPurchaseResult)
            {
                text.Append($"* {moon.GetNumberlessPlanetName()} [{moon.Level.riskLevel}]\n");
            }
        }

        return text.ToString();
    }
}

public sealed record NamespacedKey(string Namespace, string Key)
{
    public override string ToString() => $"{Namespace}:{Key}";
}

public static class Tags
{
    public static readonly NamespacedKey Company = new("dawn_lib", "company");
    public static readonly NamespacedKey Unimplemented = new("dawn_lib", "unimplemented");
}

public sealed class DawnMoonInfo(NamespacedKey key, SelectableLevel level, TerminalNode routeNode, ITerminalPurchasePredicate predicate, params NamespacedKey[] tags)
{
    public NamespacedKey Key { get; } = key;
    public SelectableLevel Level { get; } = level;

    /// <summary>
    /// Null for a moon with no route.
    /// </summary>
    public TerminalNode RouteNode { get; } = routeNode;

    public DawnPurchaseInfo DawnPurchaseInfo { get; } = new() { PurchasePredicate = predicate };

    public bool HasTag(NamespacedKey tag) => Array.IndexOf(tags, tag) >= 0;

    /// <summary>
    /// "41 Experimentation" gives "Experimentation".
    /// </summary>
    public string GetNumberlessPlanetName() => Level.PlanetName.TrimStart("0123456789 ".ToCharArray());
}

public sealed class DawnPurchaseInfo
{
    public ITerminalPurchasePredicate PurchasePredicate { get; set; }
}

public static class SelectableLevelExtensions
{
    /// <summary>
    /// Null for a level DawnLib doesn't know.
    /// </summary>
    public static DawnMoonInfo GetDawnInfo(this SelectableLevel level) => LethalContent.Moons.Find(level);
}
