/*
 * Decides the first step after launch: a first launch grants the starting car, money and gems
 * behind a welcome alert, and an update launch outside a maintenance version grants gems behind a
 * thank-you alert. Any other launch goes straight on. Every path ends in GoToMenu, which records
 * the current version and increments the launch count before loading Menu.
 */
using UnityEngine;

public class TitleController : MonoBehaviour
{
    public CarTemplate initialCarTemplate;

    void Start()
    {
        // A missing or invalid template is only logged, and Init still runs.
        if (initialCarTemplate == null || !initialCarTemplate.IsValid())
        {
            Debug.LogError("Need initial CarTemplate");
        }

        Init();
    }

    void Update()
    {
    
    }

    void Init()
    {
        if (AppStatusDataManager.Instance.IsFirstLaunch())
        {
            DoFirstLaunch();
        }
        else if (!AppStatusDataManager.Instance.IsMaintenanceVersion()
            && AppStatusDataManager.Instance.IsUpdateUser())
        {
            DoUpdateLaunch();
        }
        else
        {
            GoToMenu();
        }
    }

    void DoFirstLaunch()
    {
        GiveInitialData();
        var initialGem = 2;
        GemDataManager.Instance.GiveInitialAmount(initialGem);
        var message = LocalizationHelper.Format("WELCOME_TEXT", initialGem);
        // The menu loads only from the alert's callback, not right after Create returns.
        UIAlertManager.Instance.Create(message, () =>
        {
            GoToMenu();
        });
    }

    void DoUpdateLaunch()
    {
        var updateGem = 2;
        GemDataManager.Instance.Increase(updateGem);
        var message = LocalizationHelper.Format("THANKS_UPDATE_TEXT", updateGem);
        UIAlertManager.Instance.Create(message, () =>
        {
            GoToMenu();
        });
    }


    void GiveInitialData()
    {
        BuildDataDataManager.Instance.GiveInitialCar(initialCarTemplate);
        MoneyDataManager.Instance.GiveInitialAmount(9363636L);
    }

    void GoToMenu()
    {
        AppStatusDataManager.Instance.SetCurrentVersion();
        AppStatusDataManager.Instance.IncreaseLaunchNumber();

        LoadMenu();
    }

    void LoadMenu()
    {
        UILoadingManager.Instance.Show();
        Application.LoadLevel("Menu");
    }
}
