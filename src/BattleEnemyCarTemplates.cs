using System.Collections.Generic;
using UnityEngine;


public class BattleEnemyCarTemplates : MonoInstance<BattleEnemyCarTemplates> {

    /// <summary>
    /// Enemy car template sets, filled in through the inspector.
    /// </summary>
    public List<CarTemplateSet> list;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
