using UnityEngine;

/// <summary>
/// Test sql.
/// </summary>
public class TestSQLite : MonoBehaviour {

	private SqliteDatabase sqlDB;

	/// <summary>
	/// スタート
	/// </summary>
	void Start () {
		// Start inserts and then selects straight away, so the User table must already exist in
		// this database file.
		sqlDB = new SqliteDatabase("test_sqlite.db");
		this.InsertUsername();
		this.SelectUserName();
	}

	/// <summary>
	/// アップデート
	/// </summary>
	void Update () {
	}

	/// <summary>
	/// ユーザーネームをインサートする
	/// </summary>
	private void InsertUsername () {
		// Each run adds another row with the same name, so the select lists one more row each
		// time.
		string query = "INSERT INTO User(UserName) VALUES('SampleUser')";
		sqlDB.ExecuteNonQuery(query);
	}

	/// <summary>
	/// ユーザーテーブルを生成する 
	/// </summary>
	private void CreateUserTable () {
		string query = "CREATE TABLE User(UserName STRING)";
		sqlDB.ExecuteNonQuery(query);
	}

	/// <summary>
	/// ユーザーネームを取得する
	/// </summary>
	private void SelectUserName () {
		string query = "SELECT * from User";

		DataTable dt = sqlDB.ExecuteQuery(query);
		foreach (DataRow dr in dt.Rows) {
			// TryGetValue leaves the value null when the column is missing, and that null is then
			// logged.
			object userName; dr.TryGetValue("UserName", out userName);
			Debug.Log(userName);
		}
	}
}
