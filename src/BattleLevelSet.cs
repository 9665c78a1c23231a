using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Holds only an inspector-assigned GameObject list; Start and Update are empty.
/// </summary>
public class BattleLevelSet : MonoBehaviour {

    public List<GameObject> list;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
