// Stand-in for the Everyplay video recording SDK: recording is not rebuilt. It is always ready,
// records nothing, and reports its state through the events.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
    public static event Action<bool> ReadyForRecording = b => { };
    public static event Action RecordingStarted = () => { };
    public static event Action RecordingStopped = () => { };
    static bool recording;

    public static bool IsSupported() { return true; }
    public static bool IsReadyForRecording() { return true; }
    public static bool IsRecording() { return recording; }
    public static void StartRecording() { recording = true; Debug.Log("Everyplay: recording"); RecordingStarted(); }
    public static void StopRecording() { recording = false; Debug.Log("Everyplay: stopped"); RecordingStopped(); }
    public static void PlayLastRecording() { Debug.Log("Everyplay: playing the last recording"); }
    public static void SetMetadata(Dictionary<string, object> data) { }
    public static void Show() { Debug.Log("Everyplay: shown"); }
    public static void Ready() { ReadyForRecording(true); }
}
