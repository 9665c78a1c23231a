/*
 * Keeps the first T to run Awake as a static instance that survives scene loads, while later
 * copies remove themselves; Instance stays null until some Awake runs.
 */
using UnityEngine;

/// <summary>
/// オブジェクトが破壊されないようにするクラス
/// </summary>
public class MonoUndestroyable<T> : MonoBehaviour
	where T : MonoBehaviour
{
	protected static T instance;

	public MonoUndestroyable () {}

	public static T Instance
	{
		get
		{
			return instance;
		}
	}

	/**
	 * ここでは、インスタンスのセット＆別シーンに移動しても破棄されない
	 */
	protected virtual void Awake() 
	{
		if(instance == null) 
		{
			instance = GetComponent<T>();
			DontDestroyOnLoad(this);
		}
		else
		{
			// 複数発生した場合は破棄する
			Destroy(this);
		}
	}
}
