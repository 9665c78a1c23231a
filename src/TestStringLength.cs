/*
 * Logs character counts against UTF-8 byte counts for an ASCII string and a Japanese string.
 */
using System.Text;
using UnityEngine;

public class TestStringLength : MonoBehaviour {
	
	void Start () {
		string abc = "abcde";
		string jap = "あいうえお";
		string test = abc + jap;
		
		//アスキーとマルチバイトでバイト数が違うなら、
		//データベース上で格納できる量に差が出るので
		Debug.Log (abc + abc.Length);
		Debug.Log (jap + jap.Length);
		Debug.Log (test + ":" + CountStr(test));
	}
	
	void Update () {
	}

	int CountStr (string str) {
		// UTF-8 uses one byte per ASCII letter and three per hiragana, so the combined string is
		// 10 characters but 20 bytes.
		return Encoding.UTF8.GetByteCount(str);
	}
}
