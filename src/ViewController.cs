/*
 * Serves as a base for view components. The RectTransform, which RequireComponent guarantees, is
 * cached on first access. Title is empty by default, its setter ignores values, and subclasses can
 * override both.
 */
using UnityEngine;

[RequireComponent (typeof (RectTransform))]
public class ViewController : MonoBehaviour {
	private RectTransform cachedRectTransform;
	
	public RectTransform CachedRectTransform {
		get {
			if (cachedRectTransform == null) {
				cachedRectTransform = GetComponent<RectTransform>();
			}
			return cachedRectTransform;
		}
	}

	public virtual string Title {
		get {
			return string.Empty;
		}
		set { }
	}
}
