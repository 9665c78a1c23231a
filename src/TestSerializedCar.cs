/*
 * Rebuilds a car in the scene from a serialized TextAsset. Each decoded entry looks up its prefab
 * in blockSet by id, instantiates it at the stored position and rotation, and applies the stored
 * color to the block model's material.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestSerializedCar : MonoBehaviour {

	public TextAsset file = null;
	
	/// <summary>
	/// ブロック(パーツ)一覧
	/// を指定する
	/// </summary>
	public BlockSet blockSet;

	/// <summary>
	/// スタート
	/// </summary>
	void Start () {
		string text = file.text;

		List<SerializedCar> serializedData = BlockStore.DeserializeFromBinary(text);
		
		foreach (SerializedCar data in serializedData) {
			// Every id in the file must exist in blockSet, since the returned prefab is used
			// without a check.
			Block blockPrefab = blockSet.GetOneById(data.id);
			
			Transform blockTransform = blockPrefab.gameObject.transform;

			Transform cloneTransform = Object.Instantiate(blockTransform, data.p, data.q) as Transform;
			
			Block block = cloneTransform.GetComponent<Block>();
			//ローダーではrendered着色は省いている
			block.model.GetComponent<Renderer>().material.color = data.c;

			Debug.Log (data.id + ":" + data.p + data.q + data.c);
		}
	}

	/// <summary>
	/// アップデート
	/// </summary>
	void Update () {
	}
}
