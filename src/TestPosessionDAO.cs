/*
 * Debug harness that drives the PosessionDAO singleton from IMGUI buttons. Start fetches the
 * instance and creates its table. Each button in OnGUI then runs one DAO call or a
 * read-modify-write, and most of them log money, gem and medal afterwards. Random changes are
 * multiples of 1000 money and 10 gems, and the fixed-amount buttons use one such unit.
 */
using UnityEngine;

/// <summary>
/// Test posession dao.
/// </summary>
public class TestPosessionDAO : MonoBehaviour {

	private PosessionDAO dao;

	/// <summary>
	/// スタート
	/// </summary>
	void Start () {
		dao = PosessionDAO.GetInstance();	
		// The table is created once when the component starts, before any button reads or writes
		// through dao.
		dao.CreateTable();
	}
	
	/// <summary>
	/// アップデート
	/// </summary>
	void Update () {
	}

	/// <summary>
	/// GUI描画
	/// </summary>
	void OnGUI () {

		if (GUILayout.Button("Insert")) {
			this.InsertRandom();
		}

		if (GUILayout.Button("Increase")) {
			this.IncreaseRandom();
		}

		if (GUILayout.Button("Decrease")) {
			this.DecreaseRandom();
		}

		if (GUILayout.Button("ObtainMoney")) {
			this.ObtainMoney();
			this.ShowMine();
		}

		if (GUILayout.Button("ObtainGem")) {
			this.ObtainGem();
			this.ShowMine();
		}

		if (GUILayout.Button("ConsumeMoney")) {
			this.ConsumeMoney();
			this.ShowMine();
		}

		if (GUILayout.Button("ConsumeGem")) {
			this.ConsumeGem();
			this.ShowMine();
		}

		if (GUILayout.Button("GetMine")) {
			// Assumes a row already exists, for example after Insert; IncreaseRandom shows that
			// GetMyPosession can return null, and this line and ShowMine dereference the result
			// directly.
			PosessionEntity entity = dao.GetMyPosession();
			Debug.Log(entity.money + ":" + entity.gem);
		}

		if (GUILayout.Button("ObtainMedal")) {
			ObtainMedal();
			this.ShowMine();
		}
	}

	/// <summary>
	/// 毎回新しいランダムな値で洗いざらい更新する
	/// </summary>
	private void InsertRandom() {
		// Random.Range with int arguments excludes the upper bound, so money is 1000..9000 and gem
		// is 10..90; id is always 1, so every InsertOrReplace targets the same row.
		PosessionEntity entity = new PosessionEntity() {
			id = 1,
			money = (Random.Range(1, 10)) * 1000,
			gem = (Random.Range(1, 10)) * 10
		};

		dao.InsertOrReplace(entity);
	}

	private void IncreaseRandom() {
		PosessionEntity entity = dao.GetMyPosession();

		int increaseMoney = (Random.Range(1, 10)) * 1000;
		int increaseGem = (Random.Range(1, 10)) * 10;

		// With no row yet, the increase alone becomes the stored possession; this new entity is
		// given no id.
		if (entity != null) {
			entity.money = entity.money + increaseMoney;
			entity.gem = entity.gem + increaseGem;
			dao.UpdateMyPosession(entity);
		} else {
			PosessionEntity newEntity = new PosessionEntity() {
				money = increaseMoney,
				gem = increaseGem
			};
			dao.UpdateMyPosession(newEntity);
		}
		
	}

	private void DecreaseRandom () {
		PosessionEntity entity = dao.GetMyPosession();

		int decreaseMoney = (Random.Range(1, 10)) * 1000;
		int decreaseGem = (Random.Range(1, 10)) * 10;

		if (entity != null) {
			// Both balances must cover their amounts, or nothing changes; for example, money 3000
			// against a decrease of 5000 only logs and never goes negative.
			if (entity.money >= decreaseMoney && entity.gem >= decreaseGem) {
				entity.money = entity.money - decreaseMoney;
				entity.gem = entity.gem - decreaseGem;
				dao.UpdateMyPosession(entity);
			} else {
				Debug.Log ("Out of money");
			}
		} else {
			Debug.Log ("Out of money");
		}
	}

	private void ConsumeMoney () {
		// Spends one 1000 unit; how an insufficient balance is handled is left to the DAO's
		// ConsumeMoney.
		const long consumeMoney = 1 * 1000;
		dao.ConsumeMoney(consumeMoney);
	}

	private void ConsumeGem () {
		const long consumeGem = 1 * 10;
		dao.ConsumeGem(consumeGem);
	}

	private void ObtainMoney () {
		const long obtainMoney = 1 * 1000;
		dao.ObtainMoney(obtainMoney);
	}

	private void ObtainGem () {
		const long obtainGem = 1 * 10;
		dao.ObtainGem(obtainGem);
	}

	private void ObtainMedal () {
		const int obtainMedal = 1;
		dao.ObtainMedal(obtainMedal);
	}

	private void ShowMine () {
		PosessionEntity entity = dao.GetMyPosession();
		Debug.Log(entity.money + ":" + entity.gem + ":" + entity.medal);
	}
}
