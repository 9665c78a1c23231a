/*
 * Multiplayer car damage handling. Only the object tagged "Player" changes its own HP from hits,
 * repairs and direct damage through the base class. Other cars only report computed hit damage
 * through OnAppliedDamage. Their HP is instead set from network updates via ChangeHP, which drops
 * updates stamped earlier than the last one it applied.
 */
using System;
using UnityEngine;

public class MultiplayDamageManager : DamageManager {

    public string PlayerId = string.Empty;
    /// <summary>
    /// The empty default handler lets OnAppliedDamage be invoked without a null check.
    /// </summary>
    public event Action<int> OnAppliedDamage = delegate(int i) {
    };
    protected long lastTime;

    // Use this for initialization
    protected new void Start()
    {
        base.Start();
        // Taking the shared clock here as a baseline makes ChangeHP reject updates stamped before
        // Start.
        lastTime = MultiplayBattleManager.Instance.CommonDateTime.Ticks;
    }

    // Update is called once per frame
    protected new void Update()
    {
    }

    public override void ApplyDamage(int damage)
    {
        if (transform.tag == "Player") {
            base.ApplyDamage(damage);
        }
    }

    public override int ApplyDamageAtPoint(int damage, Vector3 point)
    {
        int appliedDamage = base.CalculateDamageAtPoint(damage, point);
        // This fires for every car, tagged or not, and before any HP change.
        OnAppliedDamage(appliedDamage);

        if (transform.tag == "Player") {
            if (MultiplayBattleManager.HasInstance) {
                base.ApplyDamage(appliedDamage);
            }
        }

        return appliedDamage;
    }

    public void ApplyDamageDirectly(int damage)
    {
        if (transform.tag == "Player") {
            base.ApplyDamage(damage);
        }
    }

    public void ChangeHP(int newHP, long time)
    {
        // An update with the same time as the last one is still accepted.
        if (lastTime > time) {
            // old request: discard this
            return;
        }

        if (hp <= 0) {
            return;
        }

        // An unchanged HP returns without moving lastTime.
        if (hp == newHP) {
            return;
        }
        // For example, hp 30 with newHP -5 clamps to 0 and fires HP-changed, then dead, then marks
        // the CarController dead. Later calls then return early because hp is 0.
        hp = newHP;
        if (hp < 0) {
            hp = 0;
        }
        FireOnHPChanged();
        if (hp <= 0) {
            FireOnDead();
            var carController = GetComponent<CarController>();
            if (carController) {
                carController.Dead = true;
            }
        }
        lastTime = time;
    }

    public override void Recover(int amount)
    {
        if (transform.tag == "Player") {
            base.Recover(amount);
        }
    }
}
