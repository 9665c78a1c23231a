/*
 * Holds an activity flag and timing fields with empty Start and Update, so attaching it adds no
 * behaviour.
 */
using UnityEngine;

public class MultiplaySyncAction : MonoBehaviour {

    public bool IsActive;
    private long lastTime;
    private bool isDirty;
    private float lastUpdateTime;
    private float updateFrequency = 0.1f;

    void Start()
    {
    }

    void Update()
    {
    }
}
