/*
 * Plugin entry point. Awake stores the static Logger and Instance first, because the other classes
 * log through RandomMoons.Logger. It then binds the config before setting up MoonHiding and
 * OfferSync and applying every Harmony patch. Loading requires DawnLib and LethalNetworkAPI at the
 * given minimum versions, uses LethalLevelLoader when present, and refuses to load alongside
 * LethalMoonUnlocks.
 */
using BepInEx;
using HarmonyLib;
using BepInEx.Logging;
using RandomMoons.Moons;

namespace RandomMoons;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
[BepInDependency(DawnGuid, "0.9.25")]
[BepInDependency(LethalNetworkApiGuid, "3.4.2")]
[BepInDependency(LethalLevelLoaderGuid, BepInDependency.DependencyFlags.SoftDependency)]
[BepInIncompatibility(LethalMoonUnlocksGuid)]
public class RandomMoons : BaseUnityPlugin
{
    public static RandomMoons Instance { get; private set; } = null!;

    internal static ManualLogSource Logger { get; private set; } = null!;
    internal static Harmony? Harmony { get; set; }

    internal static RandomMoonsConfig Configuration { get; private set; } = null!;

    private const string DawnGuid = "com.github.teamxiaolan.dawnlib";
    private const string LethalNetworkApiGuid = "LethalNetworkAPI";
    private const string LethalMoonUnlocksGuid = "com.xmods.lethalmoonunlocks";

    internal const string LethalLevelLoaderGuid = "imabatby.lethallevelloader";

    private void Awake()
    {
        Logger = base.Logger;
        Instance = this;

        Configuration = new RandomMoonsConfig(Config);

        MoonHiding.Init();
        OfferSync.Init();

        Patch();

        Logger.LogInfo($"{PluginInfo.PLUGIN_GUID} v{PluginInfo.PLUGIN_VERSION} has loaded!");
    }

    internal static void Patch()
    {
        // Created only once, so later Patch calls reuse the same instance that Unpatch removes.
        Harmony ??= new Harmony(PluginInfo.PLUGIN_GUID);

        Logger.LogDebug("Patching...");

        Harmony.PatchAll();

        Logger.LogDebug("Finished patching!");
    }

    internal static void Unpatch()
    {
        Logger.LogDebug("Unpatching...");

        // Removes only the patches made by this Harmony id; it does nothing if Patch never ran.
        Harmony?.UnpatchSelf();

        Logger.LogDebug("Finished unpatching!");
    }
}
