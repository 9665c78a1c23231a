/*
 * Turns a block-built car template into a drivable car object and derives car statistics from
 * block data. Assemble clones the template as the body and takes weight, toughness, thrust, size
 * and center from CalculateCarParameter. It then recenters the blocks and attaches physics,
 * damage, a controller, audio and a minimap marker. Next it moves tyres, weapons and accessories
 * into their own roots, builds a convex body collider with temporary footprint cubes and merges
 * the remaining body blocks into one chunk mesh. Only then does it set the rigidbody mass and
 * center of mass. The Calculate overloads compute the same measures from a live hierarchy, from
 * builder entities or from serialized car data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CarAssembler
{
	/// <summary>
	/// Caps how many tyres' worth of thrust CalculateCarParameter counts; above this count, tyre
	/// thrust is scaled to the per-tyre average times this value. It does not limit wheel
	/// colliders, which AddWheelColliders caps separately at 20.
	/// </summary>
	public const int MAX_WHEEL_COUNT = 6;
	/// <summary>
	/// Assemble gives these names to the car root, the body clone and the two helper transforms it
	/// creates under the root.
	/// </summary>
	public const string CarObjectName = "PlayerCar";
	public const string CarBodyName = "CarBody";
	public const string CenterOfCarName = "CenterOfCar";
	public const string CenterOfMassName = "CenterOfMass";
	/// <summary>
	/// Loaded through Resources.Load during assembly: the audio prefab once per car, and either the
	/// player or the enemy marker prefab depending on isPlayable.
	/// </summary>
	private const string carAudioPrefabPath = "Prefabs/General/CarAudio";
	private const string minimapPlayerMarkerPrefabPath = "Prefabs/General/PlayerMarker";
	private const string minimapEnemyMarkerPrefabPath = "Prefabs/General/EnemyMarker";
	
	/// <summary>
	/// Each direct child of target must carry a Block with a BuildingColliders child, because the
	/// parameter, size, center and height measures read them. A weapon block's model must also
	/// carry a WeaponLauncher. target itself is only cloned. isPlayable chooses the player setup
	/// over the enemy setup. isMultiplay chooses MultiplayDamageManager and, for non-playable cars,
	/// MultiplayCarController. Returns the new root.
	/// </summary>
	public static GameObject Assemble(GameObject target, bool isPlayable = true, bool isMultiplay = false)
	{
		// A new GameObject starts at the world origin with identity rotation and scale. Later
		// steps rely on this, because world-space positions measured on the body are used directly
		// as car-local values, such as the center of mass.
		GameObject car = new GameObject();
		car.name = CarObjectName;

		// Body親を作成
		GameObject go = GameObject.Instantiate(target) as GameObject;
		CarManager carManager = car.AddComponent<CarManager>();
		Transform body = go.transform;
		body.name = CarBodyName;

		// CarManager情報
		Transform carTransform = car.transform;

		carManager.bodyRoot = body;

		// パラメータ
		CarParameter param = CalculateCarParameter(body);
		// Measured on the clone before its children are shifted, so Center is still in the
		// template's layout; it is exactly the offset the loop below removes.
		carManager.parameter = param;
		float mass = param.Weight;
		Vector3 size = param.Size;
		Vector3 center = param.Center;
		
		// 物理パラメータ
		carManager.mass = mass;
		carManager.size = size;
		// The body is about to be recentered on its own origin, so the car's logical center is
		// zero; the markers and the audio object below are placed at this value.
		carManager.center = Vector3.zero;
		foreach (Transform child in body) {
			// Example: if the cell bounding box spans x from -1 to 3, Center.x is 1 and every
			// child moves by -1, so the span becomes -2 to 2.
			child.localPosition -= center;			// オブジェクトの中心点を原点にする
		}
		
		// Measured after the shift, so this is the bottom of the lowest cell (its center y minus
		// half a cell) in the recentered layout, in world space.
		float heightUnder = CalculateHeightUnder(body);
		carManager.heightUnder = heightUnder;

		// クルマの機能を追加
		Rigidbody rigidbody = carTransform.gameObject.AddComponent<Rigidbody>();

		DamageManager damageManager;
		if (isMultiplay) {
			damageManager = carTransform.gameObject.AddComponent<MultiplayDamageManager>();
		} else {
			damageManager = carTransform.gameObject.AddComponent<DamageManager>();
		}
		// HP is the summed block toughness rounded down, so a total of 1234.7 gives 1234.
		damageManager.HP = Mathf.FloorToInt(param.Toughness);


		CarController controller;
		// The playable branch sets the Player tag and layer and adds PlayerCarController.
		// Otherwise the car gets the Enemy tag and layer and MultiplayCarController or
		// AICarController, depending on isMultiplay.
		if (isPlayable) {
			car.tag = "Player";
			car.layer = LayerMask.NameToLayer("Player");
			controller = car.AddComponent<PlayerCarController>();
			// MiniMapの位置を視認しやすくする
			Transform minimapPlayerMarkerPrefab = Resources.Load<Transform>(minimapPlayerMarkerPrefabPath);
			Transform minimapPlayerMarker = Object.Instantiate(minimapPlayerMarkerPrefab) as Transform;
			// The marker's scale equals the car's bounding size. SetParent with worldPositionStays
			// false keeps that value as the local scale instead of recomputing it against the
			// parent.
			minimapPlayerMarker.localScale = size;
			minimapPlayerMarker.SetParent(car.transform, false);
			minimapPlayerMarker.localPosition = carManager.center;
		} else {
			car.tag = "Enemy";
			car.layer = LayerMask.NameToLayer("Enemy");
			// Only the enemy branch pushes the Enemy layer down to every body block; in the player
			// branch the block layers are left as they were.
			body.SetLayerRecursive(LayerMask.NameToLayer("Enemy"));
			// マルチプレイのとき
			if (isMultiplay) {
				controller = car.AddComponent<MultiplayCarController>();
			} else {
				controller = car.AddComponent<AICarController>();
			}
			// MiniMapの位置を視認しやすくする
			Transform minimapEnemyMarkerPrefab = Resources.Load<Transform>(minimapEnemyMarkerPrefabPath);
			Transform minimapEnemyMarker = Object.Instantiate(minimapEnemyMarkerPrefab) as Transform;
			minimapEnemyMarker.localScale = size;
			minimapEnemyMarker.SetParent(car.transform, false);
			minimapEnemyMarker.localPosition = carManager.center;
		}

		body.SetLayerRecursive(LayerMask.NameToLayer("Block"), false);		// Tag ビルド用を解除

		// Thrust is the capped value from CalculateCarParameter: tyre thrust limited to
		// MAX_WHEEL_COUNT tyres' worth, plus all non-tyre thrust uncapped.
		controller.Thrust = param.Thrust;
		controller.Output = param.Output;
		controller.Size = size;

		// クルマのサウンドを追加
		GameObject carSound = Object.Instantiate(
			Resources.Load(carAudioPrefabPath, typeof(GameObject)), 
			Vector3.zero, Quaternion.identity) as GameObject;
		// SetParent keeps the world position, which is the origin here; localPosition then puts
		// the audio at the car center, which is zero.
		carSound.transform.SetParent(car.transform);
		carSound.transform.localPosition = carManager.center;

		// CrashController and CarManager are both given the CarAudio component of this one audio
		// instance.
		CrashController cc = car.AddComponent<CrashController>();
		cc.car = controller;
		cc.sound = carSound.GetComponent<CarAudio>();


		carManager.carAudio = carSound.GetComponent<CarAudio>();

		// Computed while the body is still unparented and the car root is at the origin, so these
		// world-space weighted cell positions can serve unchanged as car-local values for the
		// marker object and the rigidbody.
		Vector3 centerOfMass = CalculateCenterOfMassWithWeight2(body);

		// 車種情報作成
		// 重心
		GameObject centerOfCarObject = new GameObject();
		centerOfCarObject.name = CenterOfCarName;
		// Assigning parent keeps the world position; localPosition is then forced to zero so that
		// CenterOfCar sits exactly on the car origin.
		centerOfCarObject.transform.parent = carTransform;
		centerOfCarObject.transform.localPosition = Vector3.zero;
		carManager.centerOfCar = centerOfCarObject.transform;
		
		// 真の重心
		GameObject centerOfMassObject = new GameObject();
		centerOfMassObject.name = CenterOfMassName;
		centerOfMassObject.transform.parent = carTransform;
		centerOfMassObject.transform.localPosition = centerOfMass;
		carManager.centerOfMass = centerOfMass;
		carManager.centerOfMassObject = centerOfMassObject.transform;
		
		
		// Parenting only after all world-space measurements are done. SetParent keeps the world
		// pose by default, so the measured values stay valid.
		body.SetParent(car.transform);


		// This is the midpoint of the box around the block pivots (not the cells) in world space.
		// AddWheelColliders uses only its z value, to split front wheels from rear wheels.
		Vector3 bodyCenter = CalculateCenterOfMass(body);
		
		
		// 足場作成
		List<Transform> wheels = new List<Transform>();
		// Only direct children of type TYRE. They are moved out of body below, so they stay out of
		// the body mesh, but the temporary cubes keep their footprint in the body collider.
		List<Transform> footholds = FindWheels(body);

		// Created at the origin and parented with world position kept, which matches the car root
		// at the origin, so tyres moved here keep their world pose.
		GameObject wheelRoot = new GameObject();
		wheelRoot.name = "WheelRoot";
		wheelRoot.transform.SetParent(car.transform);
		
		foreach (Transform foothold in footholds) {
			Block block = foothold.GetComponent<Block>();
			Vector3 blockSize = block.GetSize();
			Vector3 wheelSize = blockSize;
			// The cube is one cell tall whatever the tyre's height. Example: with a = ATOMICITY, a
			// tyre block of size (2a, 2a, 2a) yields a cube of (2a, a, 2a).
			wheelSize.y = BlockHelper.ATOMICITY * 1.0f;
			GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
			cube.transform.SetParent(body);
			cube.transform.localScale = wheelSize;			
			// The block's center offset plus the tyre's local position in body places the cube
			// over the tyre's volume. This must run before the tyre is reparented, because its
			// local pose changes once it leaves body.
			cube.transform.localPosition = block.GetCenter() + foothold.transform.localPosition;
			cube.transform.localRotation = foothold.transform.localRotation;
			
			// Reparenting keeps the world pose, so the tyre stays in place while leaving body's
			// child list.
			foothold.SetParent(wheelRoot.transform);
			
			// The cubes are collected so they can be destroyed right after the body collider has
			// been built.
			wheels.Add(cube.transform);
		}


		// 装飾ブロックをまとめる
		GameObject accessoryRoot = new GameObject("Accessories");
		// The root is parented with worldPositionStays false, so it sits at car-local zero.
		accessoryRoot.name = "AccesoriesRoot";
		accessoryRoot.transform.SetParent(car.transform, false);

		List<Transform> accessories = FindAccessories(body);
		// With keepBlock false, the accessories end up as merged chunk meshes under
		// AccesoriesRoot, and the chunk objects that held the blocks are destroyed.
		ConvertBlockChunks(accessories, "AccessoryChunk", accessoryRoot.transform, false);

		// Receives footholds, which are now under WheelRoot; their Block components are still
		// attached, and AddWheelColliders needs them to reach each tyre model.
		AddWheelColliders(footholds, controller, bodyCenter);
		

		// 武器を搭載
		GameObject weaponRoot = new GameObject("Weapons");
		weaponRoot.name = "WeaponRoot";
		weaponRoot.transform.SetParent(car.transform, false);
		
		
		List<Transform> weaponChips = new List<Transform>();
		List<Transform> weaponObjects = FindWeapons(body);
		
		foreach (Transform weaponObject in weaponObjects)
		{
			Block block = weaponObject.GetComponent<Block>();
			Transform view = block.model;


			
			// 武器のWeaponLauncherコンポーネントを、CarManagerに渡す
			WeaponLauncher launcher = view.GetComponent<WeaponLauncher>();
			
			Transform rotObjX = launcher.RotationObjectX;
			if (rotObjX)
			{
			}
			
			Transform rotObjY = launcher.RotationObjectY;
			if (rotObjY)
			{
			}
			
			// The launcher is registered and activated before the weapon moves; the model travels
			// with the weapon to WeaponRoot.
			carManager.AddWeaponLauncher(launcher);
			launcher.OnActive = true;
			
			// Unlike the tyre cubes, the weapon cube keeps the full block size, so the body
			// collider covers the weapon's whole volume.
			Vector3 weaponSize = block.GetSize();
			GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
			cube.transform.SetParent(body);
			cube.transform.localScale = weaponSize;			
			cube.transform.localPosition = block.GetCenter() + weaponObject.localPosition;
			cube.transform.localRotation = weaponObject.localRotation;

			// Weapons stay as live objects under WeaponRoot and are not merged. Their launchers
			// keep working and are registered with the CarManager. As with the tyres, this runs
			// after the cube has copied the weapon's local pose in the body.
			weaponObject.SetParent(weaponRoot.transform);
			
			weaponChips.Add(cube.transform);
		}
		
		// capsule cast 用のcolliderを作成
		AddBodyMeshCollider(body, true);
		
		
		// cast用 collider削除
		// wheel用
		foreach (Transform wheel in wheels)
		{
			// DestroyImmediate rather than Destroy, because Destroy waits until the end of the
			// frame. The cubes would still be body children when ConvertBlockChunk combines body's
			// meshes below, and they would end up in the rendered mesh.
			Object.DestroyImmediate(wheel.gameObject);
		}
		
		// 武器用
		foreach (Transform weapon in weaponChips)
		{
			Object.DestroyImmediate(weapon.gameObject);
		}
		
		// Removes each body block's BuildingColliders at once and re-enables its Block, so the
		// cells are gone before the body is merged.
		DeleteBuildingCollidersAll(body);
		
		
		// keepBlock defaults to true here: the blocks stay under body and only their models are
		// destroyed. The BodyChunk mesh, placed beside body under the car root, takes over drawing
		// them.
		ConvertBlockChunk(body, "BodyChunk");

		// Weapons keep their own models, so they only lose their building colliders and have the
		// _LineWidth shader property zeroed.
		DeleteBuildingCollidersAll(weaponRoot.transform);
		ReplaceBlockShaderAll(weaponRoot.transform);

		// Set last, after every collider exists; centerOfMass is the weighted value from
		// CalculateCenterOfMassWithWeight2, in car-local space.
		rigidbody.mass = mass;
		rigidbody.centerOfMass = centerOfMass;
		
		// Called only after every root, part and stat on the CarManager has been filled in.
		carManager.SetupAll();

		return car;
	}

	
	/// <summary>
	/// Combines the meshes under target into one mesh and attaches it as a convex MeshCollider.
	/// With forRoot set, the collider goes on the top of target's hierarchy, which is the car root
	/// in Assemble; otherwise it goes on target. Convex is required for a MeshCollider under a
	/// non-kinematic Rigidbody.
	/// </summary>
	static MeshCollider AddBodyMeshCollider(Transform target, bool forRoot = false) {
		// コライダーを作成
		Mesh mesh = MeshUtil.CombineChildren(target);
		
		MeshCollider collider;
		if (forRoot) {
			collider = target.root.gameObject.AddComponent<MeshCollider>();
		} else {
			collider = target.gameObject.AddComponent<MeshCollider>();
		}
		
		collider.sharedMesh = mesh;
		collider.convex = true;
		
		return collider;
	}
	
	/// <summary>
	/// Splits the blocks, in list order, into groups of 100 and moves each group into a new child
	/// of chunkRoot. Each group is then merged into one mesh object beside it. The quotient is
	/// already integer, so 250 blocks give 3 chunks (100, 100, 50). Exactly 200 blocks give 3
	/// chunks with the last one empty, and an empty list still gives one empty chunk.
	/// </summary>
	static void ConvertBlockChunks(List<Transform> list, string chunkName, Transform chunkRoot, bool keepBlock = true) {
		
		List<GameObject> chunkList = new List<GameObject>();
		
		int listCount = list.Count;
		int carMeshChunkCount = Mathf.FloorToInt(listCount / 100) + 1;
		
		for (int carMeshChunkIndex = 0; carMeshChunkIndex < carMeshChunkCount; carMeshChunkIndex++) {
			GameObject meshChunk = new GameObject(chunkName + carMeshChunkIndex);
			meshChunk.transform.SetParent(chunkRoot);
			chunkList.Add(meshChunk);
		}
		
		// CarのMeshChunkにCarEnvChunkを入れる
		for (int blockIndex = 0; blockIndex < listCount; blockIndex++) {
			Transform block = list[blockIndex];
			int chunkIndex = Mathf.FloorToInt(blockIndex / 100);
			block.SetParent(chunkList[chunkIndex].transform);
		}
		
		foreach (GameObject chunk in chunkList) {
			// lod is false and keepBlock is passed through. With keepBlock false the chunk object
			// is only scheduled for destruction, so the next line still finds its blocks in this
			// frame.
			ConvertBlockChunk(chunk.transform, chunk.name + "Mesh", false, keepBlock);
			DeleteBuildingCollidersAll(chunk.transform);
		}
	}

	/// <summary>
	/// Uses the same 100-per-chunk grouping, but takes every direct child of target and places the
	/// chunks under target's parent, so target ends up empty. keepBlock keeps its default of true.
	/// </summary>
	static void ConvertBlockChunks(Transform target, string chunkName) {

		
		List<GameObject> chunkList = new List<GameObject>();
		
		int childCount = target.childCount;
		int carMeshChunkCount = Mathf.FloorToInt(childCount / 100) + 1;

		for (int carMeshChunkIndex = 0; carMeshChunkIndex < carMeshChunkCount; carMeshChunkIndex++) {
			GameObject meshChunk = new GameObject(chunkName + carMeshChunkIndex);
			meshChunk.transform.SetParent(target.parent);
			chunkList.Add(meshChunk);
		}

		// CarのMeshChunkにCarEnvChunkを入れる
		int blockIndex = 0;
		// Enumerates a copy, since each move shrinks target's child list.
		foreach (Transform block in target.Cast<Transform>().ToList()) {
			int chunkIndex = Mathf.FloorToInt(blockIndex / 100);
			block.SetParent(chunkList[chunkIndex].transform);
			blockIndex++;
		}

		foreach (GameObject chunk in chunkList) {
			ConvertBlockChunk(chunk.transform, chunk.name + "Mesh");
			DeleteBuildingCollidersAll(chunk.transform);
		}
	}
	
	/// <summary>
	/// Copies the mesh's vertices, UVs, colors and triangles into lists. It passes them, along with
	/// output arrays of the same lengths and a voxel array covering the GridManager world size, to
	/// PicaVoxel's GenerateGreedy. It then builds a new mesh from the output arrays and leaves the
	/// input mesh as it is.
	/// </summary>
	static Mesh ReduceMesh(Mesh mesh) {
		List<Vector3> vertices = new List<Vector3>(mesh.vertices);
		List<Vector2> uvs = new List<Vector2>(mesh.uv);
		List<Color32> colors = new List<Color32>(mesh.colors32);
		List<int> triangles = new List<int>(mesh.triangles);
		
		Vector3[] newVertices = new Vector3[vertices.Count];
		Vector2[] newUVs = new Vector2[uvs.Count];
		Color32[] newColors = new Color32[colors.Count];
		int[] newTriangles = new int[triangles.Count];
		
		float blockSize = BlockHelper.ATOMICITY;
		float threshold = 0;
		int lastIndex = 0;
		int newVertexCount = 0;
		int newTriCount = 0;
		
		// Each axis is rounded up, so a world size of 10.2 gives 11 cells on that axis. The voxel
		// array holds sizeX*sizeY*sizeZ entries; for example, 11*8*11 gives 968.
		int sizeX = Mathf.CeilToInt(GridManager.Instance.WorldSize.x);
		int sizeY = Mathf.CeilToInt(GridManager.Instance.WorldSize.y);
		int sizeZ = Mathf.CeilToInt(GridManager.Instance.WorldSize.z);
		
		PicaVoxel.Voxel[] voxels = new PicaVoxel.Voxel[sizeX * sizeY * sizeZ];
		
		// 切り落とし基準
		int maxX = sizeX - 1;
		int maxY = sizeY - 1;
		int maxZ = sizeZ - 1;


		float aoPower = 0.2f;

		PicaVoxel.MeshGenerator.GenerateGreedy(vertices, uvs, colors, triangles,
		                                       ref newVertices, ref newUVs, ref newColors, ref newTriangles, 
		                                       ref voxels,
		                                       blockSize,
		                                       threshold,
		                                       lastIndex,
		                                       newVertexCount,
		                                       newTriCount,
		                                       sizeX,
		                                       sizeY,
		                                       sizeZ,
		                                       maxX,
		                                       maxY,
		                                       maxZ,
		                                       aoPower
		                                       );
		
		
		Mesh newMesh = new Mesh();
		newMesh.vertices = newVertices;
		newMesh.colors32 = newColors;
		newMesh.triangles = newTriangles;
		newMesh.uv = newUVs;
		
		// Optimize may reorder vertices and indices, so bounds and normals are recomputed
		// afterwards from the final data.
		newMesh.Optimize();
		newMesh.RecalculateBounds();
		newMesh.RecalculateNormals();
		
		return newMesh;
	}



	
	/// <summary>
	/// Keeps a vertex only if no already kept vertex lies within threshold distance of it. Each
	/// vertex is compared against all kept vertices, so the cost grows with the square of the
	/// vertex count. The first vertex of a cluster wins and keeps its color and UV. Every triangle
	/// index is then redirected to the first kept vertex within threshold of its original position.
	/// Example: with threshold 0.01, vertices at (0,0,0) and (0.005,0,0) collapse into the first.
	/// </summary>
	static void AutoWeld(Mesh mesh, float threshold) {
		Vector3[] vertices = mesh.vertices;
		List<Vector3> newVertices = new List<Vector3>();
		List<Vector2> newUVs = new List<Vector2>();
		List<Color> newColors = new List<Color>();
		int vertexIndex = 0;
		foreach (Vector3 vertex in vertices) {
			bool matched = false;
			foreach (Vector3 aVertex in newVertices) {
				if (Vector3.Distance(aVertex, vertex) <= threshold) {
					matched = true;
					break;
				}
			}
			if (!matched) {
				newVertices.Add(vertex);
				// Colors and UVs are read at the original index, so the mesh needs one color and
				// one UV per vertex.
				newColors.Add(mesh.colors[vertexIndex]);
				newUVs.Add(mesh.uv[vertexIndex]);
			}

			vertexIndex++;
		}
		
		int[] triangles = mesh.triangles;
		for (int triangleIndex = 0; triangleIndex < triangles.Length; triangleIndex++) {
			for (int newVertexIndex = 0; newVertexIndex < newVertices.Count; newVertexIndex++) {
				if (Vector3.Distance(newVertices[newVertexIndex], vertices[triangles[triangleIndex]]) <= threshold) {
					triangles[triangleIndex] = newVertexIndex;
					break;
				}
			}
		}
		
		// Clearing first removes the old triangles, so the shorter vertex array can be assigned
		// without indices pointing past its end.
		mesh.Clear();
		mesh.vertices = newVertices.ToArray();
		mesh.triangles = triangles;
		mesh.uv = newUVs.ToArray();
		mesh.colors = newColors.ToArray();
		
		mesh.Optimize();
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}
	
	/// <summary>
	/// Sorts vertices into a grid of cubic buckets of side bucketStep that spans the mesh's bounds,
	/// and compares each vertex only with the kept vertices in its own bucket. Unlike the other
	/// overload, threshold is compared against the squared distance, with a strict less-than, so
	/// pass 0.0001 to merge within 0.01. Close vertices that fall in different buckets are never
	/// merged. Only positions and triangles are rewritten before normals are recomputed.
	/// </summary>
	static void AutoWeld(Mesh mesh, float threshold, float bucketStep) {
		Vector3[] vertices = mesh.vertices;
		Vector3[] newVertices = new Vector3[vertices.Length];
		int[] map = new int[vertices.Length];
		
		//create mapping and find duplicate vertices
		int newVertexCount = 0;
		Vector3 vertexMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vertexMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < vertices.Length; i++) {
			if (vertices[i].x < vertexMin.x) vertexMin.x = vertices[i].x;
			if (vertices[i].y < vertexMin.y) vertexMin.y = vertices[i].y;
			if (vertices[i].z < vertexMin.z) vertexMin.z = vertices[i].z;
			if (vertices[i].x > vertexMax.x) vertexMax.x = vertices[i].x;
			if (vertices[i].y > vertexMax.y) vertexMax.y = vertices[i].y;
			if (vertices[i].z > vertexMax.z) vertexMax.z = vertices[i].z;
		}
		
		// The +1 gives the maximum vertex a bucket. Example: x spanning 0 to 1.2 with bucketStep
		// 0.5 gives floor(2.4)+1 = 3 buckets, and the vertex at 1.2 lands in bucket index 2.
		int maxBucketX = Mathf.FloorToInt((vertexMax.x - vertexMin.x) / bucketStep) + 1;
		int maxBucketY = Mathf.FloorToInt((vertexMax.y - vertexMin.y) / bucketStep) + 1;
		int maxBucketZ = Mathf.FloorToInt((vertexMax.z - vertexMin.z) / bucketStep) + 1;
		
		List<int>[,,] vertexGrid = new List<int>[maxBucketX, maxBucketY, maxBucketZ];
		for (int i = 0; i < vertices.Length; i++) {
			int gridX = Mathf.FloorToInt((vertices[i].x - vertexMin.x) / bucketStep);
			int gridY = Mathf.FloorToInt((vertices[i].y - vertexMin.y) / bucketStep);
			int gridZ = Mathf.FloorToInt((vertices[i].z - vertexMin.z) / bucketStep);
			if (vertexGrid[gridX, gridY, gridZ] == null) {
				vertexGrid[gridX, gridY, gridZ] = new List<int>();
			}
			bool duplicate = false;
			for (int j = 0; j < vertexGrid[gridX, gridY, gridZ].Count; j++) {
				Vector3 diff = newVertices[vertexGrid[gridX, gridY, gridZ][j]] - vertices[i];
				if (Vector3.SqrMagnitude(diff) < threshold) {
					// map sends each original index to its kept vertex: the earlier match here, or
					// the vertex itself when it is kept below.
					map[i] = vertexGrid[gridX, gridY, gridZ][j];
					duplicate = true;
					break;
				}
			}
			if (duplicate) {
				continue;
			}
			newVertices [newVertexCount] = vertices [i];
			vertexGrid[gridX, gridY, gridZ].Add(newVertexCount);
			map[i] = newVertexCount;
			newVertexCount++;
		}
		
		// remap indices
		int[] triangles = mesh.triangles;
		int[] newTriangles = new int[triangles.Length];
		
		for (int i = 0; i < triangles.Length; i++) {
			newTriangles[i] = map[triangles[i]];
		}
		
		// remap verts
		Vector3[] finalVertices = new Vector3[newVertexCount];
		for (int i = 0; i < newVertexCount; i++) {
			finalVertices[i] = newVertices[i];
		}
		
		// Triangles are assigned before the shorter vertex array. Every remapped index is below
		// newVertexCount, so the new triangles are valid against both the old and the trimmed
		// vertices. The old triangles could point past the end of the trimmed array.
		mesh.triangles = newTriangles;
		mesh.vertices = finalVertices;
		mesh.RecalculateNormals();
		mesh.Optimize();
	}

	/// <summary>
	/// Builds one rendered mesh from target's children through MeshUtil.CombineChildren2 and places
	/// it on a new object named chunkName beside target, under target's parent. It uses the
	/// BlockChunk material with shadow receiving turned off. With keepBlock false, all of target is
	/// scheduled for destruction. Otherwise target and its blocks stay, and only each block's model
	/// is scheduled for destruction, so the blocks keep their components while the merged mesh
	/// draws them.
	/// </summary>
	static void ConvertBlockChunk(Transform target, string chunkName, bool lod = false, bool keepBlock = true) {
		GameObject mesh = new GameObject(chunkName);
		mesh.transform.SetParent(target.parent);

		Mesh resultMesh = MeshUtil.CombineChildren2(target);

		MeshFilter meshFilter = mesh.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = resultMesh;

		MeshRenderer meshRenderer = mesh.AddComponent<MeshRenderer>();
		meshRenderer.material = Resources.Load("Materials/BlockChunk", typeof(Material)) as Material;
		meshRenderer.receiveShadows = false;

		if (!keepBlock) {
			Object.Destroy(target.gameObject);
			return;
		}

		foreach (Transform chip in target)
		{
			Block block = chip.GetComponent<Block>();
			if (block != null && block.model != null)
			{
				Object.Destroy(block.model.gameObject);
			}
		}
	}

	/// <summary>
	/// Sorts the first 20 tyres into front and rear by comparing each tyre model's world z with
	/// center.z. It appends them to the controller's lists, calls SetupWheelColliders, and then
	/// removes the BuildingColliders of every tyre, including any beyond 20. A model exactly at
	/// center.z counts as front. Example: with center.z at 0, models at 1.5 and -1.5 give one front
	/// wheel and one rear wheel.
	/// </summary>
	static void AddWheelColliders(List<Transform> wheels, CarController carController, Vector3 center) {
		
		List<Transform> frontWheelColliders = new List<Transform>();
		List<Transform> rearWheelColliders = new List<Transform>();
		
		int maxWheelColliderCount = 20;
		int wheelCount = Mathf.Min(wheels.Count, maxWheelColliderCount);
		for (int wheelIndex = 0; wheelIndex < wheelCount; wheelIndex++)
		{
			Transform chip = wheels[wheelIndex];
			Transform wheelCollider = chip.GetComponent<Block>().model;
			
			if (center.z <= wheelCollider.position.z)
			{
				frontWheelColliders.Add(wheelCollider);
			}
			else
			{
				rearWheelColliders.Add(wheelCollider);
			}
		}
		
		
		
		foreach (Transform frontWheelCollider in frontWheelColliders)
		{
			carController.frontWheels.Add(frontWheelCollider);
		}
		
		foreach (Transform rearWheelCollider in rearWheelColliders)
		{
			carController.rearWheels.Add(rearWheelCollider);
		}
		
		carController.SetupWheelColliders();
		
		// wheel の建設判定を解除
		foreach (Transform wheel in wheels)
		{
			Transform buildingColliders = wheel.FindChild("BuildingColliders");
			
			if (buildingColliders)
			{
				// Destroy is deferred, so these cells disappear at the end of the frame rather
				// than at once as in DeleteBuildingColliders.
				Object.Destroy(buildingColliders.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Like the other finders below, it looks only at direct children and skips any without a
	/// Block, so nested blocks are never returned. This one requires both the BODY type and isCube.
	/// </summary>
	static List<Transform> FindCubes(Transform target)
	{
		List<Transform> foundChips = new List<Transform>();
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null) { continue; }
			if (block.type == Block.BlockType.BODY && block.isCube)
			{
				foundChips.Add(child);
			}
		}
		return foundChips;
	}
	
	/// <summary>
	/// Returns the tyres in hierarchy order; that order decides which 20 tyres AddWheelColliders
	/// uses.
	/// </summary>
	static List<Transform> FindWheels(Transform target)
	{
		List<Transform> foundChips = new List<Transform>();
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null) { continue; }
			
			if (block.type == Block.BlockType.TYRE)
			{
				foundChips.Add(child);
			}
		}
		return foundChips;
	}
	
	static List<Transform> FindWeapons(Transform target)
	{
		List<Transform> foundChips = new List<Transform>();
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null) { continue; }
			if (block.type == Block.BlockType.WEAPON)
			{
				foundChips.Add(child);
			}
		}
		return foundChips;
	}

	static List<Transform> FindAccessories(Transform target)
	{
		List<Transform> foundChips = new List<Transform>();
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null) { continue; }
			if (block.type == Block.BlockType.ACCESSORY)
			{
				foundChips.Add(child);
			}
		}
		return foundChips;
	}

	/// <summary>
	/// Each direct child must carry a Block. An empty target gives 0.
	/// </summary>
	public static float CalculateTotalWeight(Transform target)
	{
		float totalWeight = 0;
		foreach (Transform child in target)
		{
			totalWeight += child.GetComponent<Block>().weight;
		}
		return totalWeight;
	}

	/// <summary>
	/// Sums the blockItem weight of each entity; an empty list gives 0.
	/// </summary>
	public static float CalculateTotalWeight(List<BlockBuilder.BlockEntity> blockEntities)
	{
		float totalWeight = 0;
		foreach (BlockBuilder.BlockEntity blockEntity in blockEntities)
		{
			totalWeight += blockEntity.blockItem.weight;
		}
		return totalWeight;
	}

	/// <summary>
	/// Sums block stats over target's direct children. Tyre thrust (os) and other thrust (nos) are
	/// kept apart so that only tyre thrust is capped. Offense is read from each weapon model's
	/// WeaponLauncher. Size and Center come from the BuildingColliders cells, and Tier is derived
	/// last from the finished sums.
	/// </summary>
	public static CarParameter CalculateCarParameter(Transform target)
	{
		CarParameter total = new CarParameter();
		
		float os = 0;
		float nos = 0;
		int numOfTyre = 0;
		
		foreach (Transform child in target)
		{
			Block block  = child.GetComponent<Block>();
			total.Weight += block.weight;
			total.Defense += block.defense;
			
			if (block.type == Block.BlockType.WEAPON) {
				total.Offense += block.model.GetComponent<WeaponLauncher>().Offense;
				total.NumOfWeapon++;
			} else if (block.type == Block.BlockType.TYRE) {
				numOfTyre++;
				os += block.thrust;
			} else {
				nos += block.thrust;
			}
			
			total.Toughness += block.toughness;
			total.Output += block.output;
			
			total.Capacity += block.capacity;
			total.NumOfBlock++;
			total.CostMoney += block.costMoney;
			total.CostGem += block.costGem;
		}
		
		// With more than MAX_WHEEL_COUNT tyres, tyre thrust becomes the per-tyre average times
		// that maximum, rounded down. Example: 7 tyres totalling 40 give 40/7*6 = 34.28, stored as
		// 34. With 6 or fewer tyres the sum is left unrounded.
		if (numOfTyre > MAX_WHEEL_COUNT) {
			os = Mathf.FloorToInt(os / numOfTyre * MAX_WHEEL_COUNT);
		}
		total.Thrust = os + nos;
		
		total.Size = CalculateSize(target);
		total.Center = CalculateCenter(target);
		
		CalculateTier(ref total);
		return total;
	}
	
	/// <summary>
	/// Computes the same sums from builder entities and their blockItem. This overload also records
	/// NumOfTire, and it takes Size and Center from the entities' stored cell positions.
	/// </summary>
	public static CarParameter CalculateCarParameter(List<BlockBuilder.BlockEntity> blockEntities)
	{
		CarParameter total = new CarParameter();
		
		float os = 0;
		float nos = 0;
		int numOfTyre = 0;
		
		foreach (BlockBuilder.BlockEntity blockEntity in blockEntities)
		{
			Block block = blockEntity.blockItem;
			total.Weight += block.weight;
			total.Defense += block.defense;
			
			if (block.type == Block.BlockType.WEAPON) {
				total.Offense += block.model.GetComponent<WeaponLauncher>().Offense;
				total.NumOfWeapon++;
			} else if (block.type == Block.BlockType.TYRE) {
				numOfTyre++;
				os += block.thrust;
			} else {
				nos += block.thrust;
			}
			
			total.Toughness += block.toughness;
			total.Output += block.output;
			
			total.Capacity += block.capacity;
			total.NumOfBlock++;
			total.CostMoney += block.costMoney;
			total.CostGem += block.costGem;
		}
		
		if (numOfTyre > MAX_WHEEL_COUNT) {
			os = Mathf.FloorToInt(os / numOfTyre * MAX_WHEEL_COUNT);
		}
		total.NumOfTire = numOfTyre;
		total.Thrust = os + nos;
		
		total.Size = CalculateSize(blockEntities);
		total.Center = CalculateCenter(blockEntities);
		
		CalculateTier(ref total);
		return total;
	}
	
	/// <summary>
	/// Decodes the design with BlockStore.DeserializeFromBinary and resolves each entry to a block
	/// prefab by id, scanning the whole prefab list for every entry. Entries with no prefab, or
	/// whose prefab has id 0, are logged and left out of every sum. Size and Center reuse the
	/// decoded list.
	/// </summary>
	public static CarParameter CalculateCarParameter(string binary)
	{
		CarParameter total = new CarParameter();
		
		float os = 0;
		float nos = 0;
		int numOfTyre = 0;
		List<SerializedCar> serialized = BlockStore.DeserializeFromBinary(binary);
		List<Block> blockPrefabs = BlockStore.GetAllBlockPrefabs();
		foreach (SerializedCar serializedCar in serialized)
		{
			Block block  = blockPrefabs.Where(b => b.id == serializedCar.id).FirstOrDefault();
			if (block == null || block.id == 0)
			{
				Debug.Log(serializedCar.id + " is null");
				continue;
			}
			
			total.Weight += block.weight;
			total.Defense += block.defense;
			
			if (block.type == Block.BlockType.WEAPON) {
				total.Offense += block.model.GetComponent<WeaponLauncher>().Offense;
				total.NumOfWeapon++;
			} else if (block.type == Block.BlockType.TYRE) {
				numOfTyre++;
				os += block.thrust;
			} else {
				nos += block.thrust;
			}
			
			total.Toughness += block.toughness;
			total.Output += block.output;
			
			total.Capacity += block.capacity;
			// Rewritten on each entry and again after the loop, so it ends as the number of tyres
			// found.
			total.NumOfTire = numOfTyre;
			total.NumOfBlock++;
			total.CostMoney += block.costMoney;
			total.CostGem += block.costGem;
		}
		
		if (numOfTyre > MAX_WHEEL_COUNT) {
			os = Mathf.FloorToInt(os / numOfTyre * MAX_WHEEL_COUNT);
		}
		total.NumOfTire = numOfTyre;
		total.Thrust = os + nos;
		
		total.Size = CalculateSize(serialized);
		total.Center = CalculateCenter(serialized);
		
		CalculateTier(ref total);
		return total;
	}
	
	/// <summary>
	/// Same sums as the string overload, but the input is a compressed byte array decoded by
	/// DeserializeWithDecomporessionFromByteArray.
	/// </summary>
	public static CarParameter CalculateCarParameter(byte[] bytes)
	{
		CarParameter param = new CarParameter();
		
		float os = 0;
		float nos = 0;
		int numOfTyre = 0;
		
		List<SerializedCar> serialized = BlockStore.DeserializeWithDecomporessionFromByteArray(bytes);
		List<Block> blockPrefabs = BlockStore.GetAllBlockPrefabs();
		foreach (SerializedCar serializedCar in serialized)
		{
			Block block  = blockPrefabs.Where(b => b.id == serializedCar.id).FirstOrDefault();
			if (block == null || block.id == 0)
			{
				Debug.Log(serializedCar.id + " is null");
				continue;
			}
			
			param.Weight += block.weight;
			param.Defense += block.defense;
			
			if (block.type == Block.BlockType.WEAPON) {
				param.Offense += block.model.GetComponent<WeaponLauncher>().Offense;
				param.NumOfWeapon++;
			} else if (block.type == Block.BlockType.TYRE) {
				numOfTyre++;
				os += block.thrust;
			} else {
				nos += block.thrust;
			}
			
			param.Toughness += block.toughness;
			param.Output += block.output;
			
			param.Capacity += block.capacity;
			param.NumOfBlock++;
			param.CostMoney += block.costMoney;
			param.CostGem += block.costGem;
		}
		
		if (numOfTyre > MAX_WHEEL_COUNT) {
			os = Mathf.FloorToInt(os / numOfTyre * MAX_WHEEL_COUNT);
		}
		param.Thrust = os + nos;
		
		param.Size = CalculateSize(serialized);
		param.Center = CalculateCenter(serialized);
		
		CalculateTier(ref param);
		return param;
	}
	
	
	/// <summary>
	/// The tier is the sum of four floored, capped scores: speed up to 2, and offense, toughness
	/// and defense up to 6 each, so it is at most 20. Speed divides by Weight, so Weight must not
	/// be zero. Example: Output 90, Thrust 40 and Weight 10 give 3 + 1 = 4, capped to 2; Offense
	/// 450, Toughness 1200 and Defense 700 give 2 each, for a tier of 8. The tier is both stored
	/// and returned.
	/// </summary>
	public static int CalculateTier(ref CarParameter param)
	{
		int tier = 0;
		
		int speedScore = Mathf.FloorToInt(param.Output / param.Weight / 3 ) + Mathf.FloorToInt(param.Thrust / param.Weight / 3);
		speedScore = Mathf.Min(speedScore, 2);
		
		int offenseScore = Mathf.FloorToInt(param.Offense / 200);
		offenseScore = Mathf.Min(offenseScore, 6);
		
		int toughnessScore = Mathf.FloorToInt(param.Toughness / 500);
		toughnessScore = Mathf.Min(toughnessScore, 6);
		
		int defenseScore = Mathf.FloorToInt(param.Defense / 300);
		defenseScore = Mathf.Min(defenseScore, 6);
		
		int score = speedScore + offenseScore + toughnessScore + defenseScore;
		
		tier = score;
		
		param.Tier = tier;
		
		return tier;
	}
	
	/**
	 * Sizeを計算 x,y,z
	 */
	public static Vector3 CalculateSize(Transform target)
	{
		// Measures from world-space cell centers: the distance between the outermost cells plus
		// one cell. With a = ATOMICITY, cells at x 0 and 2a give a width of 3a. Each direct child
		// needs a BuildingColliders child. With no cells the extremes keep their starting values
		// and no usable size results.
		float sizeX = 0;
		float sizeY = 0;
		float sizeZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		foreach (Transform child in target)
		{
			Transform buildingColliders = child.FindChild("BuildingColliders");
			foreach (Transform coll in buildingColliders)
			{
				float posX = coll.transform.position.x;
				float posY = coll.transform.position.y;
				float posZ = coll.transform.position.z;
				
				maximumX = MathUtil.Max(posX, maximumX);
				maximumY = MathUtil.Max(posY, maximumY);
				maximumZ = MathUtil.Max(posZ, maximumZ);
				
				minimumX = MathUtil.Min(posX, minimumX);
				minimumY = MathUtil.Min(posY, minimumY);
				minimumZ = MathUtil.Min(posZ, minimumZ);
			}
		}
		
		sizeX = maximumX - minimumX + BlockHelper.ATOMICITY;
		sizeY = maximumY - minimumY + BlockHelper.ATOMICITY;
		sizeZ = maximumZ - minimumZ + BlockHelper.ATOMICITY;
		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}
	
	/// <summary>
	/// Same measure, using each entity's stored cell positions instead of transforms.
	/// </summary>
	public static Vector3 CalculateSize(List<BlockBuilder.BlockEntity> blockEntities)
	{
		float sizeX = 0;
		float sizeY = 0;
		float sizeZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		foreach (BlockBuilder.BlockEntity blockEntity in blockEntities)
		{
			foreach (BlockBuilder.BlockCellEntity cell in blockEntity.cells)
			{
				float posX = cell.position.x;
				float posY = cell.position.y;
				float posZ = cell.position.z;
				
				maximumX = MathUtil.Max(posX, maximumX);
				maximumY = MathUtil.Max(posY, maximumY);
				maximumZ = MathUtil.Max(posZ, maximumZ);
				
				minimumX = MathUtil.Min(posX, minimumX);
				minimumY = MathUtil.Min(posY, minimumY);
				minimumZ = MathUtil.Min(posZ, minimumZ);
			}
		}
		
		sizeX = maximumX - minimumX + BlockHelper.ATOMICITY;
		sizeY = maximumY - minimumY + BlockHelper.ATOMICITY;
		sizeZ = maximumZ - minimumZ + BlockHelper.ATOMICITY;
		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}
	
	/// <summary>
	/// Decodes the string itself and measures the cells of each known block. Ids with no prefab are
	/// logged and skipped.
	/// </summary>
	public static Vector3 CalculateSize(string binary)
	{
		float sizeX = 0;
		float sizeY = 0;
		float sizeZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		List<SerializedCar> serialized = BlockStore.DeserializeFromBinary(binary);
		foreach (SerializedCar aSerialized in serialized)
		{
			// Each cell is measured where the design places its block: the prefab's cell offset,
			// turned by the stored rotation, from the stored position.
			Block thisBlock = BlockStore.GetOneBlockPrefabById(aSerialized.id);
			if (thisBlock == null)
			{
				Debug.Log(aSerialized.id + " is null");
				continue;
			}
			Transform child = thisBlock.transform;
			Transform buildingColliders = child.FindChild("BuildingColliders");
			
			foreach (Transform coll in buildingColliders)
			{
				Vector3 cellPosition = aSerialized.p + aSerialized.q * coll.localPosition;
				float posX = cellPosition.x;
				float posY = cellPosition.y;
				float posZ = cellPosition.z;
				
				maximumX = MathUtil.Max(posX, maximumX);
				maximumY = MathUtil.Max(posY, maximumY);
				maximumZ = MathUtil.Max(posZ, maximumZ);
				
				minimumX = MathUtil.Min(posX, minimumX);
				minimumY = MathUtil.Min(posY, minimumY);
				minimumZ = MathUtil.Min(posZ, minimumZ);
			}
		}
		
		sizeX = maximumX - minimumX + BlockHelper.ATOMICITY;
		sizeY = maximumY - minimumY + BlockHelper.ATOMICITY;
		sizeZ = maximumZ - minimumZ + BlockHelper.ATOMICITY;
		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}
	
	/// <summary>
	/// Same as the string overload, but the input is a compressed byte array.
	/// </summary>
	public static Vector3 CalculateSize(byte[] bytes)
	{
		float sizeX = 0;
		float sizeY = 0;
		float sizeZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		List<SerializedCar> serialized = BlockStore.DeserializeWithDecomporessionFromByteArray(bytes);
		foreach (SerializedCar aSerialized in serialized)
		{
			Block thisBlock = BlockStore.GetOneBlockPrefabById(aSerialized.id);
			if (thisBlock == null)
			{
				Debug.Log(aSerialized.id + " is null");
				continue;
			}
			Transform child = thisBlock.transform;
			Transform buildingColliders = child.FindChild("BuildingColliders");
			
			foreach (Transform coll in buildingColliders)
			{
				Vector3 cellPosition = aSerialized.p + aSerialized.q * coll.localPosition;
				float posX = cellPosition.x;
				float posY = cellPosition.y;
				float posZ = cellPosition.z;
				
				maximumX = MathUtil.Max(posX, maximumX);
				maximumY = MathUtil.Max(posY, maximumY);
				maximumZ = MathUtil.Max(posZ, maximumZ);
				
				minimumX = MathUtil.Min(posX, minimumX);
				minimumY = MathUtil.Min(posY, minimumY);
				minimumZ = MathUtil.Min(posZ, minimumZ);
			}
		}
		
		sizeX = maximumX - minimumX + BlockHelper.ATOMICITY;
		sizeY = maximumY - minimumY + BlockHelper.ATOMICITY;
		sizeZ = maximumZ - minimumZ + BlockHelper.ATOMICITY;
		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}
	
	/// <summary>
	/// Used by the string and byte[] CalculateCarParameter overloads, which pass in the list they
	/// already decoded.
	/// </summary>
	public static Vector3 CalculateSize(List<SerializedCar> serialized)
	{
		float sizeX = 0;
		float sizeY = 0;
		float sizeZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		foreach (SerializedCar aSerialized in serialized)
		{
			Block thisBlock = BlockStore.GetOneBlockPrefabById(aSerialized.id);
			if (thisBlock == null)
			{
				Debug.Log(aSerialized.id + " is null");
				continue;
			}
			Transform child = thisBlock.transform;
			Transform buildingColliders = child.FindChild("BuildingColliders");
			
			foreach (Transform coll in buildingColliders)
			{
				Vector3 cellPosition = aSerialized.p + aSerialized.q * coll.localPosition;
				float posX = cellPosition.x;
				float posY = cellPosition.y;
				float posZ = cellPosition.z;
				
				maximumX = MathUtil.Max(posX, maximumX);
				maximumY = MathUtil.Max(posY, maximumY);
				maximumZ = MathUtil.Max(posZ, maximumZ);
				
				minimumX = MathUtil.Min(posX, minimumX);
				minimumY = MathUtil.Min(posY, minimumY);
				minimumZ = MathUtil.Min(posZ, minimumZ);
			}
		}
		
		sizeX = maximumX - minimumX + BlockHelper.ATOMICITY;
		sizeY = maximumY - minimumY + BlockHelper.ATOMICITY;
		sizeZ = maximumZ - minimumZ + BlockHelper.ATOMICITY;
		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}
	
	/**
	 * 重心を計算
	 * ブロック全体の中央
	 */
	static Vector3 CalculateCenterOfMass(Transform target)
	{
		// No weights are used. The result is the midpoint of the box spanned by each direct
		// child's pivot position plus or minus half a cell, in world space. Unlike CalculateCenter
		// it reads block pivots rather than cells, so a multi-cell block contributes only its
		// pivot.
		float centerX = 0;
		float centerY = 0;
		float centerZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;

		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		float blockHalf = BlockHelper.ATOMICITY / 2;
		foreach (Transform child in target)
		{
			maximumX = MathUtil.Max(child.position.x + blockHalf, maximumX);
			maximumY = MathUtil.Max(child.position.y + blockHalf, maximumY);
			maximumZ = MathUtil.Max(child.position.z + blockHalf, maximumZ);
			
			minimumX = MathUtil.Min(child.position.x - blockHalf, minimumX);
			minimumY = MathUtil.Min(child.position.y - blockHalf, minimumY);
			minimumZ = MathUtil.Min(child.position.z - blockHalf, minimumZ);
		}
		
		centerX = maximumX + minimumX;
		centerY = maximumY + minimumY;
		centerZ = maximumZ + minimumZ;
		
		centerX /= 2;
		centerY /= 2;
		centerZ /= 2;
		
		return new Vector3(centerX, centerY, centerZ);
	}

	/// <summary>
	/// Weighted mean of the direct children's pivot positions, with each block's weight rounded
	/// down to an int first, so a block of weight 0.9 adds nothing. Children without a Block are
	/// skipped. If the rounded weights sum to 0, the division gives non-finite components.
	/// </summary>
	static Vector3 CalculateCenterOfMassWithWeight(Transform target)
	{
		Vector3 center = Vector3.zero;
		int weightSum = 0;
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null)
			{
				continue;
			}
			int weight = Mathf.FloorToInt(block.weight);
			
			weightSum += weight;
			center += child.position * weight;
		}
		
		Vector3 centerOfMass = center / weightSum;
		return centerOfMass;
	}
	
	/// <summary>
	/// Spreads each block's rounded-down weight evenly over its BuildingColliders cells, so the
	/// result follows where the cells actually lie. Example: a block of weight 5 with 2 cells adds
	/// 2.5 at each cell's world position. The divisor is still the sum of the rounded block
	/// weights. Each Block child needs a BuildingColliders child.
	/// </summary>
	static Vector3 CalculateCenterOfMassWithWeight2(Transform target)
	{
		Vector3 center = Vector3.zero;
		int weightSum = 0;
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block == null)
			{
				continue;
			}
			int weight = Mathf.FloorToInt(block.weight);

			weightSum += weight;

			Transform collider = child.FindChild("BuildingColliders");
			int childCount = collider.childCount;
			float weightEach = (float)weight / childCount;
			foreach (Transform c in collider) {
				center += c.position * weightEach;
			}
		}

		Vector3 centerOfMass = center / weightSum;
		return centerOfMass;
	}
	
	/// <summary>
	/// Midpoint of the world-space box that encloses every cell of every direct child, each cell
	/// taken as a cube of one ATOMICITY. Example: cells at y 0 and 2a give a max of 2.5a, a min of
	/// -0.5a, a size of 3a and a center of a.
	/// </summary>
	public static Vector3 CalculateCenter(Transform target)
	{
		float centerX = 0;
		float centerY = 0;
		float centerZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		float blockHalf = BlockHelper.ATOMICITY / 2;
		foreach (Transform child in target)
		{
			Transform buildingColliders = child.FindChild("BuildingColliders");
			foreach (Transform coll in buildingColliders)
			{
				float posX = coll.position.x;
				float posY = coll.position.y;
				float posZ = coll.position.z;
				maximumX = MathUtil.Max(posX + blockHalf, maximumX);
				maximumY = MathUtil.Max(posY + blockHalf, maximumY);
				maximumZ = MathUtil.Max(posZ + blockHalf, maximumZ);
				
				minimumX = MathUtil.Min(posX - blockHalf, minimumX);
				minimumY = MathUtil.Min(posY - blockHalf, minimumY);
				minimumZ = MathUtil.Min(posZ - blockHalf, minimumZ);
			}
		}
		
		float sizeX = maximumX - minimumX;
		float sizeY = maximumY - minimumY;
		float sizeZ = maximumZ - minimumZ;
		
		// 下に凸のような形の重心が求められないのでcollider全体の重心ではない
		centerX = maximumX - sizeX / 2;
		centerY = maximumY - sizeY / 2;
		centerZ = maximumZ - sizeZ / 2;
		
		return MathUtil.TruncateVector3(new Vector3(centerX, centerY, centerZ));
	}
	
	/// <summary>
	/// Same midpoint, computed from the entities' stored cell positions.
	/// </summary>
	public static Vector3 CalculateCenter(List<BlockBuilder.BlockEntity> blockEntities)
	{
		float centerX = 0;
		float centerY = 0;
		float centerZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		float blockHalf = BlockHelper.ATOMICITY / 2;
		foreach (BlockBuilder.BlockEntity blockEntity in blockEntities)
		{
			foreach (BlockBuilder.BlockCellEntity cell in blockEntity.cells)
			{
				float posX = cell.position.x;
				float posY = cell.position.y;
				float posZ = cell.position.z;
				maximumX = MathUtil.Max(posX + blockHalf, maximumX);
				maximumY = MathUtil.Max(posY + blockHalf, maximumY);
				maximumZ = MathUtil.Max(posZ + blockHalf, maximumZ);
				
				minimumX = MathUtil.Min(posX - blockHalf, minimumX);
				minimumY = MathUtil.Min(posY - blockHalf, minimumY);
				minimumZ = MathUtil.Min(posZ - blockHalf, minimumZ);
			}
		}
		
		float sizeX = maximumX - minimumX;
		float sizeY = maximumY - minimumY;
		float sizeZ = maximumZ - minimumZ;
		
		// 下に凸のような形の重心が求められないのでcollider全体の重心ではない
		centerX = maximumX - sizeX / 2;
		centerY = maximumY - sizeY / 2;
		centerZ = maximumZ - sizeZ / 2;
		
		return MathUtil.TruncateVector3(new Vector3(centerX, centerY, centerZ));
	}
	
	/// <summary>
	/// Places the cells using the stored position and rotation, as the serialized CalculateSize
	/// does. Ids with no prefab are logged and skipped.
	/// </summary>
	public static Vector3 CalculateCenter(List<SerializedCar> serialized)
	{
		float centerX = 0;
		float centerY = 0;
		float centerZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		float blockHalf = BlockHelper.ATOMICITY / 2;
		foreach (SerializedCar aSerialized in serialized)
		{
			Block thisBlock = BlockStore.GetOneBlockPrefabById(aSerialized.id);
			if (thisBlock == null)
			{
				Debug.Log(aSerialized.id + " is null");
				continue;
			}
			Transform child = thisBlock.transform;
			Transform buildingColliders = child.FindChild("BuildingColliders");
			foreach (Transform coll in buildingColliders)
			{
				Vector3 cellPosition = aSerialized.p + aSerialized.q * coll.localPosition;
				float posX = cellPosition.x;
				float posY = cellPosition.y;
				float posZ = cellPosition.z;
				
				maximumX = MathUtil.Max(posX + blockHalf, maximumX);
				maximumY = MathUtil.Max(posY + blockHalf, maximumY);
				maximumZ = MathUtil.Max(posZ + blockHalf, maximumZ);
				
				minimumX = MathUtil.Min(posX - blockHalf, minimumX);
				minimumY = MathUtil.Min(posY - blockHalf, minimumY);
				minimumZ = MathUtil.Min(posZ - blockHalf, minimumZ);
			}
		}
		
		float sizeX = maximumX - minimumX;
		float sizeY = maximumY - minimumY;
		float sizeZ = maximumZ - minimumZ;
		
		// 下に凸のような形の重心が求められないのでcollider全体の重心ではない
		centerX = maximumX - sizeX / 2;
		centerY = maximumY - sizeY / 2;
		centerZ = maximumZ - sizeZ / 2;
		
		return MathUtil.TruncateVector3(new Vector3(centerX, centerY, centerZ));
	}


	/// <summary>
	/// Same midpoint as CalculateCenter, but only for the cells of one block, read from target's
	/// own BuildingColliders child in world space. target must have that child.
	/// </summary>
	static Vector3 CalculateCenterOf(Transform target)
	{
		float centerX = 0;
		float centerY = 0;
		float centerZ = 0;
		
		float maximumX = float.MinValue;
		float maximumY = float.MinValue;
		float maximumZ = float.MinValue;
		
		float minimumX = float.MaxValue;
		float minimumY = float.MaxValue;
		float minimumZ = float.MaxValue;
		
		
		float blockHalf = BlockHelper.ATOMICITY / 2;
		Transform buildingColliders = target.FindChild("BuildingColliders");
		
		
		foreach (Transform coll in buildingColliders)
		{
			maximumX = MathUtil.Max(coll.position.x + blockHalf, maximumX);
			maximumY = MathUtil.Max(coll.position.y + blockHalf, maximumY);
			maximumZ = MathUtil.Max(coll.position.z + blockHalf, maximumZ);
			
			minimumX = MathUtil.Min(coll.position.x - blockHalf, minimumX);
			minimumY = MathUtil.Min(coll.position.y - blockHalf, minimumY);
			minimumZ = MathUtil.Min(coll.position.z - blockHalf, minimumZ);
		}
		
		centerX = maximumX + minimumX;
		centerY = maximumY + minimumY;
		centerZ = maximumZ + minimumZ;
		
		centerX /= 2;
		centerY /= 2;
		centerZ /= 2;
		
		return MathUtil.TruncateVector3(new Vector3(centerX, centerY, centerZ));
	}
	
	/// <summary>
	/// Returns the world y of the bottom face of the lowest cell, which is the cell center's y
	/// minus half a cell. With no cells it returns float.MaxValue.
	/// </summary>
	public static float CalculateHeightUnder(Transform target)
	{
		float undermost = 0;
		
		float minimumY = float.MaxValue;

		float blockUndermost = BlockHelper.ATOMICITY / 2;
		foreach (Transform child in target)
		{
			Transform buildingColliders = child.FindChild("BuildingColliders");
			foreach (Transform coll in buildingColliders)
			{
				float posY = coll.transform.position.y;
				minimumY = MathUtil.Min(posY - blockUndermost, minimumY);
			}
		}
		
		undermost = minimumY;
		
		return undermost;
	}

	/// <summary>
	/// Only tyre children are converted; other blocks keep their building colliders.
	/// </summary>
	static void ConvertBuildingCollidersToBattleCollidersAll(Transform target)
	{
		foreach (Transform child in target)
		{
			Block block = child.GetComponent<Block>();
			if (block != null && block.type == Block.BlockType.TYRE) {

				ConvertBuildingCollidersToBattleColliders(child);
			}
		}
	}

	/// <summary>
	/// Adds one BoxCollider sized by BlockHelper.GetSize and centered by CalculateCenterOf. It then
	/// deactivates the BuildingColliders object instead of destroying it, so the cells stay in the
	/// hierarchy. A block without BuildingColliders is left unchanged.
	/// </summary>
	static void ConvertBuildingCollidersToBattleColliders(Transform target)
	{
		Transform buildingColliders = target.FindChild("BuildingColliders");
		if (buildingColliders)
		{
			// size
			Vector3 size = BlockHelper.GetSize(target);
			
			// center
			Vector3 center = CalculateCenterOf(target);
			
			BoxCollider boxCollider = target.gameObject.AddComponent<BoxCollider>();
			boxCollider.size = size;
			boxCollider.center = center;
			
			buildingColliders.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Re-enables the Block component and destroys its BuildingColliders child at once.
	/// </summary>
	static void DeleteBuildingColliders(Transform target) {
		Block block = target.GetComponent<Block>();
		if (block != null)
		{
			block.enabled = true;
		}
		Transform buildingColliders = target.FindChild("BuildingColliders");
		if (buildingColliders)
		{
			// Immediate removal means that a measurement or mesh combine later in the same frame
			// no longer sees these cells.
			Object.DestroyImmediate(buildingColliders.gameObject);
		}
	}

	/// <summary>
	/// Affects only BODY blocks, whose collider is disabled rather than removed. target must carry
	/// a Block.
	/// </summary>
	static void DeleteBlockColliders(Transform target) {
		if (target.GetComponent<Block>().type != Block.BlockType.BODY) {
			return;
		}
		
		Collider collider = target.GetComponent<Collider>();
		if (collider) {
			collider.enabled = false;
		}
	}

	static void DeleteBlockCollidersAll(Transform target) {
		foreach (Transform chip in target) {
			DeleteBlockColliders(chip);
		}
	}

	static void DeleteBuildingCollidersAll(Transform target) {
		foreach (Transform chip in target) {
			DeleteBuildingColliders(chip);
		}
	}

	/// <summary>
	/// For body and weapon blocks, sets _LineWidth to 0 on the model's renderer. If the model has
	/// no renderer or no material, it does so on the renderers of the model's direct children
	/// instead. Reading Renderer.material gives each renderer its own material instance, so the
	/// shared material is left unchanged. If the model's own material lacks _LineWidth, the
	/// children are not checked.
	/// </summary>
	public static void ReplaceBlockShader(Transform target) {
		Block block = target.GetComponent<Block>();
		if (block == null) {
			return;
		}

		Block.BlockType type = block.type;
		if (type == Block.BlockType.BODY || type == Block.BlockType.WEAPON) {
			Transform chipObject = target.GetComponent<Block>().model;
			Renderer chipRenderer = chipObject.GetComponent<Renderer>();
			
			
			if (chipRenderer != null && chipRenderer.material)
			{
				if (chipRenderer.material.HasProperty("_LineWidth"))
				{
					chipRenderer.material.SetFloat( "_LineWidth", 0);
				}
			}
			else
			{
				foreach (Transform subChipObject in chipObject)
				{
					Renderer subChipRenderer = subChipObject.GetComponent<Renderer>();
					if (subChipRenderer != null && subChipRenderer.material && subChipRenderer.material.HasProperty("_LineWidth"))
					{
						subChipRenderer.material.SetFloat( "_LineWidth", 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Direct children only; children without a Block are skipped inside ReplaceBlockShader.
	/// </summary>
	public static void ReplaceBlockShaderAll(Transform target) {
		foreach (Transform chip in target) {
			ReplaceBlockShader(chip);
		}
	}
}
