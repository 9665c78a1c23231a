/*
 * Builds a customised car under this object from a CarParams. setCarParams instantiates the model
 * prefab named by prot, keeps only the chosen tune child, then sets up the body, glass, spoiler,
 * exhaust, lights, ride height, wheels and neon in a fixed order, because each step reads fields
 * the earlier ones set. createTune sets _currTune, which every later step searches.
 * setKuzovMaterials sizes _kuzovMaterials so that setOptic can fill slot 3. The material and
 * exhaust steps record base local positions, which setShock then shifts along z. Calling
 * setCarParams again first tears down the previous model through clearCurrTune.
 */
using UnityEngine;
using System.Text;
using SimpleJSON;

public class CarCreator : MonoBehaviour
{
	/// <summary>
	/// Parameters of the car currently built; setCarParams replaces this before anything is built
	/// from it.
	/// </summary>
	public CarParams _carParams;

	public TextAsset spoilersTxt;
	public TextAsset shockData;
	public GameObject _carModel;
	/// <summary>
	/// First exhaust pipe after createExh, moved under the tune; setShock moves it and
	/// clearCurrTune destroys it.
	/// </summary>
	public GameObject _currGlush1;
	private GameObject _currGlush2;
	private GameObject _glush;
	private GameObject _currTune;
	private GameObject _currSpoiler;
	private GameObject _kuzov;
	private GameObject _currOptic;
	private GameObject _currGlass;
	private GameObject _currInterior;
	private GameObject _currMirror;
	public GameObject wheelPrefab;
	private GameObject allSpoilers;
	/// <summary>
	/// Four wheel clones from createDisks; index i sits on marker "wheel" + (i + 1).
	/// </summary>
	private GameObject[] currWheels;

	/// <summary>
	/// Base local positions, captured before any ride-height change; setShock puts each part at its
	/// base z plus _deltaHei, so the offset is never added twice.
	/// </summary>
	private Vector3 _spoilerPos;
	private Vector3 _kuzovPos;
	private Vector3 _mirrorPos;
	private Vector3 _opticPos;
	private Vector3 _glassPos;
	private Vector3 _interiorPos;
	private Vector3 _glush_1_pos;
	private Vector3 _glush_2_pos;
	/// <summary>
	/// Vertical offset worked out by setShock and added to the base z of every moved part.
	/// </summary>
	private float _deltaHei;

	/// <summary>
	/// Fraction of the ride-height delta removed for each shock level; indexed by CarParams.shock,
	/// so shock must be 0 to 5.
	/// </summary>
	private float[] levels;

	/// <summary>
	/// Body renderer materials: fill, blick, element, plus a fourth optic slot when the tune has no
	/// separate optica object.
	/// </summary>
	private Material[] _kuzovMaterials;
	/// <summary>
	/// Kept across rebuilds; setDiskMaterial creates it once and later only retextures it.
	/// </summary>
	private Material[] diskMaterials;
	private Material[] breakMaterials;
	private Material _glushMat;
	private Material opticMat;

	private Material kuzov_fillMat;
	private Material blickMat;
	private Material elementMat;
	private Material windowMat;
	private Material window_blikMat;

	public Cubemap _cubeMap;

	/// <summary>
	/// Builds the default car described by a fresh CarParams.
	/// </summary>
	void Start ()
	{
		setCarParams (new CarParams ());
	}

	public void setCarParams (CarParams carParams)
	{
		// Missing assets are loaded from Resources once, only when the inspector left them empty.
		if (_cubeMap == null) {
			_cubeMap = Resources.Load<Cubemap> ("TestCubeMap");
		}
		if (shockData == null) {
			shockData = Resources.Load ("shock", typeof(TextAsset)) as TextAsset;
		}
		
		// On a rebuild the previous model and its parts are removed first, so two cars never
		// overlap.
		if (_carModel != null) {
			clearCurrTune ();
		}
		
		_carParams = carParams;
		// Spawned at this object's pose and then parented, so the car follows this object from now
		// on.
		_carModel = Instantiate (Resources.Load ("models/cars/" + _carParams.prot, typeof(GameObject)), transform.position, transform.rotation) as GameObject;
		_carModel.transform.parent = transform;
		
		createTune ();
		// Reads _currTune, so it must follow createTune.
		disableNomers ();
		createSpoiler ();
		// Must come before createExh, which reads _kuzov, and before setOptic, which fills slot 3
		// of _kuzovMaterials.
		setMaterials ();
		
		createExh ();
		
		setOptic ();
		// Runs after the exhaust and lights exist, because it moves them too.
		setShock ();
		// Reads neon_b to size the wheels; createNeon only changes its material and visibility
		// afterwards.
		createDisks ();
		createNeon ();
	}

	private void createTune ()
	{
		// Keeps the child named "tune0" + tune (tune 1 gives "tune01", tune 12 gives "tune012")
		// and destroys every other child except the spoilers group. Destroy is deferred, so the
		// loop still sees all children.
		foreach (Transform tune in _carModel.transform) {
			if (tune.gameObject.name == "tune0" + _carParams.tune) {
				_currTune = tune.gameObject;
				_currTune.SetActive (true);
			} else if (tune.gameObject.name != "spoilers") {
				Destroy (tune.gameObject);
			}
		}
		// The matching tune child must exist and must hold a "kuzov" child; otherwise this line
		// fails.
		_kuzovPos = _currTune.transform.FindChild ("kuzov").transform.localPosition;
	}

	private void disableNomers ()
	{
		// Both plates are hidden only when both exist; if only one exists, both stay as they are.
		if (_currTune.transform.FindChild ("nomer_f") != null && _currTune.transform.FindChild ("nomer_r") != null) {
			_currTune.transform.FindChild ("nomer_f").gameObject.SetActive (false);
			_currTune.transform.FindChild ("nomer_r").gameObject.SetActive (false);
		}
	}

	private void createSpoiler ()
	{
		// The model must hold a "spoilers" group, even when no spoiler is chosen.
		allSpoilers = _carModel.transform.FindChild ("spoilers").gameObject;
		if (_carParams.spo != 0) {
			// The spoiler table is read as ASCII and parsed once into a static field shared by
			// every CarCreator; later builds reuse it.
			if (GameModel.spoilersJSONNode == null) {
				spoilersTxt = Resources.Load ("images/attachments/spoilers2", typeof(TextAsset)) as TextAsset;
				string tmp = Encoding.ASCII.GetString (spoilersTxt.bytes);
				GameModel.spoilersJSONNode = JSON.Parse (tmp);
			}
			// The lookup goes prot, then tune as a numeric index, then spo as a string key, then
			// "model", and gives the name of the spoiler child to keep.
			string name = GameModel.spoilersJSONNode [_carParams.prot] [_carParams.tune] [_carParams.spo.ToString ()] ["model"].Value;
			_currSpoiler = allSpoilers.transform.FindChild (name).gameObject;
			_currSpoiler.SetActive (true);
			_spoilerPos = _currSpoiler.transform.localPosition;
			// Every other spoiler variant in the group is destroyed, leaving only the chosen one.
			foreach (Transform spoiler in allSpoilers.transform) {
				if (spoiler.gameObject.name != name) {
					Destroy (spoiler.gameObject);
				}
			}
		} else {
			// spo 0 means no spoiler: the whole group goes and allSpoilers is nulled, so
			// setMaterials skips setSpoilerMaterials.
			Destroy (allSpoilers.gameObject);
			allSpoilers = null;
		}
	}

	private void setMaterials ()
	{
		setKuzovMaterials ();
		setGlassMaterials ();
		setInteriorMaterial ();
		
		if (allSpoilers != null) {
			setSpoilerMaterials ();
		}
	}

	private void setInteriorMaterial ()
	{
		// Interior is optional; without it setShock leaves the field alone, since clearCurrTune
		// nulled it.
		if (_currTune.transform.FindChild ("interior") != null) {
			_currInterior = _currTune.transform.FindChild ("interior").gameObject;
		}
		if (_currInterior != null) {
			_interiorPos = _currInterior.transform.localPosition;
		}
	}

	private void setSpoilerMaterials ()
	{
		// The texture base name comes from the same JSON entry; "_b" and "_e" pick the blick and
		// element maps.
		string spoTex = GameModel.spoilersJSONNode [_carParams.prot] [_carParams.tune] [_carParams.spo.ToString ()] ["texture"].Value;
		Material spoilerKuzovMaterial = new Material (Shader.Find ("Reflective/Diffuse")); 
		spoilerKuzovMaterial.SetColor ("_Color", _carParams.kuzovColor.HexToColor ());
		spoilerKuzovMaterial.SetTexture ("_Cube", _cubeMap);
		spoilerKuzovMaterial.SetColor ("_ReflectColor", new Color (0.5f, 0.5f, 0.5f));
		
		Material spoilerBlickMaterial = new Material (Shader.Find ("Transparent/Specular")); 
		spoilerBlickMaterial.SetColor ("_Color", _carParams.kuzovBlickColor.HexToColor ());
		spoilerBlickMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/spoilers/" + spoTex + "_b"));
		
		Material spoilerElementMaterial = new Material (Shader.Find ("Transparent/Specular"));
		spoilerElementMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/spoilers/" + spoTex + "_e"));
		
		// Three materials go to the first child of the spoiler, in the order body colour, blick,
		// element.
		_currSpoiler.transform.GetChild (0).GetComponent<Renderer> ().materials = new Material[] {
			spoilerKuzovMaterial,
			spoilerBlickMaterial,
			spoilerElementMaterial
		};
	}

	private void setGlassMaterials ()
	{
		if (_currTune.transform.FindChild ("glass") != null) {
			_currGlass = _currTune.transform.FindChild ("glass").gameObject;
			
			Material window_blik = new Material (Shader.Find ("Glass Reflective")); 
			window_blik.SetColor ("_SpecColor", _carParams.windowBlickColor.HexToColor ());
			window_blik.SetFloat ("_Shininess", 1.0f);
			window_blik.SetColor ("_ReflectColor", new Color (0.7f, 0.7f, 0.7f));
			window_blik.SetTexture ("_Cube", _cubeMap);
			
			Material windows = new Material (Shader.Find ("Reflective/Transparent/Diffuse"));
			windows.SetColor ("_ReflectColor", new Color (0.7f, 0.7f, 0.7f));
			windows.SetTexture ("_Cube", _cubeMap);
			
			// Tint opacity is windowType / 10, so the default 8 gives alpha 0.8 and 0 gives fully
			// clear glass.
			float alpha = _carParams.windowType / 10.0f;
			Color windColor = _carParams.windowColor.HexToColor ();
			windColor.a = alpha;
			windows.SetColor ("_Color", windColor);
			windows.SetFloat ("_Shininess", 1.0f);
			_currGlass.GetComponent<Renderer> ().materials = new Material[] {
				window_blik,
				windows
			};
			_glassPos = _currGlass.transform.localPosition;
		}
	}

	private void setKuzovMaterials ()
	{
		// Stores the body and its local position; setShock later measures from this position.
		_kuzov = _currTune.transform.FindChild ("kuzov").gameObject;
		_kuzovPos = _kuzov.transform.localPosition;
		kuzov_fillMat = new Material (Shader.Find ("Reflective/Bumped Specular"));
		kuzov_fillMat.name = "Fill";
		blickMat = new Material (Shader.Find ("Reflective/Transparent/Bumped Diffuse"));
		blickMat.name = "Blick";
		elementMat = new Material (Shader.Find ("Transparent/Bumped Diffuse"));
		elementMat.name = "Elements";
		windowMat = new Material (Shader.Find ("Transparent/Diffuse"));
		windowMat.name = "Windows";		
		window_blikMat = new Material (Shader.Find ("Transparent/Diffuse"));
		window_blikMat.name = "Windows Blick";
		
		kuzov_fillMat.SetColor ("_Color", _carParams.kuzovColor.HexToColor ());
		kuzov_fillMat.SetColor ("_SpecColor", new Color (0.8f, 0.8f, 0.8f));
		// Tune textures come from "images/cars/<prot>/tune0<tune>/", for example
		// "images/cars/subreza/tune00/normal" for the defaults.
		kuzov_fillMat.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/normal"));
		kuzov_fillMat.SetTexture ("_Cube", _cubeMap);
		kuzov_fillMat.SetColor ("_ReflectColor", new Color (0.1f, 0.1f, 0.1f));
		kuzov_fillMat.SetFloat ("_Shininess", 0.8f);
		
		blickMat.SetColor ("_Color", _carParams.kuzovBlickColor.HexToColor ());
		blickMat.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/blick"));
		blickMat.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/normal"));
		blickMat.SetColor ("_ReflectColor", new Color (1f, 1f, 1f));
		blickMat.SetTexture ("_Cube", _cubeMap);
		
		elementMat.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/element"));
		elementMat.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/normal"));
		
		// The mirror reuses the element material; with no mirror the field is nulled, so setShock
		// skips it.
		if (_currTune.transform.FindChild ("mirror") != null) {
			_currMirror = _currTune.transform.FindChild ("mirror").gameObject;
			_currMirror.GetComponent<Renderer> ().material = elementMat;
			_mirrorPos = _currMirror.transform.localPosition;
		} else {
			_currMirror = null;
		}
		
		// With a separate optica object the body takes three materials. Otherwise a fourth slot is
		// left null here and filled by setOptic.
		if (_currTune.transform.FindChild ("optica") != null) {
			_kuzovMaterials = new Material[3];
		} else {
			_kuzovMaterials = new Material[4];
		}
		
		_kuzovMaterials [0] = kuzov_fillMat;
		_kuzovMaterials [1] = blickMat;
		_kuzovMaterials [2] = elementMat;
		_kuzov.GetComponent<Renderer> ().materials = _kuzovMaterials;
	}
	
	private void createExh ()
	{
		// Pads the texture name to two digits: glush 3 gives "glush03", glush 12 gives "glush12".
		string exhTex = "glush";
		
		if (_carParams.glush < 10) {
			exhTex += 0;
		}
		
		// The tune's "glush" child is only a placement marker; its pose positions the pipe, and it
		// is destroyed at the end.
		GameObject glush_pref = _currTune.transform.FindChild ("glush").gameObject;
		// The spawned prefab holds every exhaust variant as a child; child index glush picks the
		// one to keep.
		_glush = Instantiate (Resources.Load ("models/glush/glush", typeof(GameObject)), glush_pref.transform.position, glush_pref.transform.rotation) as GameObject;
		_glush.transform.parent = _currTune.transform;
		// Created once and only retextured on later builds.
		if (_glushMat == null) {
			_glushMat = new Material (Shader.Find ("Diffuse"));
		}
		_glushMat.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/glush/" + exhTex + _carParams.glush));
		for (int i =0; i<_glush.transform.childCount; i++) {
			if (i == _carParams.glush) {
				_currGlush1 = _glush.transform.GetChild (i).gameObject;
				_currGlush1.SetActive (true);
				_currGlush1.GetComponent<Renderer> ().material = _glushMat;
				_currGlush1.transform.parent = _currTune.transform;
				// The marker and the pipe now share _currTune as parent, so the marker's local
				// position can be copied as is.
				_glush_1_pos = glush_pref.transform.localPosition;
				_currGlush1.transform.localPosition = _glush_1_pos;
			} else {
				Destroy (_glush.transform.GetChild (i).gameObject);
			}
		}
		
		// A second pipe mirrors the first across the body's x. Example: body x 0 and pipe x 0.4
		// give delta 0.4, so the second pipe goes to x -0.4.
		if (_carParams.glushCount == 2) {
			float delta_x = _glush_1_pos.x - _kuzov.transform.localPosition.x;
			_glush_2_pos = new Vector3 (_kuzov.transform.localPosition.x - delta_x, _glush_1_pos.y, _glush_1_pos.z);
			
			_currGlush2 = Instantiate (_currGlush1, _currGlush1.transform.position, _currGlush1.transform.rotation) as GameObject;
			_currGlush2.transform.parent = _currTune.transform;
			_currGlush2.transform.localScale = _currGlush1.transform.localScale;
			_currGlush2.transform.localPosition = _glush_2_pos;
			
		} else {
			_currGlush2 = null;
		}
		
		// Only the emptied container and the marker are destroyed; the kept pipes were moved under
		// the tune beforehand.
		Destroy (_glush);
		_glush = null;
		Destroy (glush_pref);
		glush_pref = null;
	}
	
	private void setShock ()
	{
		if (levels == null) {
			levels = new float[6];
			levels [0] = 0.0f;
			levels [1] = 0.0f;
			levels [2] = 0.2f;
			levels [3] = 0.4f;
			levels [4] = 0.7f;
			levels [5] = 1f;
		}
		
		// Example: a table delta of 20 with shock 3 gives 20 - 20 * 0.4 = 12, which /100 is 0.12.
		// Since the body still sits at _kuzovPos, _deltaHei is 0.12. Shock 0 and 1 both give the
		// full delta, shock 5 gives 0, and a prot missing from the table gives 0.
		float offset = getShockDelta (_carParams.prot);
		offset = offset - (offset * levels [_carParams.shock]);
		offset = _kuzovPos.z + offset / 100;
		_deltaHei = offset - _kuzov.transform.localPosition.z;
		
		_kuzov.transform.localPosition = new Vector3 (_kuzov.transform.localPosition.x, _kuzov.transform.localPosition.y, _kuzovPos.z + _deltaHei);
		if (_currSpoiler != null) {
			_currSpoiler.transform.localPosition = new Vector3 (_currSpoiler.transform.localPosition.x, _currSpoiler.transform.localPosition.y, _spoilerPos.z + _deltaHei);
		}
		
		// The first pipe always exists after createExh, so it is moved without a null check.
		_currGlush1.transform.localPosition = new Vector3 (_currGlush1.transform.localPosition.x, _currGlush1.transform.localPosition.y, _glush_1_pos.z + _deltaHei);
		
		if (_currGlush2 != null) {
			_currGlush2.transform.localPosition = new Vector3 (_currGlush2.transform.localPosition.x, _currGlush2.transform.localPosition.y, _glush_2_pos.z + _deltaHei);
		}
		
		if (_currGlass != null) {
			_currGlass.transform.localPosition = new Vector3 (_currGlass.transform.localPosition.x, _currGlass.transform.localPosition.y, _glassPos.z + _deltaHei);
		}
		
		if (_currInterior != null) {
			_currInterior.transform.localPosition = new Vector3 (_currInterior.transform.localPosition.x, _currInterior.transform.localPosition.y, _interiorPos.z + _deltaHei);
		}
		
		if (_currMirror != null) {
			_currMirror.transform.localPosition = new Vector3 (_currMirror.transform.localPosition.x, _currMirror.transform.localPosition.y, _mirrorPos.z + _deltaHei);
		}
		
		if (_currOptic != null) {
			_currOptic.transform.localPosition = new Vector3 (_currOptic.transform.localPosition.x, _currOptic.transform.localPosition.y, _opticPos.z + _deltaHei);
		}
	}

	private int getShockDelta (string prot)
	{
		// The shock table has one row per line: prot, a tab, then an integer delta. The first row
		// whose prot matches wins; an unreadable number yields 0 through TryParse.
		string _data = Encoding.ASCII.GetString (shockData.bytes);
		
		string[] separator = new string[]{"\n"};
		string[] lines = _data.Split (separator, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines) {
			string[] items = line.Split (new string[]{"\t"}, System.StringSplitOptions.RemoveEmptyEntries);
			if (items [0] == prot) {
				int height;
				int.TryParse (items [1], out height);
				return height;
			}
		}
		return 0;
	}

	private void createDisks ()
	{
		// The tune must hold four markers, wheel1 to wheel4; they give the positions and are later
		// used to measure the scale.
		GameObject[] wheelPrefabs = new GameObject[4];
		wheelPrefabs [0] = _currTune.transform.FindChild ("wheel1").gameObject;
		wheelPrefabs [1] = _currTune.transform.FindChild ("wheel2").gameObject;
		wheelPrefabs [2] = _currTune.transform.FindChild ("wheel3").gameObject;
		wheelPrefabs [3] = _currTune.transform.FindChild ("wheel4").gameObject;
		
		float radScale = 1f;
		float heightScale = 0f;
		
		// The wheels prefab holds every disc model as "disk_<n>". The chosen one is moved under
		// the tune before the container is destroyed, so it survives.
		GameObject check = Instantiate (Resources.Load ("models/wheels/wheels", typeof(GameObject)), _currTune.transform.position, _carModel.transform.rotation) as GameObject;
		
		wheelPrefab = check.transform.FindChild ("disk_" + _carParams.discModel).gameObject;
		wheelPrefab.transform.parent = _currTune.transform;
		wheelPrefab.SetActive (true);
		// The material goes to the template's "wheel" + diameter child (for example "wheel14")
		// before cloning, so every clone carries it.
		this.setDiskMaterial (wheelPrefab.transform.FindChild ("wheel" + _carParams.discDiameter).gameObject);

		Destroy (check);
		check = null;
		
		currWheels = new GameObject[4];
		for (int i=0; i<wheelPrefabs.Length; i++) {
			currWheels [i] = Instantiate (wheelPrefab, wheelPrefabs [i].transform.position, _carModel.transform.rotation) as GameObject;

			currWheels [i].transform.parent = _currTune.transform;

			currWheels [i].name = "wheel_" + i;
			currWheels [i].transform.localScale = wheelPrefab.transform.localScale;
			string brakeName;
			// Odd indices (wheel2, wheel4) are turned 180 degrees about y and keep "brake_r"; even
			// ones keep "brake_l".
			if (i % 2 == 1) {
				currWheels [i].transform.localRotation = Quaternion.Euler (0, 180, 0);
				brakeName = "brake_r";
			} else {
				currWheels [i].transform.localRotation = Quaternion.Euler (0, 0, 0);
				brakeName = "brake_l";
			}
			this.setBrakeMaterial (currWheels [i].transform.FindChild (brakeName).gameObject);
			foreach (Transform child in currWheels[i].transform) {
				if (child.gameObject.name == "wheel" + _carParams.discDiameter) {
					child.gameObject.SetActive (true);
					child.localScale = wheelPrefab.transform.localScale;

					// The world height of neon_b is read once and used as the level each rim
					// bottom must reach.
					if (heightScale == 0f) {
						heightScale = _currTune.transform.FindChild ("neon_b").gameObject.transform.position.y;
					}

					// radScale is the wanted radius over the current one. Example: marker y 0.35,
					// rim bottom 0.05 and neon_b y 0 give 0.35 / 0.3, about 1.17.
					float _hi = wheelPrefabs [i].transform.position.y - child.gameObject.GetComponent<Renderer> ().bounds.min.y;
					radScale = (wheelPrefabs [i].transform.position.y - heightScale) / _hi;
					
					float tmpRad = radScale;
					int nameIndex = i + 1;
					
					// An optional "wheel<n>_lim" marker caps the width. The x scale becomes the
					// distance from the wheel marker to the limit, divided by the rim's extent
					// past its pivot.
					if (_currTune.transform.FindChild ("wheel" + nameIndex + "_lim") != null) {
						Mesh meshRim = child.gameObject.GetComponent<MeshFilter> ().mesh;
						float x_len = meshRim.bounds.max.x - child.gameObject.transform.localPosition.x;
						float x_lim = _currTune.transform.FindChild ("wheel" + nameIndex + "_lim").gameObject.transform.localPosition.x;
						tmpRad = (x_lim - wheelPrefabs [i].transform.localPosition.x) / x_len;
						
						// On the opposite side the distance comes out negative, so only its size
						// is used.
						if (tmpRad < 0) {
							tmpRad = tmpRad * (-1);
						}
					}
					
					// Width and radius are scaled apart: x takes the width limit, y and z take the
					// radius.
					child.gameObject.transform.localScale = new Vector3 (tmpRad, radScale, radScale);
					
				} else if (child.gameObject.name != brakeName) {
					Destroy (child.gameObject);
				}
			}
		}

		// The template was only a source for the four clones.
		Destroy (wheelPrefab);
		wheelPrefab = null;
	}

	private void setDiskMaterial (GameObject diskGO)
	{
		// The first call creates the pair; later calls retexture the same materials in place. Slot
		// 0 is the rim and slot 1 is the tyre.
		if (diskMaterials == null) {
			Material diskMaterial = new Material (Shader.Find ("Reflective/Transparent/Bumped Diffuse"));
			diskMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/disk_" + _carParams.discModel + "/diffuse"));
			diskMaterial.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/attachments/wheels/disk_" + _carParams.discModel + "/normal"));
			diskMaterial.SetTexture ("_Cube", _cubeMap);
			diskMaterial.SetColor ("_ReflectColor", new Color (0.2f, 0.2f, 0.2f));
			
			Material diskRezinaMaterial = new Material (Shader.Find ("Diffuse"));
			diskRezinaMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/rezina"));
			
			diskMaterials = new Material[2];
			diskMaterials [0] = diskMaterial;
			diskMaterials [1] = diskRezinaMaterial;
		} else {
			diskMaterials [0].SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/disk_" + _carParams.discModel + "/diffuse"));
			diskMaterials [0].SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/attachments/wheels/disk_" + _carParams.discModel + "/normal"));
			diskMaterials [0].SetTexture ("_Cube", _cubeMap);
			diskMaterials [0].SetColor ("_ReflectColor", new Color (0.2f, 0.2f, 0.2f));
			diskMaterials [1].SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/rezina"));
		}
		diskGO.GetComponent<Renderer> ().materials = diskMaterials;
	}

	private void setBrakeMaterial (GameObject brakeGO)
	{
		brakeGO.SetActive (true);
		// Two materials with the same textures are built on every call; the cached array is
		// reused, but its contents are replaced each time.
		Material brakeMaterial_l = new Material (Shader.Find ("Bumped Diffuse"));
		brakeMaterial_l.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/brake_" + _carParams.discModel));
		brakeMaterial_l.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/attachments/wheels/base_n"));
		
		Material brakeMaterial_r = new Material (Shader.Find ("Bumped Diffuse"));
		brakeMaterial_r.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/wheels/brake_" + _carParams.discModel));
		brakeMaterial_r.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/attachments/wheels/base_n"));
		
		if (breakMaterials == null) {
			breakMaterials = new Material[2];
		}
		
		breakMaterials [0] = brakeMaterial_l;
		breakMaterials [1] = brakeMaterial_r;
		
		brakeGO.GetComponent<Renderer> ().materials = breakMaterials;
	}

	private void createNeon ()
	{
		GameObject[] neonGO = new GameObject[4];
		// All four neon children must exist, whether neon is on or off.
		neonGO [0] = _currTune.transform.FindChild ("neon_b").gameObject;
		neonGO [1] = _currTune.transform.FindChild ("neon_f").gameObject;
		neonGO [2] = _currTune.transform.FindChild ("neon_l").gameObject;
		neonGO [3] = _currTune.transform.FindChild ("neon_r").gameObject;
		
		// Any neonType above 0 turns on all four strips with one shared material; 0 hides them.
		if (_carParams.neonType > 0) {
			Material neonMaterial = new Material (Shader.Find ("Transparent/Diffuse"));
			neonMaterial.SetColor ("_Color", _carParams.neonColor.HexToColor ());
			neonMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/attachments/neon/neon"));
			
			for (int i=0; i<4; i++) {
				neonGO [i].GetComponent<Renderer> ().material = neonMaterial;
				neonGO [i].SetActive (true);
			}
			
		} else {
			for (int i=0; i<4; i++) {
				neonGO [i].SetActive (false);
			}
		}
	}

	private void setOptic ()
	{
		// Created once and reused across rebuilds; only its textures and colour are set again.
		if (opticMat == null) {
			opticMat = new Material (Shader.Find ("Reflective/Transparent/Bumped Diffuse")); 
			opticMat.name = "Optic";
		}
		
		opticMat.SetTexture ("_BumpMap", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/tune0" + _carParams.tune + "/normal"));
		opticMat.SetColor ("_ReflectColor", new Color (0.12f, 0.12f, 0.12f));
		opticMat.SetTexture ("_Cube", _cubeMap);
		
		// optic 0 uses "optica" and any other value appends the number, so the default 1 gives
		// "optica1".
		if (_carParams.optic == 0) {
			opticMat.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/optica"));
		} else {
			opticMat.SetTexture ("_MainTex", Resources.Load<Texture2D> ("images/cars/" + _carParams.prot + "/optica" + _carParams.optic));
		}
		
		if (_currTune.transform.FindChild ("optica") != null) {
			_currOptic = _currTune.transform.FindChild ("optica").gameObject;
			_currOptic.GetComponent<Renderer> ().material = opticMat;
			_opticPos = _currOptic.transform.localPosition;
		} else {
			// With no separate lights object, the optic material fills the body's fourth slot. The
			// array is assigned to the renderer again so the new slot takes effect.
			_currOptic = null;
			_kuzovMaterials [3] = opticMat;
			_kuzov.GetComponent<Renderer> ().materials = _kuzovMaterials;
		}
	}

	private void clearCurrTune ()
	{
		// Destroys the pipes, the wheel template and the whole model, then drops the other
		// references. Cached materials and levels stay for the next build.
		allSpoilers = null;
		_currTune = null;
		_currSpoiler = null;
		if (_currGlush1 != null) {
			Destroy (_currGlush1);
		}
		_currGlush1 = null;
		if (_currGlush2 != null) {
			Destroy (_currGlush2);
		}
		_currGlush2 = null;
		_kuzov = null;
		_glush = null;
		_currGlass = null;
		_currInterior = null;
		_currMirror = null;
		if (currWheels != null) {
			currWheels = null;
		}
		if (wheelPrefab != null) {
			Destroy (wheelPrefab);
			wheelPrefab = null;
		}
		if (_carModel != null) {
			Destroy (_carModel);
			_carModel = null;
		}
	}
	
	/// <summary>
	/// Removes the built car and then this object itself.
	/// </summary>
	public void kill ()
	{
		clearCurrTune ();
		Destroy (gameObject);
	}
}
