namespace RandomMoons;

/// <summary>
/// The plugin's identity, as a BepInEx build generates it from the project file. The GUID holds no
/// comma, the separator of the connection data.
/// </summary>
public static class PluginInfo
{
    public const string PLUGIN_GUID = "RandomMoons";
    public const string PLUGIN_NAME = "Random Moons";
    public const string PLUGIN_VERSION = "1.0.0";
}
