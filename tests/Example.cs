using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RandomMoons.Tests;

/// <summary>
/// Runs the example, which loads the plugin as the game would, in a folder of its own.
/// </summary>
internal sealed class Example
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("random-moons-").FullName;

    /// <summary>
    /// Settings typed into the plugin's config file before it starts, such as "[Defaults]\nOffered Moons = 2".
    /// </summary>
    public Example(string config = "", string dawnConfig = "")
    {
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", "RandomMoons.cfg"), config);
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", "com.github.teamxiaolan.dawnlib.cfg"), dawnConfig);
    }

    public string SaveFile => Path.Combine(Folder, "LCSaveFile1");

    /// <summary>
    /// The console's output for these commands, one a line.
    /// </summary>
    public string Run(string commands, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        args.ToList().ForEach(start.ArgumentList.Add);

        using var process = Process.Start(start)!;
        process.StandardInput.Write(commands);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    public static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;
}
