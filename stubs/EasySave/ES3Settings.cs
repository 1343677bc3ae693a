// Stand-in for ES3Settings (Easy Save): which save file under Application.persistentDataPath a call reads and writes.
using System.IO;
using UnityEngine;

public class ES3Settings
{
    public ES3Settings() : this("SaveFile.es3")
    {
    }

    public ES3Settings(string path)
    {
        FileName = path;
    }

    public static ES3Settings defaultSettings => new ES3Settings();

    /// <summary>The file's name, or its path relative to Application.persistentDataPath.</summary>
    internal string FileName { get; }

    internal string FullPath => Path.Combine(Application.persistentDataPath, FileName);

    internal string BackupPath => Path.ChangeExtension(FullPath, ".bac");
}
