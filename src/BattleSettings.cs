/*
 * Holds the settings for the next battle on one singleton object that survives scene loads.
 * Callers fill the public fields, the battle code reads them, and Reset clears them back to
 * defaults between uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleSettings : MonoSingleton<BattleSettings>
{
	public int sceneId;

	public int sceneLevel;

	public bool isMultiplay;
	public MultiplayRoomConfig.Group multiplayRoomGroup;

	public CarEntity playerCarEntity = new CarEntity();

	public BattleSceneConfig.Field battleField = BattleSceneConfig.Field.None;
	public BattleSceneConfig.Mission mission = BattleSceneConfig.Mission.None;
	public BattleSceneConfig.Tier tier = BattleSceneConfig.Tier.None;

	public List<CarTemplate> enemyTemplates = new List<CarTemplate>();

	public string SceneLevelTag
	{
		get
		{
			// Joins mission, tier and level with underscores, so sceneLevel 3 gives the mission
			// name, an underscore, the tier name, then "_3".
			return mission.ToString() + "_" + tier.ToString() + "_" + sceneLevel;
		}
	}

	public void SetMultiplayRoomGroup(int group)
	{
		// The int is cast without a range check, so a number with no named Group member is stored
		// as it is.
		multiplayRoomGroup = (MultiplayRoomConfig.Group)group;
	}

	public bool IsFreeRoom
	{
		get
		{
			return MultiplayRoomHelper.IsFreeRoom(multiplayRoomGroup);
		}
	}

	void Awake()
	{
		// Only the registered instance is kept alive across scene loads; any other copy destroys
		// its whole GameObject.
		if (BattleSettings.Instance == this)
		{
			DontDestroyOnLoad(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void Reset()
	{
		playerCarEntity = null;

		// BattleSceneConfig
		sceneId = 0;
		sceneLevel = 0;

		battleField = BattleSceneConfig.Field.None;
		mission = BattleSceneConfig.Mission.None;
		tier = BattleSceneConfig.Tier.None;

		enemyTemplates = new List<CarTemplate>();

		// multiplay
		isMultiplay = false;
		multiplayRoomGroup = MultiplayRoomConfig.Group.NONE;
	}

}
