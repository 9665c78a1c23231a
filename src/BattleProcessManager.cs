using UnityEngine;


/// <summary>
/// バトルシーンの処理の流れを管理する
/// 必要な情報のリクエストなどもここで行う
/// </summary>
public class BattleProcessManager : MonoSingleton<BattleProcessManager> {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
