using UnityEngine;

/// <summary>
/// Holds no state or logic; Start and Update are empty.
/// </summary>
public class BattleEnemyManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
