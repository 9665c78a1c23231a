using UnityEngine;

public class TitleController : MonoBehaviour
{
    public CarTemplate initialCarTemplate;

    void Start()
    {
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
        if (MonoSingleton<AppStatusDataManager>.Instance.IsFirstLaunch())
        {
            DoFirstLaunch();
        }
        else if (!MonoSingleton<AppStatusDataManager>.Instance.IsMaintenanceVersion()
            && MonoSingleton<AppStatusDataManager>.Instance.IsUpdateUser())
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
        MonoSingleton<GemDataManager>.Instance.GiveInitialAmount(initialGem);
        var message = LocalizationHelper.Format("WELCOME_TEXT", initialGem);
        MonoSingleton<UIAlertManager>.Instance.Create(message, () =>
        {
            GoToMenu();
        });
    }

    void DoUpdateLaunch()
    {
        var updateGem = 2;
        MonoSingleton<GemDataManager>.Instance.Increase(updateGem);
        var message = LocalizationHelper.Format("THANKS_UPDATE_TEXT", updateGem);
        MonoSingleton<UIAlertManager>.Instance.Create(message, () =>
        {
            GoToMenu();
        });
    }


    void GiveInitialData()
    {
        MonoSingleton<BuildDataDataManager>.Instance.GiveInitialCar(initialCarTemplate);
        MonoSingleton<MoneyDataManager>.Instance.GiveInitialAmount(9363636L);
    }

    void GoToMenu()
    {
        MonoSingleton<AppStatusDataManager>.Instance.SetCurrentVersion();
        MonoSingleton<AppStatusDataManager>.Instance.IncreaseLaunchNumber();

        LoadMenu();
    }

    void LoadMenu()
    {
        MonoSingleton<UILoadingManager>.Instance.Show();
        Application.LoadLevel("Menu");
    }
}
