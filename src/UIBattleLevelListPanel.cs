using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One list of campaign levels: the level buttons of a mission and tier.
/// </summary>
public class UIBattleLevelListPanel : MonoBehaviour
{
    public List<UIBattleLevelItemPanel> items = new List<UIBattleLevelItemPanel>();
}
