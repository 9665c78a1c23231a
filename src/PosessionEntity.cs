/*
 * Serializable posession row: money and gem as long, a medal count, and text timestamps.
 */
using System;

[Serializable]
public class PosessionEntity
{
	public int id;

	public long money;

	public long gem;

	public int medal;

	public string created;

	public string updated;
}
