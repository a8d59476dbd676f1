global using COLOR_TYPE = FieldTile.COLOR_TYPE;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Shared helpers: logging, values saved in PlayerPrefs, and lists saved as binary data (the stage
/// files).
/// </summary>
public static class Util
{
    public static void DebugLog(string _message)
    {
        Debug.Log(_message);
    }

    public static void SaveIntData(string _key, int _value)
    {
        PlayerPrefs.SetInt(_key, _value);
    }

    public static int LoadIntData(string _key)
    {
        return PlayerPrefs.GetInt(_key);
    }

    public static void SaveStringData(string _key, string _value)
    {
        PlayerPrefs.SetString(_key, _value);
    }

    public static string LoadStringData(string _key)
    {
        return PlayerPrefs.GetString(_key);
    }

    /// <summary>
    /// Reads the list saved in the resource _folder + _name (as SaveBinaryDataList wrote it).
    /// </summary>
    public static List<T> LoadBinaryDataList<T>(string _folder, string _name)
    {
        TextAsset asset = (TextAsset)Resources.Load(_folder + _name);
        using (MemoryStream stream = new MemoryStream(asset.bytes))
        {
            return (List<T>)new BinaryFormatter().Deserialize(stream);
        }
    }

    /// <summary>
    /// Writes the list to Application.dataPath + _folder + _name + ".txt".
    /// </summary>
    public static void SaveBinaryDataList<T>(List<T> _list, string _folder, string _name)
    {
        using (FileStream stream = File.Create(Application.dataPath + _folder + _name + ".txt"))
        {
            new BinaryFormatter().Serialize(stream, _list);
        }
    }
}
