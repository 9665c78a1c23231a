using System;
using UnityEngine;

/// <summary>
/// A car's hit points. Damage is lowered by the car's defense; at zero HP the car is dead and its
/// controller stops.
/// </summary>
public class DamageManager : MonoBehaviour
{
    protected int hp;
    protected int maxHP;

    public event Action<int> OnHPChanged = delegate(int hp) {};
    public event Action OnDead = delegate() {};

    /// <summary>
    /// Setting HP also makes it the maximum, as the assembler does for a new car.
    /// </summary>
    public int HP
    {
        get { return hp; }
        set
        {
            hp = value;
            maxHP = value;
            FireOnHPChanged();
        }
    }

    public int MaxHP
    {
        get { return maxHP; }
    }

    public bool IsDead
    {
        get { return hp <= 0; }
    }

    protected void Start()
    {
    }

    protected void Update()
    {
    }

    public virtual void ApplyDamage(int damage)
    {
        if (IsDead || damage <= 0)
        {
            return;
        }
        hp = Mathf.Max(hp - damage, 0);
        FireOnHPChanged();
        if (IsDead)
        {
            FireOnDead();
            var carController = GetComponent<CarController>();
            if (carController)
            {
                carController.Dead = true;
            }
        }
    }

    public virtual int ApplyDamageAtPoint(int damage, Vector3 point)
    {
        int appliedDamage = CalculateDamageAtPoint(damage, point);
        ApplyDamage(appliedDamage);
        return appliedDamage;
    }

    /// <summary>
    /// The car's defense takes its share: 100 defense halves a hit. At least 1 damage lands.
    /// </summary>
    public int CalculateDamageAtPoint(int damage, Vector3 point)
    {
        var carManager = GetComponent<CarManager>();
        float defense = carManager != null && carManager.parameter != null ? carManager.parameter.Defense : 0f;
        return Mathf.Max(1, Mathf.RoundToInt(damage * 100f / (100f + defense)));
    }

    public virtual void Recover(int amount)
    {
        if (IsDead)
        {
            return;
        }
        hp = Mathf.Min(hp + amount, maxHP);
        FireOnHPChanged();
    }

    protected void FireOnHPChanged()
    {
        OnHPChanged(hp);
    }

    protected void FireOnDead()
    {
        OnDead();
    }
}
