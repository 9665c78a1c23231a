/*
 * Inspector-editable lists of strings and 2D points on a component.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoBehaviour : MonoBehaviour{
	public List<string> wishlist = new List<string>();
	public List<Vector2> points = new List<Vector2>();
}
