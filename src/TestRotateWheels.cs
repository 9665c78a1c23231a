/*
 * Drives a car rigidbody with WheelColliders built at runtime. Start wraps each assigned front and
 * rear wheel Block in a new child object carrying a WheelCollider sized from the tire renderer,
 * then sets the center of mass from COM. Each FixedUpdate reads the vertical and horizontal axes,
 * and Move then steers, drives, brakes and copies each collider's world pose onto the tire model.
 * OnGUI shows speed computed both from rigidbody velocity and from average wheel rpm, plus
 * per-wheel pose.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestRotateWheels : MonoBehaviour {

	//前輪2つのトランスフォーム、test_01unsortedのWheelFrontをドラック
	public Transform[] frontWheels = new Transform[2];
	//後輪2つのトランスフォーム、test_01unsortedのWheelBackをドラック
	public Transform[] rearWheels = new Transform[2];
	
	/// <summary>
	/// Filled only by SetupWheel; Move, OnGUI and CalculateSpeed all iterate this list.
	/// </summary>
	private List<Wheel> wheels = new List<Wheel>();
	
	//wheels.asset中のWheel10と呼ばれているRigidbodyをドラックする。Wheel10が重心になるはず。
	public Transform COM;
	
	private float throttle;
	private float steer;
	
	// Use this for initialization
	void Start () {
		//前輪2つを取って、SetupWheelの計算を実行する。
		foreach (Transform wheel in frontWheels) {
			// Each assigned transform must carry a Block component, whose model becomes both the
			// tire graphic and the collider's position.
			SetupWheel(wheel.GetComponent<Block>(), true);
		}
		
		foreach (Transform wheel in rearWheels) {
			SetupWheel(wheel.GetComponent<Block>(), false);
		}
		
		//wheels.asset中のRigidbody Wheel10。Wheel10が重心になるはず。
		GetComponent<Rigidbody>().centerOfMass = COM.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void FixedUpdate () {
		throttle = Input.GetAxis("Vertical");
		steer = Input.GetAxis("Horizontal");
		
		Move();
	}
	
	void Move () {
		foreach (Wheel wheel in wheels) {
			// Steer input in -1..1 maps to at most 25 degrees either way; for example, 0.5 gives
			// 12.5.
			if (wheel.steerWheel) {
				//steer...回転
				wheel.collider.steerAngle = 25 * steer;
			}
			
			//ドライブ、シリンダーのように、実際の回転力は前進後進に関わらず一定に見えるが駆動輪の回転率は変化する
			if (wheel.driveWheel) {
				// Only wheels flagged as drive wheels get torque: full throttle gives 200, full
				// reverse gives -200.
				wheel.collider.motorTorque = 200 * throttle;
			}
			
			UpdateWheelGraphic(wheel);
			
			// With no throttle, the brake holds at 2000 while the body moves faster than 0.01;
			// below that threshold the velocity is zeroed and the brake released.
			if (throttle == 0) {
				if (GetComponent<Rigidbody>().velocity.magnitude > 0.01f) {
					//カクッッ！と止まるのは良いが装飾部分が動いてしまうが
					wheel.collider.brakeTorque = 2000.0f;
				} else {
					GetComponent<Rigidbody>().velocity = Vector3.zero;
					wheel.collider.brakeTorque = 0;
				}
			} else {
				wheel.collider.brakeTorque = 0;
			}
		}
	}
	
	void UpdateWheelGraphic (Wheel wheel) {
		//Wheelコライダーからワールド座標の回転と移動量を取れる
		Quaternion rotation;
		Vector3 position;
		wheel.collider.GetWorldPose(out position, out rotation);
		//wheelのトランスフォーム情報、回転情報は一つ前の位置にいるWheelの情報であり、
		//一つ前の位置にいるWheelが次のフレームで接近するであろう位置にWheelの図形情報を代入することで
		//擬似的にWheelの図形情報だけに慣性回転を与えているのだ。
		wheel.quat = rotation;
		wheel.tireGraphic.position = position;
		// wheel.rotation holds the model's starting world rotation, so composing it after the
		// collider rotation keeps the model's own orientation while it follows steering and spin.
		wheel.tireGraphic.rotation = rotation * wheel.rotation;
	}
	
	void OnGUI () {
		GUILayout.BeginArea(new Rect(0,0,500,500));
		if (GUILayout.Button("Reset")) {
			Application.LoadLevel(Application.loadedLevelName);
		}
		
		// Velocity is in metres per second, so multiplying by 3.6 gives km/h; 10 m/s shows as 36.
		GUILayout.Label(GetComponent<Rigidbody>().velocity.magnitude*3.6f  + "k/m");
		
		GUILayout.Label(CalculateSpeed() + "k/m");
		
		GUILayout.Label(GetComponent<Rigidbody>().velocity.magnitude + "vel");
		
		foreach (Wheel wheel in wheels) {
			string debug = wheel.tireGraphic.parent.name + ":" + wheel.quat.eulerAngles + ":" + wheel.collider.rpm;
			GUILayout.Label (debug);
		}
		
		GUILayout.EndArea();
	}
	
	protected float CalculateSpeed () {
		float speed = 0.0f;
		
		float rpm = 0.0f;
		float r = 0.0f;
		
		foreach (Wheel wheel in wheels) {
			rpm += wheel.collider.rpm;
			r += wheel.collider.radius;
		}
		
		// Averages rpm and radius over all wheels; with an empty list both divisions are 0/0,
		// which gives NaN.
		rpm = rpm / wheels.Count;
		r = r / wheels.Count;
		
		// Circumference times revolutions per second gives m/s; radius 0.5 at 60 rpm is about 3.14
		// m/s, or 11.3 km/h.
		float mps = r * 2 * Mathf.PI * rpm / 60.0f;
		speed = mps * 3.6f;
		
		return speed;
	}
	
	protected Wheel SetupWheel (Block wheelBlock, bool isFrontWheel) {
		//Block.model
		Transform wheelModelTransform = wheelBlock.model;
		
		//WheelColliderインスタンスには直接、親ゲームオブジェクトにアクセスでき、
		//ゲームオブジェクトにもアクセスできて、どのゲームオブジェクトに
		//対してRayCastHitを実行するのか、わかるように
		GameObject wheelColliderObject = new GameObject(wheelModelTransform.name + " Collider");
		//wheelColliderObjectのトランスフォーム情報にはパーツのトランスフォーム情報を伝える。
		wheelColliderObject.transform.position = wheelModelTransform.position;
		// Parenting the collider object to the block makes it move with the car body.
		wheelColliderObject.transform.parent = wheelBlock.transform;
		
		WheelCollider wheelCollider = wheelColliderObject.AddComponent(typeof(WheelCollider)) as WheelCollider;
		
		Wheel wheel = new Wheel();
		wheel.collider = wheelCollider;
		wheel.wheelGraphic = wheelModelTransform;
		wheel.tireGraphic = wheelModelTransform;
		
		//tireGraphicの高さから半径を計算し、wheelColliderに適応させる。
		float tireSize = wheel.tireGraphic.GetComponent<Renderer>().bounds.size.y / 2;
		wheelCollider.radius = tireSize;
		
		//Test_01unsortedのFront-Left-Wheelと名付けられたWheelFrontパーツ
		if (isFrontWheel) {
			// Front wheels only steer and rear wheels only drive; no wheel gets both flags.
			wheel.steerWheel = true;
		} else {
			wheel.driveWheel = true;
		}
		
		wheel.rotation = wheel.tireGraphic.rotation;
		
		wheels.Add(wheel);
		return wheel;
	}
	
	void OnDrawGizmos(){
		//centerOfMassの位置
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.TransformPoint(GetComponent<Rigidbody>().centerOfMass), 0.2f);
	}
	
	/// <summary>
	/// Per-wheel state pairing the runtime collider with the model transform it moves; quat keeps
	/// the last collider rotation for the debug labels.
	/// </summary>
	public class Wheel {
		public WheelCollider collider;
		
		public Transform wheelGraphic;
		public Transform tireGraphic;
		
		public Quaternion rotation;
		
		public bool driveWheel = false;
		public bool steerWheel = false;
		public Quaternion quat;
	}
}
