/*
 * Serializable record of one battle's score and medal with text timestamps.
 */
using System;

[Serializable]
public class BattleResultEntity
{
	public int battleId;

	public int score;

	public int medal;

	public string created;

	public string updated;
}
