using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The host, in Unity's place: started from the project's root, it runs the game, or the map editor
/// with the argument "editor", and reads typed commands from standard input until its end.
/// </summary>
public static class Program
{
    public static void Main(string[] _args)
    {
        Application.dataPath = Path.GetFullPath("src");
        PlayerPrefs.filePath = Path.GetFullPath("prefs.txt");
        Action<string> execute = _args.Length > 0 && _args[0] == "editor" ? new EditorHost().Execute : new GameHost().Execute;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0) execute(line);
        }
    }
}
