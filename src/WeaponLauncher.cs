using UnityEngine;

/// <summary>
/// A weapon on a block's model. Each shot is a ray along the barrel, spread at random by Spread
/// degrees; the first car it meets takes FirePower damage, and ForceShoot pushes it. The magazine
/// holds AmmoMax shots and reloads in ReloadTime seconds.
/// </summary>
public class WeaponLauncher : MonoBehaviour
{
    public enum WeaponType
    {
        MACHINEGUN,
        ROCKET_LAUNCHER,
    }

    public WeaponType type = WeaponType.MACHINEGUN;
    public int FirePower = 10;
    public float FireRate = 0.1f;
    public float ReloadTime = 2f;
    public int AmmoMax = 30;
    public float ForceShoot = 100f;
    public float Spread = 1f;
    public float Range = 100f;
    public Transform RotationObjectX;
    public Transform RotationObjectY;
    public bool OnActive;
    public Transform Owner;

    private int ammo = -1;
    private float nextShotTime;

    /// <summary>
    /// Damage a second at full rate, the weapon's share of a car's offense.
    /// </summary>
    public float Offense
    {
        get { return FireRate > 0f ? FirePower / FireRate : FirePower; }
    }

    public bool Shoot(float elapsedTime)
    {
        if (!OnActive || Time.time < nextShotTime)
        {
            return false;
        }
        if (ammo < 0)
        {
            ammo = AmmoMax;
        }
        ammo--;
        nextShotTime = Time.time + FireRate;
        if (ammo <= 0)
        {
            ammo = AmmoMax;
            nextShotTime = Time.time + ReloadTime;
        }

        Vector3 direction = Quaternion.Euler(Random.Range(-Spread, Spread), Random.Range(-Spread, Spread), 0f) * transform.forward;
        int mask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("Default"));
        foreach (RaycastHit hit in Physics.RaycastAll(new Ray(transform.position, direction), Range, mask))
        {
            if (Owner != null && hit.transform.IsChildOf(Owner))
            {
                continue;
            }
            DamageManager target = hit.collider.GetComponentInParent<DamageManager>();
            if (target != null)
            {
                target.ApplyDamageAtPoint(FirePower, hit.point);
                Rigidbody body = hit.collider.attachedRigidbody;
                if (body != null)
                {
                    body.AddForceAtPosition(direction * ForceShoot, hit.point);
                }
            }
            break;
        }
        return true;
    }
}
