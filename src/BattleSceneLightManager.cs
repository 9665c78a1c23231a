/*
 * Switches the battle scene between daytime, sunset and night lighting by turning one light,
 * swapping the render skybox and setting the light intensity. Init finds a light and loads the
 * three skybox materials from Resources once, and ChangeLight calls it first so a change requested
 * before Start still has its assets. The light's rotation eases over two seconds through iTween,
 * while the skybox and intensity change at once.
 */
using UnityEngine;

public class BattleSceneLightManager : MonoSingleton<BattleSceneLightManager> {
    public enum LightKind {
        Daytime,
        Sunset,
        Night,
    }

    public static readonly Color daytimeColor = new Color(255f, 255f, 255f);
    public static readonly Color sunsetColor = new Color(255f, 214f, 165f);
    public static readonly Color nightColor = new Color(20f, 20f, 20f);
    public static readonly Vector3 daytimeRotation = new Vector3(58f, 210f, 235f);
    public static readonly Vector3 sunsetRotation = new Vector3(25f, 192f, 235f);
    public static readonly Vector3 nightRotation = new Vector3(15f, 192f, 235f);

    public const string daytimeSkyboxPath = "Materials/SkyboxDaytime";
    public const string sunsetSkyboxPath = "Materials/SkyboxSunset";
    public const string nightSkyboxPath = "Materials/SkyboxNight";

    private Material daytimeMaterial;
    private Material sunsetMaterial;
    private Material nightMaterial;

    public Light light;
    private bool isInit;


    void Start() {
        Init();
    }

    private void Init() {
        // The isInit flag keeps later calls from searching and loading again; any field already
        // set, such as a light assigned in the inspector, is kept as it is.
        if(isInit) {
            return;
        }
        if (light == null) {
            // With no light assigned, the first Light object Unity finds in the scene is used.
            light = FindObjectOfType(typeof(Light)) as Light;
        }
        if (daytimeMaterial == null) {
            daytimeMaterial = Resources.Load<Material>(daytimeSkyboxPath);
        }
        if (sunsetMaterial == null) {
            sunsetMaterial = Resources.Load<Material>(sunsetSkyboxPath);
        }
        if (nightMaterial == null) {
            nightMaterial = Resources.Load<Material>(nightSkyboxPath);
        }
        isInit = true;
    }

    public void ChangeLight(LightKind lightKind) {
        Init();
        // Without a light nothing changes at all, not even the skybox.
        if (!light) {
            return;
        }
        // Intensity is 1.4 for every kind, so only rotation and skybox tell them apart.
        switch (lightKind) {
            case LightKind.Daytime:
                iTween.RotateTo(light.gameObject, daytimeRotation, 2f);
                RenderSettings.skybox = daytimeMaterial;
                light.intensity = 1.4f;
                break;
            case LightKind.Sunset:
                iTween.RotateTo(light.gameObject, sunsetRotation, 2f);
                RenderSettings.skybox = sunsetMaterial;
                light.intensity = 1.4f;
                break;
            case LightKind.Night:
                iTween.RotateTo(light.gameObject, nightRotation, 2f);
                RenderSettings.skybox = nightMaterial;
                light.intensity = 1.4f;
                break;
        }
    }
}
