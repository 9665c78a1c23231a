/*
 * Singleton holding campaign definitions: each entry names a Field, a reorderable list of enemy
 * CarTemplates and a money reward.
 */
using System;
using Malee;
using UnityEngine;

public class BattleCampaignSettings : MonoSingleton<BattleCampaignSettings> {

    /// <summary>
    /// Concrete subclasses of ReorderableArray, because Unity does not serialize open generic
    /// types.
    /// </summary>
    [Serializable]
    public class CarTemplateList : ReorderableArray<CarTemplate> {}
    [Serializable]
    public class CampaignList : ReorderableArray<Campaign> {}

    [Serializable]
    public class Campaign {
        public BattleSceneConfig.Field field;
        [Reorderable]
        public CarTemplateList enemies;
        public int rewardMoney;
    }

    [Reorderable]
    public CampaignList campaigns;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
