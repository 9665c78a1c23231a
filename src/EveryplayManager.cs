/*
 * Wraps the Everyplay recording service. The calls start, stop and replay recordings, and the
 * start call first tags the video with a car name. The service's three events are passed on
 * through static actions, so listeners need no reference to this object.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Video recording of play, over the recording service, with the car's name in the video's data.
/// </summary>
public class EveryplayManager : MonoSingleton<EveryplayManager>
{
    /// <summary>
    /// Each action starts as a no-op, so raising it without listeners does not throw a null
    /// reference.
    /// </summary>
    public static Action<bool> ReadyForRecording = (ready) => { };
    public static Action RecordingStarted = () => { };
    public static Action RecordingStopped = () => { };

    void OnEnable()
    {
        // Handlers are added here and removed in OnDisable. Disabling and enabling again therefore
        // never adds a handler twice, and a disabled manager forwards nothing.
        Everyplay.ReadyForRecording += HandleReadyForRecording;
        Everyplay.RecordingStarted += HandleRecordingStarted;
        Everyplay.RecordingStopped += HandleRecordingStopped;
    }

    void OnDisable()
    {
        Everyplay.ReadyForRecording -= HandleReadyForRecording;
        Everyplay.RecordingStarted -= HandleRecordingStarted;
        Everyplay.RecordingStopped -= HandleRecordingStopped;
    }

    public bool IsRecording()
    {
        return Everyplay.IsRecording();
    }

    public void StartRecordingWithCarName(string carName)
    {
        // The metadata holds only car_name and is set before the start call.
        Everyplay.SetMetadata(new Dictionary<string, object> { { "car_name", carName } });
        Everyplay.StartRecording();
    }

    public void StopRecording()
    {
        Everyplay.StopRecording();
    }

    public void PlayLastRecording()
    {
        Everyplay.PlayLastRecording();
    }

    void HandleReadyForRecording(bool ready)
    {
        ReadyForRecording(ready);
    }

    void HandleRecordingStarted()
    {
        RecordingStarted();
    }

    void HandleRecordingStopped()
    {
        RecordingStopped();
    }
}
