/*
 * Holds a public list of battle start position transforms.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleStartPositions : MonoInstance<BattleStartPositions> {
    public List<Transform> positions = new List<Transform>();
}
