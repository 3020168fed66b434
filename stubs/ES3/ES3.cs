// Stand-in for Easy Save 3: each save is one JSON file in the current folder, written and read back
// through Newtonsoft.Json. Loading a value of another shape throws.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public static class ES3
{
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static T Load<T>(string key, string filePath) =>
        Read(filePath).TryGetValue(key, out var value) ? value.ToObject<T>() : throw new KeyNotFoundException(key);

    public static void Save<T>(string key, T value, string filePath)
    {
        var file = Read(filePath);
        file[key] = JToken.FromObject(value);
        File.WriteAllText(filePath, file.ToString());
    }

    public static void DeleteKey(string key, string filePath)
    {
        var file = Read(filePath);
        if (file.Remove(key))
        {
            File.WriteAllText(filePath, file.ToString());
        }
    }

    private static JObject Read(string filePath) => File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
}
