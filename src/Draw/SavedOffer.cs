using System.Collections.Generic;
using System.Linq;

namespace RandomMoons.Draw;

/// <summary>
/// An offer as the save keeps it: the offered moons' keys and each Moon Pool moon's absence.
/// </summary>
public sealed class SavedOffer {
    public SavedOffer(IReadOnlyList<string> offeredMoons, IReadOnlyDictionary<string, int> absences) {
        OfferedMoons = offeredMoons;
        Absences = absences;
    }

    /// <summary>
    /// The offered moons' keys, in the order they were offered.
    /// </summary>
    public IReadOnlyList<string> OfferedMoons { get; }

    public IReadOnlyDictionary<string, int> Absences { get; }

    /// <summary>
    /// The same offer with only the moons among <paramref name="keys"/>, so a moon gone since the
    /// save drops out of both the offer and the absences.
    /// </summary>
    public SavedOffer Restore(IReadOnlyCollection<string> keys) {
        HashSet<string> known = new HashSet<string>(keys);
        List<string> offered = new List<string>(OfferedMoons.Count);
        foreach (string key in OfferedMoons) {
            if (known.Contains(key)) {
                offered.Add(key);
            }
        }

        Dictionary<string, int> absences = new Dictionary<string, int>(Absences.Count);
        foreach (KeyValuePair<string, int> entry in Absences) {
            if (known.Contains(entry.Key)) {
                absences.Add(entry.Key, entry.Value);
            }
        }

        return new SavedOffer(offered, absences);
    }

    /// <summary>
    /// What the ship does as the save loads. A null <paramref name="shipMoon"/> (the Company
    /// building) or an offered one stays; otherwise the ship heads for the first offered moon
    /// that isn't locked, or the Company building when there is none.
    /// </summary>
    public (ShipMove Ship, string? ShipDestination) MoveShip(string? shipMoon, ICollection<string> locked) {
        if (shipMoon == null || OfferedMoons.Contains(shipMoon)) {
            return (ShipMove.Stay, null);
        }

        foreach (string key in OfferedMoons) {
            if (!locked.Contains(key)) {
                return (ShipMove.MoveToOfferedMoon, key);
            }
        }

        return (ShipMove.MoveToCompanyBuilding, null);
    }
}
