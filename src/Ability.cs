/*
 * Base for behaviours attached to a unit: Initialize stores the owning unit for subclasses, and
 * the enable and disable hooks only flip isActive, which subclasses check before doing their
 * per-frame work.
 */
using UnityEngine;

public abstract class Ability : MonoBehaviour
{
    [Header("Способность")]
    public string abilityName = "Способность";
    public bool isActive = true;

    protected BaseUnit unit;

    public virtual void Initialize(BaseUnit unit)
    {
        this.unit = unit;
    }

    public virtual void UpdateAbility() { }

    // Вызывается при выборе юнита
    public virtual void OnSelect() { }

    // Вызывается при снятии выбора
    public virtual void OnDeselect() { }

    // Включает способность
    public virtual void OnEnableAbility()
    {
        isActive = true;
    }

    public virtual void OnDisableAbility()
    {
        isActive = false;
    }
}
