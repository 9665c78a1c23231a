/*
 * Gives each table-access component one shared instance: Instance first searches the loaded scenes
 * for an existing T, and only if none is found creates a new GameObject named after the type with
 * T attached.
 */
using UnityEngine;

// singleton behavior of each table access classes.
public class AbstractTableDao<T> : MonoBehaviour where T : MonoBehaviour {
	private static T instance;
	public static T Instance {
		get {
			// The static field is separate for each closed generic type, so every T caches its own
			// instance after the first lookup.
			if (instance == null) {
				var type = typeof(T);
				
				instance = (T)FindObjectOfType (type);
				if (instance == null) {
					string typeFullName = type.ToString();
					GameObject go = new GameObject (typeFullName, type);
					instance = go.GetComponent<T> ();
					if (instance == null) {
						Debug.LogError ("Problem during the creation of " + typeFullName, go);
					}
				}
			}
			return instance;
		}
	}

	void Start () {

	}

	void Update () {

	}
}
