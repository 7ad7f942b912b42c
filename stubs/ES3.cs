// Stand-in for the Easy Save 3 library (ES3, ES3Settings): a small working replacement that keeps keys as JSON in one file, unencrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

public class ES3Settings
{
    public string path;
    public ES3.Location location = ES3.Location.File;
    public ES3.EncryptionType encryptionType;
    public string encryptionPassword;

    public ES3Settings(params Enum[] enums)
    {
        foreach (var e in enums)
            if (e is ES3.Location l) location = l;
            else if (e is ES3.EncryptionType t) encryptionType = t;
    }

    public ES3Settings(string path, ES3.EncryptionType encryptionType, string encryptionPassword, ES3Settings settings = null)
    {
        this.path = path;
        this.encryptionType = encryptionType;
        this.encryptionPassword = encryptionPassword;
    }
}

public static class ES3
{
    public enum Location { File, Cache }
    public enum EncryptionType { None, AES }

    private static readonly Dictionary<string, JsonObject> cache = new Dictionary<string, JsonObject>();

    /// <summary>Puts the value in the cache of the settings' path; StoreCachedFile writes it.</summary>
    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        if (!cache.TryGetValue(settings.path, out var keys)) cache[settings.path] = keys = new JsonObject();
        keys[key] = JsonSerializer.SerializeToNode(value);
    }

    public static void StoreCachedFile(ES3Settings settings)
    {
        File.WriteAllText(settings.path, cache[settings.path].ToJsonString());
        cache.Remove(settings.path);
    }

    public static bool KeyExists(string key, ES3Settings settings) => Read(settings).ContainsKey(key);

    /// <summary>A missing key throws, as the library documents for a load without a default.</summary>
    public static T Load<T>(string key, string filePath, ES3Settings settings) =>
        Read(settings).TryGetPropertyValue(key, out var node) ? node.Deserialize<T>() : throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + settings.path + "\".");

    public static T Load<T>(string key, T defaultValue, ES3Settings settings) => Load(key, null, defaultValue, settings);

    public static T Load<T>(string key, string filePath, T defaultValue, ES3Settings settings) =>
        Read(settings).TryGetPropertyValue(key, out var node) ? node.Deserialize<T>() : defaultValue;

    private static JsonObject Read(ES3Settings settings) => JsonNode.Parse(File.ReadAllText(settings.path)).AsObject();
}
