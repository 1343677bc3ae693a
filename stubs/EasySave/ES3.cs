// Stand-in for ES3 (Easy Save): keys and values kept in a JSON file under Application.persistentDataPath, each value as JsonUtility writes it.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES3
{
    /// <summary>Holds one value, so that JsonUtility writes values of any type (numbers, lists, the game's classes) alike.</summary>
    private class Box<T>
    {
        public T value;
    }

    public static void Save<T>(string key, T value)
    {
        var settings = new ES3Settings();
        var file = Read(settings);
        file[key] = JsonNode.Parse(JsonUtility.ToJson(new Box<T> { value = value }));
        Directory.CreateDirectory(Path.GetDirectoryName(settings.FullPath));
        File.WriteAllText(settings.FullPath, file.ToJsonString());
    }

    public static T Load<T>(string key, T defaultValue) => Load(key, defaultValue, new ES3Settings());

    /// <summary>The saved value, or <paramref name="defaultValue"/> when the file or the key does not exist.</summary>
    public static T Load<T>(string key, T defaultValue, ES3Settings settings)
    {
        var file = Read(settings);
        return file.TryGetPropertyValue(key, out var node) ? Unbox<T>(node) : defaultValue;
    }

    public static void DeleteFile(ES3Settings settings)
    {
        if (File.Exists(settings.FullPath))
        {
            File.Delete(settings.FullPath);
        }
    }

    /// <summary>Copies the default save file to its backup; without a save file there is nothing to back up.</summary>
    public static void CreateBackup()
    {
        var settings = new ES3Settings();
        if (File.Exists(settings.FullPath))
        {
            File.Copy(settings.FullPath, settings.BackupPath, true);
        }
    }

    /// <summary>Puts the backup in place of the save file; false when there is no backup.</summary>
    public static bool RestoreBackup(ES3Settings settings)
    {
        if (!File.Exists(settings.BackupPath))
        {
            return false;
        }
        File.Copy(settings.BackupPath, settings.FullPath, true);
        return true;
    }

    /// <summary>The file's keys; a file that is not a save file throws FormatException, as a corrupt file does under Easy Save.</summary>
    private static JsonObject Read(ES3Settings settings)
    {
        if (!File.Exists(settings.FullPath))
        {
            return new JsonObject();
        }
        try
        {
            return JsonNode.Parse(File.ReadAllText(settings.FullPath)) as JsonObject
                ?? throw new FormatException($"The save file \"{settings.FileName}\" is not a save file.");
        }
        catch (JsonException e)
        {
            throw new FormatException($"The save file \"{settings.FileName}\" is corrupt: {e.Message}", e);
        }
    }

    private static T Unbox<T>(JsonNode node)
    {
        try
        {
            return JsonUtility.FromJson<Box<T>>(node.ToJsonString()).value;
        }
        catch (Exception e) when (e is InvalidOperationException || e is JsonException || e is InvalidCastException)
        {
            throw new FormatException($"The saved value is not a {typeof(T)}: {e.Message}", e);
        }
    }
}
