using UnityEngine;

/// <summary>
/// Scene-scoped singleton: the instance registers itself in Awake and goes with its scene. It is
/// never created on demand; before Awake has run, the scene's active instance is looked up.
/// </summary>
public class MonoInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
            }
            return instance;
        }
    }

    public static bool HasInstance
    {
        get { return Instance != null; }
    }

    protected virtual void Awake()
    {
        instance = this as T;
    }
}
