/*
 * Defines the battle Field, Mission and Tier enums and static helpers for them. The helpers check
 * membership, build terrain names and parse strings. Validity is judged against hand-written lists
 * in GetAllFields and GetAllMissions, not against the enum itself, so a new member must also be
 * added there. The extension class lets the same calls be made on enum values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// バトルシーンの分類とそこから得られる情報をまとめたクラス
/// </summary>
public class BattleSceneConfig {

	/// <summary>
	/// バトルしているフィールド
	/// </summary>
	public enum Field {
		/// <summary>
		/// None is -1 and the real values start at 1, so the default value 0 is not a named member.
		/// </summary>
		None = -1,
		Desert = 1,
		RockField,
	}

	/// <summary>
	/// フィールドによって様々な戦闘形式があるか
	/// </summary>
	public enum Mission {
		None = -1, // ミッション無し
		SingleBattle = 1, // 対単体戦
	}

	/// <summary>
	/// 敵連合の強さ
	/// </summary>
	public enum Tier {
		None = -1,
		Tier1 = 1,
		Tier2,
		Tier3,
		Tier4,
		Tier5,
		Tier6,
	}


	public BattleSceneConfig () {
	}


	// FieldがFieldの中に列挙されていて使えるか
	public static bool IsValidField(Field field) {
		// None is not in the list, so it returns false; a numeric cast such as (Field)5 also
		// fails.
		foreach(var f in GetAllFields()) {
			if(f == field) {
				return true;
			}
		}
		return false;
	}

	// MissionがMissionの中に列挙されていて使えるか
	public static bool IsValidMission(Mission mission) {
		foreach(Mission m in GetAllMissions()) {
			if(m == mission) {
				return true;
			}
		}
		return false;
	}

	// 実際のTerrainの名前に変換
	public static string TerrainName(Field field) {
		// None only logs an error; the string "BattleNone" is still returned. Desert gives
		// "BattleDesert".
		if (field == Field.None) {Debug.LogError ("" + Field.None + " is not valid");}
		return "Battle"+field;
	}

	// 定義されている全てのField
	public static List<Field> GetAllFields() {
		var fields = new List<Field>();
		fields.Add(Field.Desert);
		fields.Add(Field.RockField);
		return fields;
	}

	// 定義されている全てのMission
	public static List<Mission> GetAllMissions() {
		var missions = new List<Mission>();
		missions.Add(Mission.SingleBattle);
		return missions;
	}

	// 文字列をFieldに変換する
	public static Field ConvertToField(string sceneName) {
		// Enum.Parse is case-sensitive and throws ArgumentException on unknown names. It also
		// accepts numeric strings, so "7" yields an undefined value that IsValidField rejects.
		return (Field)Enum.Parse (typeof(Field), sceneName);
	}

	// 文字列をMissionに変換する
	public static Mission ConvertToMission(string missionName) {
		return (Mission)Enum.Parse (typeof(Mission), missionName);
	}
}

/// <summary>
/// バトルシーンの分類とそこから得られる情報をまとめたクラスの拡張メソッド
/// </summary>
public static class BattleSceneConfigExtension {
	public static string TerrainName (this BattleSceneConfig.Field field) {
		return BattleSceneConfig.TerrainName(field);
	}

	public static bool IsValid(this BattleSceneConfig.Field field) {
		return BattleSceneConfig.IsValidField(field);
	}
		
	public static bool IsValid(this BattleSceneConfig.Mission mission) {
		return BattleSceneConfig.IsValidMission(mission);
	}
}
