/*
 * Gives each DAO subclass one shared instance per type, found in the scene or created on demand.
 * Waking turns on encryption in the PreviewLabs.PlayerPrefs store, and subclasses call base.Awake
 * so this happens before they read or write.
 */
using System;
using UnityEngine;
using PreviewLabs;

public class AbstractDao<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) {
                Type klass = typeof(T);
                instance = (T) FindObjectOfType(klass);
                if (instance == null) {
                    string name = klass.ToString();
                    // Passing the type to the GameObject constructor adds T as a component, so
                    // GetComponent returns that new instance.
                    GameObject singleton = new GameObject(name, klass);
                    instance = singleton.GetComponent<T>();
                    if (instance == null) {
                        Debug.LogError("Problem during the creation of " + name, singleton);
                    }
                }
            }
            return instance;
        }
    }

    virtual protected void Awake()
    {
        PreviewLabs.PlayerPrefs.EnableEncryption(true);
    }

	void Start () {
	
	}

	void Update () {
	
	}
}
