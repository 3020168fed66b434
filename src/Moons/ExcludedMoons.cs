using System;
using System.Collections.Generic;
using System.Linq;
using Dawn;

namespace RandomMoons.Moons;

/// <summary>
/// A setting's comma-separated list of moons, each matched by the moon's key, its planet
/// name, or its planet name without the number.
/// </summary>
internal sealed class ExcludedMoons {
    private readonly List<string> _entries = new List<string>();

    public ExcludedMoons(string setting) {
        Setting = setting;
        // Blank entries, from ",," or a trailing comma, are dropped, so they match nothing and are
        // never reported as unmatched.
        foreach (string entry in setting.Split(',')) {
            string name = entry.Trim();
            if (name.Length > 0) {
                _entries.Add(name);
            }
        }
    }

    /// <summary>
    /// The setting as typed.
    /// </summary>
    public string Setting { get; }

    /// <summary>
    /// Whether <paramref name="moon"/> is one of the moons in the setting.
    /// </summary>
    public bool Contains(DawnMoonInfo moon) => _entries.Any(entry => Names(entry, moon));

    /// <summary>
    /// The names in the setting that match none of <paramref name="moons"/>.
    /// </summary>
    public List<string> Unmatched(IEnumerable<DawnMoonInfo> moons) {
        List<string> unmatched = new List<string>(_entries);
        foreach (DawnMoonInfo moon in moons) {
            // Removes every entry that names this moon, duplicates included. What is left keeps
            // the setting's order.
            unmatched.RemoveAll(entry => Names(entry, moon));
        }

        return unmatched;
    }

    private static bool Names(string entry, DawnMoonInfo moon) =>
        string.Equals(entry, moon.Key.ToString(), StringComparison.OrdinalIgnoreCase) ||
        string.Equals(entry, moon.Level.PlanetName, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(LettersOnly(entry), LettersOnly(moon.GetNumberlessPlanetName()), StringComparison.OrdinalIgnoreCase);

    private static string LettersOnly(string text) {
        System.Text.StringBuilder letters = new System.Text.StringBuilder(text.Length);
        foreach (char c in text) {
            // char.IsLetter also keeps non-ASCII letters; digits, spaces and punctuation go.
            if (char.IsLetter(c)) {
                letters.Append(c);
            }
        }

        return letters.ToString();
    }
}
