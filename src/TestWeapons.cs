/*
 * Builds a test car around a single weapon block and an opponent car from a named template, then
 * drives a small step machine that places the player car on the terrain and aims the main camera
 * at it. Only the first instance to wake acts: it keeps itself across scene loads, and Start
 * creates both cars before setting READY. Update then runs ResetCar and SetupCamera once, and the
 * step moves on to START and then INBATTLE. WeaponLauncherToString turns one launcher's stats into
 * per-minute figures and draws them as a single GUILayout label.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestWeapons : MonoBehaviour
{
    /// <summary>
    /// Update moves READY to START to INBATTLE over two frames; END and RESULT currently do
    /// nothing.
    /// </summary>
    public enum STEP
    {
        NONE = -1,
        READY,
        START,
        INBATTLE,
        END,
        RESULT
    }
	private static TestWeapons instance;
	private GameObject camera;
	private GameObject playerCar;
	private GameObject opponentCar;

	private WeaponLauncher weaponLauncher;
	private List<Block> blockWeapons = new List<Block>();

    [HideInInspector]
    public STEP step = STEP.NONE;

	/// <summary>
	/// The first instance copies the weapon list and claims the static slot; later copies keep an
	/// empty list and stay at NONE.
	/// </summary>
	private void Awake()
	{
		// if not existing instance
		if(instance == null)
		{
			// load all weapon parts
			blockWeapons = BlockSet.Instance.weapons;
			instance = this;
		}
	}

	private void Start()
	{
		// Start relies on blockWeapons holding at least one entry, because index 0 becomes the
		// test car's weapon.
		if(instance == this)
		{
            DontDestroyOnLoad(this);
			CreateBlock(blockWeapons[0]);
			CreateOpponent();
			step = STEP.READY;
		}
	}

	private void Update()
	{
		
		if(Input.GetKeyDown(KeyCode.B))
		{
			// The surviving instance lives on after the reload, while the scene's fresh copy finds
			// the slot taken and stays idle.
			Application.LoadLevel("TestWeapon");
		}

		switch(step)
		{
		case STEP.READY :
			// ResetCar needs playerCar, which Start builds before it sets READY.
			ResetCar();

			SetupCamera();

			step = STEP.START;
			break;
		case STEP.START :
			step = STEP.INBATTLE;
			break;
		case STEP.INBATTLE :
			break;
		case STEP.END :
			
			break;
		case STEP.RESULT :
			
			break;
		}
    }

	private void OnDisable()
	{

	}

	/// <summary>
	/// Because it draws through GUILayout, this must be called from inside OnGUI.
	/// </summary>
	private void WeaponLauncherToString(WeaponLauncher launcher)
	{
		Block block = launcher.transform.parent.GetComponent<Block>();
		// BE CAREFUL NOT TO ZERO
		// RATE isnt counted in FirePower, FirePower is per shoot
		// so power per min = fire power * rate
		float rate = launcher.FireRate;
		// The first term converts seconds per shot into shots per minute, so a FireRate of 0.5
		// gives 60 / 0.5 = 120.
		float ratePerMin = (60f / rate) + (60 / launcher.AmmoMax / launcher.ReloadTime);

		float firePowerPerMin = launcher.FirePower * ratePerMin;
		float knockPerMin = 0f;
		// Gems count as 10000 money each, so a cost of 500 money and 2 gems gives a price of
		// 20500.
		float price = block.costMoney + block.costGem * 10000;
		float moneyPerMin = firePowerPerMin * 2f;
		float diffPower = price - moneyPerMin;
		GUILayout.Label("Pwr: " + launcher.FirePower.ToString("000")
			+ " Rate: " + launcher.FireRate.ToString("0.00") + "/" + ratePerMin.ToString("0000") + "rpm Prpm:" + firePowerPerMin.ToString("00000")
			+ " Ammo: " + launcher.AmmoMax.ToString("000")
			+ " Rel:" + launcher.ReloadTime.ToString("00")
			+ " Frc:" + launcher.ForceShoot.ToString("00000")
			+ " Rnd:" + launcher.Spread.ToString("0")
			+ " Cap:" + block.capacity.ToString("00")
			+ " KG:" + block.weight.ToString("000")
			+ " MNY:" + moneyPerMin.ToString("0000")
			+ "DC:" + diffPower.ToString("0000")
			);
	}

	/* mock */
    public void ResetCar()
    {
        Vector3 resetPos = new Vector3(0f, 0f, 0f);
        // Resetting to the origin lets PlaceCar lift the car to the terrain height sampled there.
        PlaceCar(playerCar.transform, resetPos, Quaternion.identity);
    }

	private void SetupCamera()
	{
		// get player car
		CarManager manager = playerCar.GetComponent<CarManager>();
		
		// calc camera distance
		// from center to edge
		float r = manager.size.magnitude;
		// A car whose size magnitude is 6 gets 6 / 2 + 4 = 7; a magnitude of 40 gives 24, which
		// the clamp cuts to 20.
		float distance = (r / 2f) + 4f;
		distance = Mathf.Clamp(distance, 1f, 20f);
		
		// calc camera height
		// from center to more
		float height = (manager.centerOfCar.position.y + manager.size.y) / 2f;
		height = Mathf.Clamp(height, 1.2f, 7f);

		// setup to CarSmoothFollow
		CarSmoothFollow smoothFollow = Camera.main.gameObject.GetComponent<CarSmoothFollow>();
		if(smoothFollow)
		{
			smoothFollow.distance = distance;
			smoothFollow.height = height;
			smoothFollow.target = manager.centerOfCar;
			smoothFollow.parentRigidbody = playerCar.GetComponent<Rigidbody>();

		}
		// setup FollowOrbit
		FollowOrbit followOrbit = Camera.main.GetComponent<FollowOrbit>();
		if(followOrbit)
		{
			followOrbit.target = manager.centerOfCar;
			followOrbit.distance = distance;
			// The orbit zoom range brackets the follow distance, so a distance of 7 allows 3.5 to
			// 10.5.
			followOrbit.distanceMin = distance / 2;
			followOrbit.distanceMax = distance * 1.5f;
		}

	
	}

	/* position */
	private void PlaceCar(Transform car)
	{
		PlaceCar(car, Vector3.zero, Quaternion.identity);
	}

	private void PlaceCar(Transform car, Vector3 pos, Quaternion rot)
	{
		// Only pos.x and pos.z matter for the sample; the y passed in is replaced below.
		float terrainHeight = Terrain.activeTerrain.SampleHeight(pos);

		// car original size
		float meshHalfY = car.GetComponent<CarManager>().size.y;
		// car center offset
		float centerY = car.GetComponent<CarManager>().centerOfCar.localPosition.y;
					
		// calc car position
		float y = meshHalfY - centerY + terrainHeight;

		var rigidbody = car.GetComponent<Rigidbody>();
		Vector3 placePos = new Vector3(pos.x, y, pos.z);
		rigidbody.position = placePos; // setting the transform position directly doesn't update center pos
		rigidbody.rotation = rot;
		// Zeroing both velocities keeps a reset car from carrying its old motion into the new
		// pose.
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;

	}

	private void CreatePlayerByName(string carName)
	{
		var txt = BuildTemplatesMaster.Instance.GetOneByName(carName);
		var data = BlockStore.LoadBinaryFromTextAsset(txt);
		GameObject go = new GameObject();
		BlockStore.MakeObject(data, go.transform, BlockSet.Instance);
		// The player is assembled with true as its second argument, where the opponent passes
		// false.
		var assembled = CarAssembler.Assemble(go, true, false);
		assembled.name = "Player" + carName;
		playerCar = assembled;
		// The temporary holder is destroyed once Assemble has returned the car.
		Destroy(go);
	}

	/// <summary>
	/// Assembles the given block at (0, 1, 0) with eight blocks of id 100 and four of id 302 below
	/// it, thirteen entries in all, all gray.
	/// </summary>
	private void CreateBlock(Block block)
	{
		// single block
		List<SerializedCar> blocks = new List<SerializedCar>();
		SerializedCar cb = new SerializedCar();
		cb.id = block.id;
		cb.p = new Vector3(0f, 1f, 0f);
		cb.q = Quaternion.identity;
		cb.c = Color.gray;
		blocks.Add(cb);
		// add wheel boxes
		List<Vector3> axes = new List<Vector3>(){
			new Vector3(0, -0.25f, -1),
			new Vector3(0, -0.25f, 0),
			new Vector3(0, -0.25f, 1),
			new Vector3(0, -0.25f, 2),
			new Vector3(1, -0.25f, -1),
			new Vector3(1, -0.25f, 0),
			new Vector3(1, -0.25f, 1),
			new Vector3(1, -0.25f, 2),
		};
		foreach(Vector3 axis in axes)
		{
			SerializedCar wheel = new SerializedCar();
			wheel.id = 100;
			wheel.p = axis;
			wheel.q = Quaternion.identity;
			wheel.c = Color.gray;
			blocks.Add(wheel);
		}
		// add wheels
		List<Vector3> wheels = new List<Vector3>(){
			new Vector3(-1, -0.5f, -2),
			new Vector3(+1, -0.5f, -2),
			new Vector3(-1, -0.5f, 2),
			new Vector3(+1, -0.5f, 2),
		};
		foreach(Vector3 pos in wheels)
		{
			SerializedCar wheel = new SerializedCar();
			wheel.id = 302;
			wheel.p = pos;
			wheel.q = Quaternion.identity;
			wheel.c = Color.gray;
			blocks.Add(wheel);
		}

		GameObject go = new GameObject();
		BlockStore.MakeObject(blocks, go.transform, BlockSet.Instance);
		var assembled = CarAssembler.Assemble(go, true, false);
		assembled.name = "Player" + block.name;
		playerCar = assembled;
		Destroy(go);
	}

	private void CreateOpponent()
	{
		string name = "Enemy2";
		CreateOpponentByName(name);
	}

	private void CreateOpponentByName(string carName)
	{
		var txt = BuildTemplatesMaster.Instance.GetOneByName(carName);
		// The opponent loader uses LoadByteArrayFromTextAsset, while the player loader uses
		// LoadBinaryFromTextAsset.
		var data = BlockStore.LoadByteArrayFromTextAsset(txt);
		GameObject go = new GameObject();
		BlockStore.MakeObject(data, go.transform, BlockSet.Instance);
		var assembled = CarAssembler.Assemble(go, false, false);
		assembled.name = "Opponent" + carName;
		opponentCar = assembled;
		Destroy(go);
	}

	private void PlaceOpponentCar(Transform car, Vector3 pos)
	{
		// car original size
		float half = car.GetComponent<CarManager>().size.y;
		// car center offset
		float centerY = car.GetComponent<CarManager>().centerOfCar.localPosition.y;
					
		// calc car position
		float y = half - Mathf.Abs(centerY);

		// The car is raised by half minus the absolute center offset and is pushed 100 units
		// forward along z before pos is added.
		car.position = new Vector3(0f, y, 100f) + pos;
		car.rotation = Quaternion.identity;

		if(playerCar)
		{
			// always look at player
			car.LookAt(playerCar.transform.position);
		}
	}

}
