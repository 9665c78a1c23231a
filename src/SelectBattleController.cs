using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectBattleController : MonoBehaviour
{
    public List<GameObject> battleTerrains;

    private static readonly string CameraPosition = "CameraPosition";

    void Start()
    {
        var basicPanel = MonoInstance<UIBattleLevelListContainer>.Instance.levelPanels[0];
        HandleLevelListChanged(basicPanel.GetComponent<UIBattleLevelListPanel>());

        UpdateTerrain(MonoSingleton<BattleSettings>.Instance.battleField, MonoSingleton<BattleSettings>.Instance.sceneLevel);

        GoogleAnalyticsTracker.TrackAppviewByLevelName(string.Empty);
        Resources.UnloadUnusedAssets();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoToMenu();
        }
    }

    void OnEnable()
    {
        UIBattleLevelItemPanel.Clicked += HandleLevelItemClicked;
        if (MonoInstance<UIBattleLevelListContainer>.HasInstance)
        {
            MonoInstance<UIBattleLevelListContainer>.Instance.OnLevelListChanged += HandleLevelListChanged;
        }
    }

    void OnDisable()
    {
        if (MonoInstance<UIBattleLevelListContainer>.HasInstance)
        {
            MonoInstance<UIBattleLevelListContainer>.Instance.OnLevelListChanged -= HandleLevelListChanged;
        }
        UIBattleLevelItemPanel.Clicked -= HandleLevelItemClicked;
    }

    void HandleLevelItemClicked(BattleSceneConfig.Field field, BattleSceneConfig.Mission mission, BattleSceneConfig.Tier tier, int level)
    {
        var settings = MonoSingleton<BattleSettings>.Instance;
        settings.battleField = field;
        settings.mission = mission;
        settings.tier = tier;
        settings.sceneLevel = level;
        settings.enemyTemplates = new List<CarTemplate>(MonoSingleton<BattleCampaignSettings>.Instance.campaigns[level].enemies);
        UpdateTerrain(field, level);
    }

    void HandleLevelListChanged(UIBattleLevelListPanel panel)
    {
    }

    void UpdateTerrain(BattleSceneConfig.Field field, int level)
    {
        foreach (var terrain in battleTerrains)
        {
            var cname = field.ToString();
            if (terrain.name.Equals(cname))
            {
                var tempCameraPosition = terrain.transform.FindChild(CameraPosition);
                Camera.main.transform.position = tempCameraPosition.position;
            }
        }
    }

    void GoToBattle()
    {
        MonoSingleton<BattleHelper>.Instance.ConsumeOrRefuel(b =>
        {
            if (b)
            {
                MonoSingleton<FuelDataManager>.Instance.Consume(1);

                MonoSingleton<UILoadingManager>.Instance.Show();
                var dest = BattleSceneConfigExtension.TerrainName(MonoSingleton<BattleSettings>.Instance.battleField);
                Application.LoadLevel(dest);
            }
        });
    }

    void GoToMenu()
    {
        Application.LoadLevel("Menu");
    }

    public void HandleBackButtonClicked()
    {
        AudioManager.Instance.Play("Click");
        MonoSingleton<UILoadingManager>.Instance.Show();
        GoToMenu();
    }

    public void HandleSelectButtonClicked()
    {
        AudioManager.Instance.Play("Click");
        GoToBattle();
    }
}
