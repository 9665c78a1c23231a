using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Takes a picture of the screen at the end of the frame (on the main camera).
/// </summary>
public class ScreenCapture : MonoBehaviour
{
    public void Take(Action<Texture2D> callback)
    {
        StartCoroutine(Capture(callback));
    }

    IEnumerator Capture(Action<Texture2D> callback)
    {
        yield return new WaitForEndOfFrame();
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        callback(texture);
    }
}
