using UnityEngine;
using System.Collections.Generic;

public class TestSaveSerializedByteArray : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	}

	void OnGUI () {
		if (GUILayout.Button("Convert & Save")) {

			CarEntity car = BuildDataDataManager.Instance.Get(0);
		
			// The same build is decoded twice, first from the stored data and then from the file's
			// bytes, so the two counts can be compared.
			List<SerializedCar> serializedDataList = BlockStore.DeserializeWithDecomporessionFromByteArray(car.data);
			Debug.Log(serializedDataList.Count);
		
			string filename = car.name;
			// The stored data is compressed, so the decoded list is written as raw bytes; the file
			// holds binary data despite the .txt name.
			byte[] bytes = BinarySerializer.Serialize(serializedDataList);

			// The file name comes from the build's name, so characters that are not allowed in a
			// path would make the write fail.
			string path = Application.temporaryCachePath + "/" + filename + "_data.txt";
			BlockStore.WriteByteArrayToFile(path, bytes);

			Debug.Log ("path:" + path);

			byte[] loadedByte = BlockStore.ReadByteArrayFromFile(path);
			List<SerializedCar> clonedDataList = BlockStore.DeserializeFromByteArray(loadedByte);

			//保存したファイルから、ロードして変換したやつは数が合う
			Debug.Log(clonedDataList.Count);
		}
	}
}
