/*
 * Gives each MonoBehaviour type T one shared component cached in a static field: Instance returns
 * it, first searching the scene and otherwise creating a GameObject that carries T. HasInstance
 * checks the cache without creating anything, and DestroyInstance removes the object and clears
 * the cache.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public MonoSingleton () {}

    private static T instance;

    public static T Instance
    {
        get
        {
            // Unity's null check also treats a destroyed component as null, so this search runs
            // again after destruction.
            if (instance == null)
            {
                //IDEやInspector上に予めセットしていない場合はシーン検索をかける
                var type = typeof(T);
                instance = (T)FindObjectOfType(type);

                if ( instance == null )
                {
                    var t = type.ToString();

                    var obj = new GameObject(t, type);

                    instance = obj.GetComponent<T>();

                    if ( instance == null ) {
                        Debug.LogError("Problem during the creation of " + t, obj);
                    }
                }
            }
            return instance;
        }
    }

    public static bool HasInstance
    {
        get
        {
            if ( instance == null ) {
                return false;
            }
            return true;
        }
    }

    public static void DestroyInstance()
    {
        if ( HasInstance )
        {
            DestroyImmediate ( instance.gameObject );
            instance = null;
        }
    }
}
