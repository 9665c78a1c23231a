using UnityEngine;

/// <summary>
/// An enemy car: it heads for the player's car, closes in to firing range and fires while the
/// player is ahead of it; close by, it keeps driving until it faces the player again.
/// </summary>
public class AICarController : CarController
{
    public float fireRange = 40f;
    public float fireAngle = 15f;
    public float stopRange = 8f;

    protected CarManager carManager;

    protected override void Initialise()
    {
        carManager = GetComponent<CarManager>();
    }

    protected override void CarUpdate()
    {
        GameObject player = GameObject.FindWithTag("Player");
        if (player == null || player.GetComponent<CarController>() == null || player.GetComponent<CarController>().Dead)
        {
            throttle = 0f;
            steer = 0f;
            return;
        }

        Vector3 toPlayer = player.transform.position - transform.position;
        toPlayer.y = 0f;
        Vector3 localDirection = transform.InverseTransformDirection(toPlayer);
        float angle = Mathf.Atan2(localDirection.x, localDirection.z) * Mathf.Rad2Deg;
        float distance = toPlayer.magnitude;

        // Within its stop range it still drives while it turns to face its target, since a car
        // turns only with speed.
        steer = Mathf.Clamp(angle / maxSteerAngle, -1f, 1f);
        throttle = distance > stopRange || Mathf.Abs(angle) > fireAngle ? 1f : 0f;

        if (distance <= fireRange && Mathf.Abs(angle) <= fireAngle)
        {
            carManager.ShootMachineguns(0f);
            carManager.ShootRocketLaunchers(0f);
        }
    }
}
