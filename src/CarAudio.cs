using System.Collections;
using UnityEngine;

/// <summary>
/// A car's sounds: the engine and the crash, played from the CarAudio prefab's sources.
/// </summary>
public class CarAudio : MonoBehaviour
{
    public AudioSource engineSound;
    public AudioSource crashSound;
    public float crashTime = 0.5f;

    /// <summary>
    /// Plays the crash at a volume of 0.5 to 1 and waits until it has sounded.
    /// </summary>
    public IEnumerator Crash(float volume)
    {
        if (crashSound != null)
        {
            crashSound.volume = volume;
            crashSound.Play();
        }
        yield return new WaitForSeconds(crashTime);
        if (crashSound != null)
        {
            crashSound.Stop();
        }
    }
}
