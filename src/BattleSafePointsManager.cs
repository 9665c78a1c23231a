/*
 * Finds the nearest safe point that no other car is crowding. Safe points are the world positions
 * of this object's child Transforms. FindGameTransforms must run first, because
 * GetNearestVacantSafePoint checks only the Player- and Enemy-tagged transforms stored in
 * transforms when that method last ran.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class BattleSafePointsManager : MonoInstance<BattleSafePointsManager> {

    public List<Transform> transforms = new List<Transform>();
    public int intervalDistance       = 40; // 安全地帯同士の距離
    public Vector3 firstPos           = new Vector3(-400f, 0f, -400f);
    public Vector3 lastPos            = new Vector3( 400f, 0f,  400f);

    public void FindGameTransforms(){
        // Cleared first so cars from an earlier call do not stay in the list.
        transforms.Clear();

        // プレイヤー
        var players = GameObject.FindGameObjectsWithTag("Player");
        transforms.AddRange(players.Select(g => g.transform).ToList());

        // 敵
        var enemies = GameObject.FindGameObjectsWithTag("Enemy");
        transforms.AddRange(enemies.Select(g => g.transform).ToList());
    }

    /// <summary>
    /// 一番近いセーフティポイントを取得する
    /// </summary>
    /// <param name="target">Target.</param>
    public Vector3 GetNearestVacantSafePoint(Transform target){
        bool  isIsolate = true; // 周りに車がいないか(空きがあるか)
        Vector3 vacantSafePos = Vector3.zero; // 空いている近いセーフティポイント
        // A point counts as taken when any other car is closer to it than this distance.
        float blankSpace = 10f; // 空きスペース

        // Points are sorted nearest first, so the first vacant one found is the closest. Example:
        // with points 5 and 20 units away and another car 3 units from the first, the second is
        // returned.
        var sortable = this.GetAllPoints()
            .OrderBy(p => (p - target.position).magnitude)
            .ToList();

        foreach(var safePos in sortable){
            isIsolate = true;
            // セーフティポイントと車の周りに十分な空きスペースがあるか調べていく
            foreach(var carTransform in this.transforms){
                // Instance IDs are compared so the target's own car never blocks a point.
                if(carTransform.GetInstanceID() == target.GetInstanceID()){continue;} // 自分のIDと一致するTransformはスルー
                if(Vector3.Distance(carTransform.position, safePos) < blankSpace){ // 近くに車がある
                    isIsolate = false;
                    break;
                }
            }

            if(isIsolate){ // セーフティポイントに余裕がある
                vacantSafePos = safePos;
                break; // 一番近い空き安全地帯を取得した
            }
        }

        // Vector3.zero is returned when there are no children or every point is taken.
        return vacantSafePos;
    }

    /// <summary>
    /// 全てのセーフティポイント
    /// </summary>
    public List<Vector3> GetAllPoints () {
        // Enumerating a Transform yields only its direct children, so deeper descendants are not
        // safe points.
        var points = this.transform.Cast<Transform>().Select(t => t.position).ToList();
        return points;
    }
}
