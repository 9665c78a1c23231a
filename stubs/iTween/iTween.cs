// Replacement for the iTween animation library, with the one call the game makes: RotateTo turns
// an object to the given angles over the given seconds, eased in and out.
using UnityEngine;

public class iTween : MonoBehaviour
{
    Quaternion from, to;
    float duration, elapsed;

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        foreach (var running in target.GetComponents<iTween>()) Destroy(running);
        var tween = target.AddComponent<iTween>();
        tween.from = target.transform.rotation;
        tween.to = Quaternion.Euler(rotation);
        tween.duration = Mathf.Max(time, 0f);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
        transform.rotation = Quaternion.Slerp(from, to, t * t * (3f - 2f * t));
        if (t >= 1f) Destroy(this);
    }
}
