/*
 * Turns cross-platform input into driving and weapon commands on each car update. The two axes set
 * throttle and steer, and the two fire buttons call the car manager's shooting methods while
 * setting flags that other code reads through the properties. GetInput depends on carManager,
 * which Initialise caches.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class PlayerCarController : CarController {
    protected CarManager carManager;
    protected DamageManager damageManager;
    protected string formatedSize;
    protected int numOfBlock;

    // These flags are used by UI logic to update output readings whilst firing weapons
    bool isFiringMachinegun;
    public bool IsFiringMachinegun { get { return isFiringMachinegun; } }
    bool isFiringRocket;
    public bool IsFiringRocket { get { return isFiringRocket; } }

    /// <summary>
    /// Looks up the CarManager and DamageManager on this object, then caches the manager's size as
    /// a formatted string and its block count.
    /// </summary>
    protected override void Initialise() {
        carManager = GetComponent<CarManager>();
        damageManager = GetComponent<DamageManager>();
        formatedSize = MathUtil.FormatVector3(carManager.size);
        numOfBlock = carManager.parameter.NumOfBlock;
    }

    protected override void CarUpdate() {
        GetInput();
    }

    void GetInput() {
        // Get 'Vertical' as throttle input.
        throttle = CrossPlatformInputManager.GetAxis("Vertical");
        // Get 'Horizontal' as steer input.
        steer = CrossPlatformInputManager.GetAxis("Horizontal");

        // Fire Gun
        if (CrossPlatformInputManager.GetButton("FireGun")) {
            // Rewritten on every update, so the flag is true only while the button is held.
            isFiringMachinegun = true;
            carManager.ShootMachineguns(0f);
        } else {
            isFiringMachinegun = false;
        }

        if (CrossPlatformInputManager.GetButton("FireMissile")) {
            isFiringRocket = true;
            carManager.ShootRocketLaunchers(0f);
        } else {
            isFiringRocket = false;
        }
    }
}
