/*
 * Each ControlSound call cancels any running fade and starts a new one from the current volume. It
 * starts playback when fading up and stops it once the volume reaches zero.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the ambient sound in or out over a time, as SoundToggler's triggers ask.
/// </summary>
public class SoundController : MonoBehaviour
{
    public AudioSource source;
    public float maxVolume = 1f;

    public void ControlSound(bool isOn, float fadeTime)
    {
        StopAllCoroutines();
        StartCoroutine(Fade(isOn ? maxVolume : 0f, fadeTime));
    }

    IEnumerator Fade(float target, float fadeTime)
    {
        float start = source.volume;
        if (target > 0f && !source.isPlaying)
        {
            source.Play();
        }
        // A fadeTime of zero or less skips the loop, so the volume jumps straight to the target.
        for (float t = 0f; t < fadeTime; t += Time.deltaTime)
        {
            source.volume = Mathf.Lerp(start, target, t / fadeTime);
            yield return null;
        }
        source.volume = target;
        if (target == 0f)
        {
            source.Stop();
        }
    }
}
