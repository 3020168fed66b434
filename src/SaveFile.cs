using System;
using System.Collections.Generic;
using RandomMoons.Draw;

namespace RandomMoons;

internal static class SaveFile
{
    // A pair of keys per save file, so a save starts as a new one for this mod when
    // they're missing.
    private const string OfferedMoonsKey = "RandomMoons_OfferedMoons";
    private const string AbsencesKey = "RandomMoons_Absences";
    private const string GameVersionKey = "FileGameVers"; // the game's own flag for "this file is real"

    private static string Name => GameNetworkManager.Instance.currentSaveFileName;

    /// <summary>
    /// Returns null when either key is missing or can't be read. The caller then draws a new offer.
    /// </summary>
    public static SavedOffer? Load()
    {
        // One key without the other counts as no saved offer.
        if (!ES3.KeyExists(OfferedMoonsKey, Name) || !ES3.KeyExists(AbsencesKey, Name))
        {
            return null;
        }

        try
        {
            return new SavedOffer(ES3.Load<List<string>>(OfferedMoonsKey, Name),
                ES3.Load<Dictionary<string, int>>(AbsencesKey, Name));
        }
        catch (Exception exception)
        {
            RandomMoons.Logger.LogError($"Couldn't read the saved offer, so this save starts as a new one:\n{exception}");
            return null;
        }
    }

    /// <summary>
    /// Concrete List and Dictionary copies are saved, matching the types Load asks for.
    /// </summary>
    public static void Save(SavedOffer offer)
    {
        // A save the game hasn't written yet gets none of this mod's keys.
        if (!ES3.KeyExists(GameVersionKey, Name))
        {
            return;
        }

        ES3.Save(OfferedMoonsKey, new List<string>(offer.OfferedMoons), Name);

        var absences = new Dictionary<string, int>(offer.Absences.Count);
        foreach (var moonAndAbsence in offer.Absences)
        {
            absences.Add(moonAndAbsence.Key, moonAndAbsence.Value);
        }

        ES3.Save(AbsencesKey, absences, Name);
    }

    /// <summary>
    /// With the keys gone, the next Load returns null.
    /// </summary>
    public static void Delete()
    {
        ES3.DeleteKey(OfferedMoonsKey, Name);
        ES3.DeleteKey(AbsencesKey, Name);
    }
}
