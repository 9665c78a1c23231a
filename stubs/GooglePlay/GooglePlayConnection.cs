// Stand-in for the Android native plug-in's Google Play sign-in: the sign-in service is not
// rebuilt; connecting signs in a local player at once.
using UnityEngine;

public class SA_Singleton<T> where T : new()
{
    static T instance;
    public static T Instance { get { return instance == null ? (instance = new T()) : instance; } }
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    public bool IsConnected { get; private set; }
    public void Connect() { IsConnected = true; Debug.Log("Google Play: connected"); }
    public void Disconnect() { IsConnected = false; Debug.Log("Google Play: disconnected"); }
}
