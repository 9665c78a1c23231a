/*
 * Saves and loads a list of colors as one array under the key "ColorStore" through PlayerPrefsX,
 * flushing after writes.
 */
using System.Collections.Generic;
using UnityEngine;

using PreviewLabs;

public class ColorStoreDao : AbstractDao<ColorStoreDao> {

    public const string Key = "ColorStore";

    override protected void Awake() {
        base.Awake();
    }

	public void SetArray(List<Color> colors)
	{
		PlayerPrefsX.SetColorArray(Key, colors.ToArray());
        PreviewLabs.PlayerPrefs.Flush();
	}

	public List<Color> GetArray()
	{
		Color[] colors = PlayerPrefsX.GetColorArray(Key);
		return new List<Color>(colors);
	}

	public void Remove(int index)
	{
		// Deletes the one key that holds the whole list, not a single entry.
		PreviewLabs.PlayerPrefs.DeleteKey(Key);
        PreviewLabs.PlayerPrefs.Flush();
	}
}
