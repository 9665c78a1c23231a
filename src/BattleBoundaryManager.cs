/*
 * Bends each LineRenderer in boundaries to follow the active terrain, or straightens it again.
 * UpdateBoundariesHeight rebuilds every line with one vertex per unit of z, each raised to the
 * sampled terrain height plus firstPos.y. ResetBoundaries turns each line back into a two-point
 * segment from firstPos to lastPos.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// boundariesに登録されているラインの位置を更新する
/// </summary>
public class BattleBoundaryManager : MonoBehaviour {

    const float LINE_POS_INTERVAL_DISTANCE = 1.0f;
    public List<Transform> boundaries;
    public Vector3 firstPos = new Vector3(1f, 0.05f, -500f);
    public Vector3 lastPos = new Vector3(1f, 0.05f, 500f);


	// ラインの位置を更新する
	public void UpdateBoundariesHeight(){
		foreach(var boundary in boundaries){
			UpdateBoundaryHeightAtTerrain(boundary);
		}
	}

    public void ResetBoundaries() {
        foreach (var boundary in boundaries) {
            ResetBoundary(boundary);
        }
    }

    /// <summary>
    /// 地形に沿う形でラインの位置を更新する
    /// </summary>
    /// <param name="t">位置を変えるラインのTransform</param>
    void UpdateBoundaryHeightAtTerrain(Transform t){
        var lineRenderer = t.GetComponent<LineRenderer>();
        int counter = 0;
        // z starts at 0 only so the loop is entered, and the check runs after z was last set. With
        // the defaults (-500 to 500), vertices go from z=-500 to z=500, 1001 in all. If lastPos.z
        // is 0 or below, no vertex is written.
        for(float z = 0f; z < lastPos.z;){
            z = firstPos.z + LINE_POS_INTERVAL_DISTANCE * counter;

            var pos         = new Vector3(firstPos.x, firstPos.y, z);
            var destPos     = t.TransformPoint(pos); // ローカル座標からグローバル座標に変換(なぜかしないとうまくいかない)
            // Needs Terrain.activeTerrain to be set. The height is sampled at the world point, but
            // the stored vertex keeps the local x and z.
            var height      = Terrain.activeTerrain.SampleHeight(destPos);
            var updatePos   = new Vector3(pos.x, height + firstPos.y, pos.z);
            
            // The vertex count grows by one on each pass, so the line ends with exactly as many
            // points as were written.
            lineRenderer.SetVertexCount(counter + 1);
            lineRenderer.SetPosition(counter, updatePos);

            counter++;
        }
    }

    public void ResetBoundary(Transform t) {
        var lineRenderer = t.GetComponent<LineRenderer>();
        lineRenderer.SetVertexCount(2);
        lineRenderer.SetPosition(0, firstPos);
        lineRenderer.SetPosition(1, lastPos);
    }
}
