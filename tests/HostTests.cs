/*
 * Runs the example program with a RandomMoons.cfg text and typed commands, then checks its console
 * output and the files left in its folder. The checks cover the config written at load and the
 * draws for each quota. They also cover the terminal and server refusing moons not offered, the
 * ship leaving such a moon, and the saved offer.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace RandomMoons.Tests;

/// <summary>
/// The host's jobs, through the plugin as the example loads it.
/// </summary>
public class HostTests
{
    // Only the two S+ moons, Titan and Artifice, have weight.
    private const string TwoMoons = "[Defaults]\nOffered Moons = 2\nRisk Level weights = S+=1\nOther Risk Levels weight = 0\n";

    [Fact]
    public void LoadBindsTheConfigAndWarnsAboutVanillaCompatibility()
    {
        // Vanilla Compatibility is set only in DawnLib's config here, and a second run without it
        // must not warn.
        var example = new Example(dawnConfig: "[General]\nVanilla Compatibility = true\n");
        var output = example.Run("");

        Assert.Contains("RandomMoons v1.0.0 has loaded!", output);
        Assert.Contains("DawnLib's \"Vanilla Compatibility\" is on", output);
        Assert.Contains("Quota sections = 5", File.ReadAllText(Path.Combine(example.Folder, "BepInEx", "config", "RandomMoons.cfg")));
        Assert.DoesNotContain("Vanilla Compatibility", new Example().Run(""));
    }

    [Fact]
    public void TakeOverSkipsTheCompanyBuildingAndMoonsWithoutARoute()
    {
        // 11 is the example's 13 moons less Gordion, which is tagged as the Company, and
        // Liquidation, which has no route.
        Assert.Contains("Took over the purchase predicates of 11 moons.", new Example().Run(""));
    }

    [Fact]
    public void TheDrawFollowsTheSettings()
    {
        // Titan is excluded, so of the S+ moons only Artifice has weight, and the pool holds 10
        // (13 less Titan, Gordion and Liquidation). Quota 2 replaces the weights with S=1 and
        // Embrion is locked, so Dine is drawn out of 9.
        var output = new Example(TwoMoons + "[Draw]\nExcluded moons = Titan, Nowhere\nDefault quota mode = Replace\n" +
                                 "[Quota 2]\nRisk Level weights = S=1\n").Run("lock Embrion\norbit\norbit\nquota\norbit\n");

        Assert.Contains("Draw for Quota 1: offering Artifice out of 10 moons in the Moon Pool.", output);
        Assert.Contains("[Tip] Offered Moons: Artifice, and the Company building.", output);
        Assert.Contains("Draw for Quota 2: offering Dine out of 9 moons in the Moon Pool.", output);
        Assert.Equal(1, Example.Count(output, "Excluded moons: no moon is called Nowhere."));
        // Logged at the first draw without Embrion, not again at the second.
        Assert.Equal(1, Example.Count(output, "S (lethal_company:dine), so"));
    }

    [Fact]
    public void TheTerminalHidesAndRefusesMoonsNotOffered()
    {
        var output = new Example(TwoMoons).Run("terminal moons\nterminal vow\nterminal titan\n");

        // Only offered moons are listed, along with Gordion, whose risk level is empty.
        Assert.Contains("Moons:\n* Titan [S+]\n* Artifice [S+]\n* Gordion []\n", output);
        Assert.Contains("Vow isn't offered right now.", output);
        Assert.Contains("Route to 8 Titan? Type CONFIRM.", output);
    }

    [Fact]
    public void TheHostRefusesRoutesToMoonsNotOffered()
    {
        var output = new Example(TwoMoons).Run("rpc titan\nrpc vow\nrpc artifice\n");

        Assert.Contains("Refused a route to Vow: it isn't offered.", output);
        Assert.DoesNotContain("orbiting 56 Vow", output);
        // Vow's route is refused, so the last route taken is Artifice's.
        Assert.EndsWith("The ship is orbiting 68 Artifice.\n", output);
    }

    [Fact]
    public void TheShipLeavesAMoonNotOffered()
    {
        Assert.Matches("Moving the ship from 41 Experimentation to (8 Titan|68 Artifice)", new Example(TwoMoons).Run(""));
        Assert.Contains("Moving the ship from 41 Experimentation to 71 Gordion.",
            new Example("[Defaults]\nOffered Moons = 0\n").Run(""));
    }

    [Fact]
    public void TheSaveKeepsTheOffer()
    {
        var example = new Example(TwoMoons);
        example.Run("orbit\n");
        // Orbiting alone leaves no save file.
        Assert.False(File.Exists(example.SaveFile));

        example.Run("save\n");
        // The ship saved at Experimentation, which isn't offered, heads for the first offered moon.
        File.WriteAllText(example.SaveFile, Regex.Replace(File.ReadAllText(example.SaveFile), "\"PlanetIndex\": \\d+", "\"PlanetIndex\": 0"));
        var restored = example.Run("");
        Assert.Contains("Loaded the saved offer: Titan, Artifice.", restored);
        Assert.Contains("Moving the ship from 41 Experimentation to 8 Titan.", restored);

        // Wrapping the absences object in an array makes the saved offer unreadable, and the run
        // must then start a fresh draw.
        File.WriteAllText(example.SaveFile, File.ReadAllText(example.SaveFile).Replace("\"RandomMoons_Absences\": {", "\"RandomMoons_Absences\": [{").Replace("}\n}", "}]\n}"));
        var unreadable = example.Run("");
        Assert.Contains("Couldn't read the saved offer, so this save starts as a new one", unreadable);
        Assert.Contains("Draw for Quota 1", unreadable);
    }

    [Fact]
    public void ResetForgetsTheSavedOfferUntilTheNextDraw()
    {
        var example = new Example(TwoMoons);
        example.Run("save\nreset\nsave\n");
        // After a reset, saving writes none of the plugin's keys until a later orbit draws again.
        Assert.DoesNotContain("RandomMoons_", File.ReadAllText(example.SaveFile));

        example.Run("orbit\nsave\n");
        Assert.Contains("RandomMoons_OfferedMoons", File.ReadAllText(example.SaveFile));
    }
}
