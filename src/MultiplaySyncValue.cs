using UnityEngine;

/// <summary>
/// Empty Start and Update mean attaching it adds no behaviour.
/// </summary>
public class MultiplaySyncValue : MonoBehaviour {

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
