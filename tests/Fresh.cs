using System;
using System.IO;
using GooglePlayGames;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new start of the program would: no objects, its own empty saved settings,
/// the project's stage data. What the game prints is collected in log.
/// </summary>
public abstract class Fresh : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    private readonly string prefs = Path.GetTempFileName();

    protected Fresh()
    {
        Engine.Reset();
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "src", "Resources"))) root = Path.GetDirectoryName(root);
        Application.dataPath = Path.Combine(root, "src");
        PlayerPrefs.filePath = prefs;
        PlayGamesPlatform.refuseSignIn = false;
        Console.SetOut(log);
    }

    /// <summary>
    /// A second start of the program: the objects are gone, the saved settings are read again.
    /// </summary>
    protected void SecondStart()
    {
        Engine.Reset();
        PlayerPrefs.filePath = prefs;
    }

    public void Dispose()
    {
        File.Delete(prefs);
    }

    /// <summary>
    /// Runs frames until _done holds; fails after _most frames.
    /// </summary>
    protected static void RunUntil(Func<bool> _done, int _most = 1500)
    {
        for (int i = 0; !_done(); i++)
        {
            Assert.True(i < _most, "not reached in " + _most + " frames");
            Engine.Step();
        }
    }
}
