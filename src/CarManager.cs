using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An assembled car: its body, totals and physical measures, and its weapons, which it fires by
/// kind.
/// </summary>
public class CarManager : MonoBehaviour
{
    public Transform bodyRoot;
    public CarParameter parameter;
    public float mass;
    public Vector3 size;
    public Vector3 center;
    public float heightUnder;
    public CarAudio carAudio;
    public Transform centerOfCar;
    public Vector3 centerOfMass;
    public Transform centerOfMassObject;

    private List<WeaponLauncher> machineguns = new List<WeaponLauncher>();
    private List<WeaponLauncher> rocketLaunchers = new List<WeaponLauncher>();

    public List<WeaponLauncher> WeaponLaunchers
    {
        get
        {
            var all = new List<WeaponLauncher>(machineguns);
            all.AddRange(rocketLaunchers);
            return all;
        }
    }

    public void AddWeaponLauncher(WeaponLauncher launcher)
    {
        if (launcher.type == WeaponLauncher.WeaponType.ROCKET_LAUNCHER)
        {
            rocketLaunchers.Add(launcher);
        }
        else
        {
            machineguns.Add(launcher);
        }
    }

    /// <summary>
    /// Hands every weapon its car, so that shots leave the car's own colliders alone.
    /// </summary>
    public void SetupAll()
    {
        foreach (WeaponLauncher launcher in WeaponLaunchers)
        {
            launcher.Owner = transform;
        }
    }

    /// <summary>
    /// elapsedTime is how long ago a synced opponent fired; a shot finds its hit at once, so it
    /// needs no catching up.
    /// </summary>
    public void ShootMachineguns(float elapsedTime)
    {
        foreach (WeaponLauncher launcher in machineguns)
        {
            launcher.Shoot(elapsedTime);
        }
    }

    public void ShootRocketLaunchers(float elapsedTime)
    {
        foreach (WeaponLauncher launcher in rocketLaunchers)
        {
            launcher.Shoot(elapsedTime);
        }
    }
}
