using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as a person runs it: a fresh data folder, launches through the player's scenes, and
/// the player's commands.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly Commands Player = new Commands();
    public readonly List<string> Log = new List<string>();

    public GameRun()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
        Engine.Reset();
        PreviewLabs.PlayerPrefs.Init();
        Debug.Sink = Log.Add;
    }

    /// <summary>Starts the program anew on the same data folder, at the given scene.</summary>
    public GameRun Launch(string scene = "Title")
    {
        Engine.Reset();
        typeof(AppUpdateChecker).GetField("isAlreadyChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        PreviewLabs.PlayerPrefs.Init();
        Scenes.Start(scene);
        Player.Settle();
        return this;
    }

    /// <summary>Reloads what was saved, as a new launch would, without building a scene.</summary>
    public void Relaunch()
    {
        Engine.Reset();
        PreviewLabs.PlayerPrefs.Init();
    }

    /// <summary>A first launch, through the welcome alert to the Menu.</summary>
    public GameRun ToMenu()
    {
        Launch();
        Do("click yesButton");
        return this;
    }

    /// <summary>The words of the shown text of that name.</summary>
    public string Text(string name) { return Commands.Find<UnityEngine.UI.Text>(name).text; }

    public string Do(string command) { return Player.Execute(command); }

    public string Look() { return Player.Look(); }

    /// <summary>Ends the run; a script that threw on the way fails the test.</summary>
    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(DataPath, true);
        var thrown = Log.Find(l => l.StartsWith("Exception: "));
        if (thrown != null) throw new Xunit.Sdk.XunitException("A script threw: " + thrown);
    }
}
