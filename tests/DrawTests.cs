/*
 * Drives the draw model directly rather than through the example, with a fixed random value. It
 * builds DrawInput records and checks the offered moons, absences, warnings and ship move in each
 * DrawResult, and how a SavedOffer is restored.
 */
using System.Collections.Generic;
using System.Linq;
using RandomMoons.Draw;

namespace RandomMoons.Tests;

public class DrawTests
{
    /// <summary>
    /// Every call to the model's random source returns the same number, 0.5 unless one is given, so
    /// each draw here can be repeated.
    /// </summary>
    private static DrawResult Draw(DrawInput input, double random = 0.5) => new DrawModel(() => random).Draw(input);

    private static PoolMoon[] Pool(params (string Key, string RiskLevel, int Absence)[] moons) =>
        moons.Select(moon => new PoolMoon(moon.Key, moon.RiskLevel, moon.Absence)).ToArray();

    [Fact]
    public void PicksAreSharedByWeightAndCappedAtARiskLevelsMoons()
    {
        // A has weight 10 but only one moon, so it takes one of the three picks and the B moons
        // fill the rest. The sum of 2 fits this: offered moons drop to absence 0, and the B moon
        // left out goes from 1 to 2.
        var result = Draw(new DrawInput
        {
            OfferedMoons = 3, RiskLevelWeights = "A=10, B=1",
            MoonPool = Pool(("a1", "A", 1), ("b1", "B", 1), ("b2", "B", 1), ("b3", "B", 1))
        });

        Assert.Equal(3, result.OfferedMoons.Count);
        Assert.Contains("a1", result.OfferedMoons);
        Assert.Equal(0, result.Absences["a1"]);
        Assert.Equal(2, result.Absences.Values.Sum());
    }

    [Fact]
    public void GuaranteedMoonsComeFirstAndTheDayBeforesOfferSitsOut()
    {
        var pool = Pool(("waited", "A", 6), ("fresh", "A", 1), ("offered", "A", 0), ("other", "A", 2));
        // Both ends of the random range give the same answers. "waited", at absence 6, meets
        // GuaranteedAfter 6 and takes the single pick. "offered", at absence 0, is left out even
        // with three picks from four moons.
        foreach (var random in new[] { 0.0, 0.99 })
        {
            var guaranteed = Draw(new DrawInput { OfferedMoons = 1, GuaranteedAfter = 6, MoonPool = pool }, random);
            Assert.Equal(["waited"], guaranteed.OfferedMoons);

            var drawn = Draw(new DrawInput { OfferedMoons = 3, GuaranteedAfter = 10, MoonPool = pool }, random);
            Assert.DoesNotContain("offered", drawn.OfferedMoons);
        }
    }

    [Fact]
    public void QuotaSectionsLayOverTheDefaults()
    {
        var pool = Pool(("d", "D", 1), ("c", "C", 1), ("b", "B", 1));
        string[] Offered(QuotaMode? mode, QuotaMode defaultMode = QuotaMode.Merge, int quota = 2) => Draw(new DrawInput
        {
            OfferedMoons = 3, RiskLevelWeights = "D=0", MoonPool = pool, Quota = quota, DefaultQuotaMode = defaultMode,
            QuotaSettings =
            [
                new QuotaSettings { OfferedMoons = "2", RiskLevelWeights = "-1", OtherRiskLevelsWeight = "" },
                new QuotaSettings { OfferedMoons = "-1", RiskLevelWeights = "C=0", Mode = mode }
            ]
        }).OfferedMoons.ToArray();

        // Quota 1 keeps the Defaults' weights and offers 2, which Quota 2 keeps.
        Assert.Equal(["c", "b"], Offered(QuotaMode.Merge, quota: 1));
        // Merge lays Quota 2's C=0 over the Defaults' D=0, which leaves only B. Replace drops D=0,
        // so d comes back. A section with no mode of its own follows DefaultQuotaMode.
        Assert.Equal(["b"], Offered(QuotaMode.Merge));
        Assert.Equal(["d", "b"], Offered(QuotaMode.Replace));
        Assert.Equal(["d", "b"], Offered(null, QuotaMode.Replace));
        Assert.Equal(["b"], Offered(null));
    }

    [Fact]
    public void MalformedSettingsAreNamedInTheWarnings()
    {
        var warnings = Draw(new DrawInput
        {
            OfferedMoons = 1, RiskLevelWeights = "D=1, X, C=1=2, d=3, B=-1", MoonPool = Pool(("d", "D", 1)),
            QuotaSettings = [new QuotaSettings { OfferedMoons = "+2", OtherRiskLevelsWeight = "many", RiskLevelWeights = "=4" }]
        }).Warnings;

        // Every rejected entry of one setting is named in a single warning, which is prefixed by
        // its section, [Defaults] or [Quota N].
        Assert.Contains(warnings, warning => warning.StartsWith("[Defaults] Risk Level weights: ignoring \"X\", \"C=1=2\", \"d=3\", \"B=-1\"."));
        Assert.Contains(warnings, warning => warning.StartsWith("[Quota 1] Offered Moons: ignoring \"+2\""));
        Assert.Contains(warnings, warning => warning.StartsWith("[Quota 1] Other Risk Levels weight: ignoring \"many\""));
        Assert.Contains(warnings, warning => warning.StartsWith("[Quota 1] Risk Level weights: ignoring \"=4\""));
    }

    [Fact]
    public void AnEmptyOfferSaysWhy()
    {
        // The reason for an empty offer is expected as the first warning.
        string Notice(int offered, string weights, params PoolMoon[] pool) =>
            Draw(new DrawInput { OfferedMoons = offered, RiskLevelWeights = weights, MoonPool = pool }).Warnings[0];

        Assert.Contains("the Moon Pool is empty", Notice(3, ""));
        Assert.Contains("Offered Moons is 0", Notice(0, "", Pool(("d", "D", 1))));
        Assert.Contains("every Risk Level in the Moon Pool has weight 0", Notice(3, "D=0", Pool(("d", "D", 1))));
    }

    [Fact]
    public void TheShipStaysOrHeadsForAnOfferedMoonOrTheCompanyBuilding()
    {
        DrawResult Ship(string? shipMoon, int offered) =>
            Draw(new DrawInput { OfferedMoons = offered, ShipMoon = shipMoon!, MoonPool = Pool(("d", "D", 1), ("c", "C", 1)) });

        // A ship with no moon stays when nothing is offered, and a ship at an offered moon stays.
        // A ship at a moon outside the pool moves to the first offered moon. When nothing is
        // offered, the ship is sent to the Company building.
        Assert.Equal(ShipMove.Stay, Ship(null, 0).Ship);
        Assert.Equal(ShipMove.Stay, Ship("d", 2).Ship);
        var moved = Ship("gone", 1);
        Assert.Equal((ShipMove.MoveToOfferedMoon, moved.OfferedMoons[0]), (moved.Ship, moved.ShipDestination));
        Assert.Equal(ShipMove.MoveToCompanyBuilding, Ship("d", 0).Ship);
    }

    [Fact]
    public void ASavedOfferRestoresTheMoonsStillThereAndMovesTheShip()
    {
        var saved = new SavedOffer(["vow", "gone", "titan"], new Dictionary<string, int> { ["vow"] = 0, ["gone"] = 0, ["rend"] = 4 })
            .Restore(["vow", "titan", "rend"]);

        // Restore keeps only moons that are still present. "gone" leaves both the offer and the
        // absences, while rend's absence of 4 survives even though rend wasn't offered.
        Assert.Equal(["vow", "titan"], saved.OfferedMoons);
        Assert.Equal(new Dictionary<string, int> { ["vow"] = 0, ["rend"] = 4 }, saved.Absences);
        Assert.Equal((ShipMove.Stay, null), saved.MoveShip(null, []));
        Assert.Equal((ShipMove.Stay, null), saved.MoveShip("titan", ["titan"]));
        Assert.Equal((ShipMove.MoveToOfferedMoon, "titan"), saved.MoveShip("rend", ["vow"]));
        Assert.Equal((ShipMove.MoveToCompanyBuilding, null), saved.MoveShip("rend", ["vow", "titan"]));
    }
}
