/*
 * Static helpers for Transform hierarchies: finding a child by name prefix, pushing a layer or
 * static flag down a whole subtree, and turning an object by a fixed angle about a world axis.
 */
using UnityEngine;

public static class ObjectUtil {

    /**
     * 指定した名称ではないTransformを返す
     */ 
    public static Transform FindChildNot(Transform target, string name)
    {
        // Only direct children are checked, in order. Because a prefix counts as a match, a child
        // named "ArmL" is skipped for name "Arm". Null comes back when every child matches or
        // there are no children.
        foreach (Transform child in target) {
            if (!child.name.StartsWith (name)) {
                return child;
            }
        }
        return null;
    }

    public static void SetLayerRecursive(this Transform target, int layer, bool includeSelf = true)
    {
        if (includeSelf)
            target.gameObject.layer = layer;

        // includeSelf only affects the root; every descendant at any depth always gets the layer.
        foreach (Transform child in target) {
            child.gameObject.layer = layer;
            SetLayerRecursive(child, layer, true);
        }
    }

    public static void SetStaticRecursive(Transform target, bool isStatic = true, bool includeSelf = true)
    {
        if (includeSelf)
            target.gameObject.isStatic = isStatic;

        // Same walk as the layer helper: the root is optional, all descendants are always set.
        foreach (Transform child in target) {
            child.gameObject.isStatic = isStatic;
            SetStaticRecursive(child, isStatic, true);
        }
    }

    // ヨー回転
    public static void YawRight(Transform target, float angle = 90.0f)
    {
        // Angles are in degrees about fixed world axes, so YawLeft(t, 30) turns t by -30 degrees
        // about world Y whatever its current facing.
        target.Rotate(new Vector3(     0.0f , angle , 0.0f ) , Space.World); 
    }
    public static void YawLeft(Transform target, float angle = 90.0f)
    {
        target.Rotate(new Vector3(     0.0f ,-angle , 0.0f ) , Space.World); 
    }
    // ロール回転
    public static void RollLeft(Transform target, float angle = 90.0f)
    {
        target.Rotate(new Vector3( angle ,  0.0f , 0.0f ) , Space.World); 
    }
    public static void RollRight(Transform target, float angle = 90.0f)
    {
        target.Rotate(new Vector3(-angle ,  0.0f , 0.0f ) , Space.World); 
    }
    // ピッチ回転
    public static void PitchUp(Transform target, float angle = 90.0f)
    {
        target.Rotate(new Vector3(     0.0f ,  0.0f , angle ) , Space.World); 
    }
    public static void PitchDown(Transform target, float angle = 90.0f)
    {
        target.Rotate(new Vector3(     0.0f ,  0.0f ,-angle ) , Space.World); 
    }
};
