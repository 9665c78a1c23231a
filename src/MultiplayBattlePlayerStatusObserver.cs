/*
 * Replays a remote car's firing state on this car. NotifyStatus keeps only the newest status flags
 * by timestamp. Each frame while IsActive is set, Update fires machineguns or rockets through
 * CarManager for whichever flags are set.
 */
using UnityEngine;

public class MultiplayBattlePlayerStatusObserver : MonoBehaviour {

    public bool IsActive;
    public MultiplayBattleManager.PlayerStatus LastPlayerStatus {
        get { return lastPlayerStatus; }
    }
    private MultiplayBattleManager.PlayerStatus lastPlayerStatus;
    private long lastTime;
    private bool isDirty;
    private CarManager carManager;
    private DamageManager damageManager;

    void Start()
    {
        carManager = gameObject.GetComponent<CarManager>();
        damageManager = gameObject.GetComponent<DamageManager>();
    }

    void Update()
    {
        if (IsActive) {
            var currentTime = MultiplayBattleManager.Instance.CommonDateTime.Ticks;
            // The elapsed value is in DateTime ticks (100 ns units) since the last accepted
            // status, not seconds, and it goes straight to the shoot calls.
            float elapsedTime = currentTime - lastTime;
            if (FlagsUtil.IsSet(lastPlayerStatus, MultiplayBattleManager.PlayerStatus.FiringMachinegun)) {
                carManager.ShootMachineguns(elapsedTime);
            }
            if (FlagsUtil.IsSet(lastPlayerStatus, MultiplayBattleManager.PlayerStatus.FiringRocket)) {
                carManager.ShootRocketLaunchers(elapsedTime);
            }
        }
    }

    public void NotifyStatus(MultiplayBattleManager.PlayerStatus status, long time)
    {
        // An out-of-order status is dropped, and so is one whose time equals lastTime.
        if (time > lastTime) {
            lastPlayerStatus = status;
            lastTime = time;
        }
    }
}
