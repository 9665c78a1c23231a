using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シーンにおいて車を出現してもよい場所を指定する
/// </summary>
public class BattleEnemyPositions : MonoInstance<BattleEnemyPositions> {

	// 敵を出現させる場所の一覧
	public List<Transform> positions = new List<Transform>();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
