using System;
using System.IO;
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

    public GameRun()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
        Engine.Reset();
        PreviewLabs.PlayerPrefs.Init();
    }

    /// <summary>Starts the program anew on the same data folder, at the given scene.</summary>
    public GameRun Launch(string scene = "Title")
    {
        Engine.Reset();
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

    public string Do(string command) { return Player.Execute(command); }

    public string Look() { return Player.Look(); }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(DataPath, true);
    }
}
