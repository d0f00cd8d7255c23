/*
 * Represents a commandable, selectable unit that keeps health and armor and hands movement,
 * attacking and gathering to separate ability components. Awake sets health and pushes the stat
 * fields into whichever ability references are already assigned. Start then fills any still-empty
 * ability references from components on the same object. Each frame, Update ticks the active
 * entries of the abilities list. Orders from ICommandable go to the matching ability. Damage that
 * brings health to zero or below spawns a corpse, then the unit is deactivated and destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseUnit : Entity, ICommandable, ISelectable, IHoverable
{
    public int armor;

    public MoveAbility moveAbility;
    public AttackAbility attackAbility;
    public GatherAbility gatherAbility;

    [Header("Смерть")]
    public GameObject corpsePrefab;

    protected int currentHealth;
    protected bool isAttacking;

    [Header("Базовые характеристики")]
    public int maxHealth = 100;
    public int attackDamage = 10;
    public float moveSpeed = 5f;
    public float attackRange = 2f;
    public float attackCooldown = 1.5f;

    /// <summary>
    /// Abilities in this list receive Initialize, per-frame UpdateAbility and the selection
    /// callbacks. The list is separate from the three typed fields, so an ability is only ticked
    /// and notified if it was added here. Null entries are skipped in every loop.
    /// </summary>
    protected List<Ability> abilities = new List<Ability>();

    protected override void Awake()
    {
        base.Awake();
        currentHealth = maxHealth;
        InitializeAllAbilities();
        // Runs after the base Awake and the health setup. Only the ability references assigned at
        // this point receive moveSpeed, attackDamage, attackRange and attackCooldown.
        ConfigureAbilities();
    }

    private void Start()
    {
        // Only empty references are filled, so an ability assigned in the inspector takes
        // precedence over a component found on this object.
        if (moveAbility == null)
            moveAbility = GetComponent<MoveAbility>();
        if (attackAbility == null)
            attackAbility = GetComponent<AttackAbility>();
        if (gatherAbility == null)
            gatherAbility = GetComponent<GatherAbility>();
    }

    private void InitializeAllAbilities()
    {
        foreach (var ability in abilities)
        {
            if (ability != null)
                ability.Initialize(this);
        }
    }

    /// <summary>
    /// Subclasses can override this to push different stats. A missing ability simply receives
    /// nothing.
    /// </summary>
    protected virtual void ConfigureAbilities()
    {
        if (moveAbility != null)
        {
            moveAbility.speed = moveSpeed;
        }

        if (attackAbility != null)
        {
            attackAbility.damage = attackDamage;
            attackAbility.range = attackRange;
            attackAbility.cooldown = attackCooldown;
        }
    }

    protected virtual void Update()
    {
        foreach (var ability in abilities)
        {
            if (ability != null && ability.isActive)
                ability.UpdateAbility();
        }
    }

    /// <summary>
    /// A missing moveAbility is logged as an error rather than thrown, so a bad order never stops
    /// the caller's loop over units.
    /// </summary>
    public virtual void MoveTo(Vector3 target)
    {
        if (moveAbility != null)
        {
            moveAbility.MoveTo(target, false);
            return;
        }
        Debug.LogError($"[BaseUnit] moveAbility = null на {gameObject.name}!");
    }

    public void Attack(Entity target)
    {
        if (attackAbility != null)
        {
            attackAbility.Attack(target);
            return;
        }
        Debug.Log($"[BaseUnit] {gameObject.name} не умеет атаковать!");
    }

    public void Gather(ResourceZone zone)
    {
        if (gatherAbility != null)
        {
            gatherAbility.Gather(zone);
            return;
        }
        Debug.LogError($"[BaseUnit] gatherAbility = null на {gameObject.name}!");
    }

    public void Stop()
    {
        if (moveAbility != null)
            moveAbility.Stop();
    }

    public MoveAbility GetMoveAbility()
    {
        return moveAbility;
    }

    public AttackAbility GetAttackAbility()
    {
        return attackAbility;
    }

    public GatherAbility GetGatherAbility()
    {
        return gatherAbility;
    }

    public override void TakeDamage(int damage)
    {
        if (!isAlive) return;

        // Armor is subtracted flat, but every hit deals at least 1. For example, 10 damage against
        // 3 armor removes 7 HP, and against 12 armor it still removes 1.
        int finalDamage = Mathf.Max(1, damage - armor);
        currentHealth -= finalDamage;

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    public override void Die()
    {
        // This guard makes death happen once, so a direct call after death does nothing and spawns
        // no second corpse.
        if (!isAlive) return;

        isAlive = false;
        SpawnCorpse();
        // Deactivating hides the unit and stops its Update at once, and the object is destroyed 2
        // seconds later.
        gameObject.SetActive(false);
        Destroy(gameObject, 2f);
    }

    private void SpawnCorpse()
    {
        if (corpsePrefab == null)
        {
            Debug.LogWarning($"[BaseUnit] Префаб трупа не назначен для {gameObject.name}!");
            return;
        }

        // The corpse holds meat equal to this unit's maxHealth, not its remaining health, and
        // decays over 30 seconds. A prefab without a Corpse component still spawns but is left
        // unconfigured.
        Corpse corpse = Instantiate(corpsePrefab, transform.position, Quaternion.identity).GetComponent<Corpse>();
        if (corpse != null)
        {
            corpse.meatAmount = maxHealth;
            corpse.SetDecayTime(30f);
        }
    }

    public string GetSelectionInfo()
    {
        return $"{entityName}\nHP: {currentHealth}/{maxHealth}\nБроня: {armor}";
    }

    /// <summary>
    /// Вызывается при выделении юнита - оповещает все способности
    /// </summary>
    public void OnSelect()
    {
        foreach (var ability in abilities)
        {
            ability?.OnSelect();
        }
    }

    /// <summary>
    /// Вызывается при снятии выделения - оповещает все способности
    /// </summary>
    public void OnDeselect()
    {
        foreach (var ability in abilities)
        {
            ability?.OnDeselect();
        }
    }

    /// <summary>
    /// Базовый tooltip юнита, если у юнита еще не задан кастомный
    /// </summary>
    public virtual string GetTooltipText()
    {
        var text = $"{entityName}\nHP: {currentHealth}/{maxHealth}";

        if (armor > 0)
        {
            text += $"\nArmor: {armor}";
        }

        // The inventory line is shown only for Worker and HumanPeasant types, even if another unit
        // type has a gatherAbility.
        if (gatherAbility != null && (this is Worker || this is HumanPeasant))
        {
            text += $"\nInventory: {gatherAbility.currentCarry}/{gatherAbility.carryCapacity}";
        }

        return text;
    }

    public void OnHoverEnter()
    {
    }

    public void OnHoverExit()
    {
    }
}
