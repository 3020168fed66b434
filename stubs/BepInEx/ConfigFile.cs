// Stand-in for BepInEx's configuration: a .cfg file of [Section] and Key = value lines, read at start and
// written back with every entry bound, its description and its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string _path;
    // Every value typed in the file, bound or not, so unbound ones are written back too.
    private readonly Dictionary<(string Section, string Key), string> _typed = new();
    private readonly List<(string Section, string Key, string Description, string Default, string Value)> _bound = new();

    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path))
        {
            return;
        }

        var section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            var equals = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
            }
            else if (!line.StartsWith('#') && equals > 0)
            {
                _typed[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        // An unreadable value keeps the default; a readable one is clamped to the acceptable values.
        var value = _typed.TryGetValue((section, key), out var text) && TryParse(text, out T typed) ? typed : defaultValue;
        var entry = new ConfigEntry<T>(description.AcceptableValues == null ? value : (T)description.AcceptableValues.Clamp(value));

        var about = description.Description + (description.AcceptableValues == null ? "" : "\n" + description.AcceptableValues.Describe());
        if (typeof(T).IsEnum)
        {
            about += "\nAcceptable values: " + string.Join(", ", Enum.GetNames(typeof(T)));
        }

        // Binding the same section and key again adds a second entry here, which is then written
        // twice, whereas BepInEx hands back the entry already bound.
        _bound.Add((section, key, about, defaultValue.ToString(), entry.Value.ToString()));
        Write();
        return entry;
    }

    private static bool TryParse<T>(string text, out T value)
    {
        value = default;
        try
        {
            if (typeof(T).IsEnum)
            {
                if (!Enum.TryParse(typeof(T), text, true, out var parsed) || !Enum.IsDefined(typeof(T), parsed))
                {
                    return false;
                }

                value = (T)parsed;
            }
            else
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            return true;
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            return false;
        }
    }

    private void Write()
    {
        var text = new StringBuilder();
        foreach (var section in _bound.Select(entry => entry.Section).Concat(_typed.Keys.Select(key => key.Section)).Distinct())
        {
            text.Append($"[{section}]\n");
            foreach (var entry in _bound.Where(entry => entry.Section == section))
            {
                // Each entry is written without the "# Setting type" line that BepInEx puts above
                // the default value.
                text.Append($"\n## {entry.Description.Replace("\n", "\n## ")}\n# Default value: {entry.Default}\n{entry.Key} = {entry.Value}\n");
            }

            foreach (var typed in _typed.Where(typed => typed.Key.Section == section && !_bound.Any(entry => (entry.Section, entry.Key) == typed.Key)))
            {
                text.Append($"\n{typed.Key.Key} = {typed.Value}\n");
            }

            text.Append('\n');
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        File.WriteAllText(_path, text.ToString());
    }
}

public sealed class ConfigEntry<T>(T value)
{
    /// <summary>
    /// Setting Value here neither raises an event nor saves the file, whereas a BepInEx entry
    /// raises SettingChanged and by default saves its file.
    /// </summary>
    public T Value { get; set; } = value;
}

public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
{
    public string Description { get; } = description;
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string Describe();
}

public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;

    public override string Describe() => $"Acceptable value range: From {minValue} to {maxValue}";
}
