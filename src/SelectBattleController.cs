/*
 * Drives the single-player battle selection scene: clicking a level item writes the field,
 * mission, tier, level and that campaign's enemy list into BattleSettings, then moves the main
 * camera to the matching terrain's preset spot. The select button goes through the fuel check and
 * loads the terrain scene named for the stored field, while the back button or Escape returns to
 * the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectBattleController : MonoBehaviour
{
    public List<GameObject> battleTerrains;

    /// <summary>
    /// Name of the child transform that marks each terrain's camera spot.
    /// </summary>
    private static readonly string CameraPosition = "CameraPosition";

    void Start()
    {
        var basicPanel = UIBattleLevelListContainer.Instance.levelPanels[0];
        HandleLevelListChanged(basicPanel.GetComponent<UIBattleLevelListPanel>());

        UpdateTerrain(BattleSettings.Instance.battleField, BattleSettings.Instance.sceneLevel);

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
        // Subscribes only when the container already exists; OnDisable checks again before
        // unsubscribing.
        if (UIBattleLevelListContainer.HasInstance)
        {
            UIBattleLevelListContainer.Instance.OnLevelListChanged += HandleLevelListChanged;
        }
    }

    void OnDisable()
    {
        if (UIBattleLevelListContainer.HasInstance)
        {
            UIBattleLevelListContainer.Instance.OnLevelListChanged -= HandleLevelListChanged;
        }
        UIBattleLevelItemPanel.Clicked -= HandleLevelItemClicked;
    }

    void HandleLevelItemClicked(BattleSceneConfig.Field field, BattleSceneConfig.Mission mission, BattleSceneConfig.Tier tier, int level)
    {
        var settings = BattleSettings.Instance;
        settings.battleField = field;
        settings.mission = mission;
        settings.tier = tier;
        settings.sceneLevel = level;
        // Copies the enemies into a new list, so later edits to settings.enemyTemplates leave the
        // campaign's own list unchanged; level is used directly as the campaigns index.
        settings.enemyTemplates = new List<CarTemplate>(BattleCampaignSettings.Instance.campaigns[level].enemies);
        UpdateTerrain(field, level);
    }

    void HandleLevelListChanged(UIBattleLevelListPanel panel)
    {
    }

    void UpdateTerrain(BattleSceneConfig.Field field, int level)
    {
        // Matches each terrain GameObject's name against the enum name; when no terrain matches,
        // the camera stays where it is.
        foreach (var terrain in battleTerrains)
        {
            var fieldName = field.ToString();
            if (terrain.name.Equals(fieldName))
            {
                var cameraPosition = terrain.transform.FindChild(CameraPosition);
                Camera.main.transform.position = cameraPosition.position;
            }
        }
    }

    void GoToBattle()
    {
        BattleHelper.Instance.ConsumeOrRefuel(isFueled =>
        {
            if (isFueled)
            {
                // Fuel is consumed only in the fueled branch, after which the scene named by the
                // stored battleField loads.
                FuelDataManager.Instance.Consume(BattleHelper.FUEL_CONSUMPTION);

                UILoadingManager.Instance.Show();
                var dest = BattleSceneConfigExtension.TerrainName(BattleSettings.Instance.battleField);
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
        UILoadingManager.Instance.Show();
        GoToMenu();
    }

    public void HandleSelectButtonClicked()
    {
        AudioManager.Instance.Play("Click");
        GoToBattle();
    }
}
