namespace RandomMoons.Tests;

public class DebugLogTests
{
    [Fact]
    public void ADebugBuildLogsTheMoonsOnceAndEachDrawsAbsences()
    {
        var output = new Example().Run("orbit\n");

#if DEBUG
        Assert.Equal(1, Example.Count(output, "Every moon DawnLib lists"));
        Assert.Contains("lethal_company:gordion |  | routable | no, the Company building", output);
        Assert.Equal(2, Example.Count(output, "[debug] Absence before -> after this Draw:"));
#else
        Assert.DoesNotContain("Every moon DawnLib lists", output);
        Assert.DoesNotContain("Absence before", output);
#endif
    }
}
