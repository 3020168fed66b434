/*
 * Checks settings parsing on its own. It tests ExcludedMoons matching against DawnMoonInfo
 * records, and RandomMoonsConfig reading the Draw, Defaults and Quota sections of a written config
 * file.
 */
using System.IO;
using BepInEx.Configuration;
using Dawn;
using RandomMoons.Draw;
using RandomMoons.Moons;

namespace RandomMoons.Tests;

public class SettingsTests
{
    [Fact]
    public void ExcludedMoonsMatchByKeyNameAndNameWithoutItsNumber()
    {
        DawnMoonInfo Moon(string planet, string key) =>
            new(new NamespacedKey("lethal_company", key), new SelectableLevel { PlanetName = planet }, null!, new PlainPurchasePredicate());
        DawnMoonInfo vow = Moon("56 Vow", "vow"), titan = Moon("8 Titan", "titan"), rend = Moon("85 Rend", "rend"), dine = Moon("7 Dine", "dine");

        // Entries match by key in any case, by full planet name, or the way "Rend7" does. The
        // empty entry is ignored, and the two entries that match nothing are returned as typed.
        var excluded = new ExcludedMoons("LETHAL_COMPANY:vow, 8 titan,, Rend7 , Nowhere, lethal_company:nowhere");

        Assert.True(excluded.Contains(vow));
        Assert.True(excluded.Contains(titan));
        Assert.True(excluded.Contains(rend));
        Assert.False(excluded.Contains(dine));
        Assert.Equal(["Nowhere", "lethal_company:nowhere"], excluded.Unmatched([vow, titan, rend, dine]));
    }

    [Fact]
    public void AConfigFilesQuotaSectionsAreReadBackAsQuotaSettings()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cfg");
        // An Offered Moons of 500 comes back as 100. Modes parse in any case, while "Default" and
        // "Sideways" both give a null mode, and -1 is written back as typed.
        File.WriteAllText(path, "[Draw]\nQuota sections = 3\nDefault quota mode = replace\n\n[Defaults]\nOffered Moons = 500\n\n" +
                                "[Quota 1]\nOffered Moons = 2\nMode = merge\n\n[Quota 2]\nRisk Level weights = D=1\nMode = Default\n\n" +
                                "[Quota 3]\nOther Risk Levels weight = -1\nMode = Sideways\n");

        var config = new RandomMoonsConfig(new ConfigFile(path));
        var quotas = config.Quotas();

        Assert.Equal(QuotaMode.Replace, config.DefaultQuotaMode);
        Assert.Equal(100, config.OfferedMoons);
        Assert.Equal(3, quotas.Count);
        Assert.Equal(("2", QuotaMode.Merge), (quotas[0].OfferedMoons, quotas[0].Mode));
        Assert.Equal(("D=1", null), (quotas[1].RiskLevelWeights, quotas[1].Mode));
        Assert.Equal(("-1", null), (quotas[2].OtherRiskLevelsWeight, quotas[2].Mode));
        Assert.Contains("Other Risk Levels weight = -1", File.ReadAllText(path));
    }
}
