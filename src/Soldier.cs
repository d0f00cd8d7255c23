/*
 * Player soldier of team 1 that creates its own move and attack abilities and turns orders into
 * per-frame behaviour. Plain move, attack-move and targeted attack each set a group of flags, and
 * Update handles them in priority order: a live attack order, cleanup after the target dies,
 * attack-move with enemy scanning, then auto-attack when idle and plain movement. The strikes
 * themselves come from AttackAbility, which calls OnDamageDealt after each hit so the soldier can
 * renew its forced target.
 */
using UnityEngine;

public class Soldier : BaseUnit
{
    [Header("Специальные настройки солдата")]
    public float autoAttackRange = 5f;

    /// <summary>
    /// Destination of a plain move or attack-move; null when there is none.
    /// </summary>
    private Vector3? targetPosition = null;
    /// <summary>
    /// Set only by SetAttackMove and cleared on arrival or by other orders.
    /// </summary>
    private Vector3? attackMoveTarget = null;
    private Entity attackTarget = null;
    /// <summary>
    /// True while the soldier pursues attackTarget, whether from a player order or from
    /// auto-targeting.
    /// </summary>
    private bool hasAttackOrder = false;
    /// <summary>
    /// Blocks auto-attack until the soldier arrives within 0.3 of its destination.
    /// </summary>
    private bool hasMoveOrder = false;
    private bool isAttackMoveMode = false;

    protected override void Awake()
    {
        // Добавляем компоненты ПЕРЕД вызовом base.Awake()
        moveAbility = gameObject.AddComponent<MoveAbility>();
        attackAbility = gameObject.AddComponent<AttackAbility>();

        // Назначаем ПЕРЕД base.Awake()
        abilities.Add(moveAbility);
        abilities.Add(attackAbility);

        base.Awake();

        entityName = "Солдат";
        team = 1;
        // Loaded from a Resources folder by the name "Corpse"; a missing asset only logs a
        // warning.
        corpsePrefab = Resources.Load<GameObject>("Corpse");

        if (corpsePrefab == null)
        {
            Debug.LogWarning("[Soldier] Префаб трупа не найден!");
        }

        AddFogComponents();
    }

    /// <summary>
    /// Reuses existing vision and visibility components if present and forces them to team 1, with
    /// a vision radius of 15 and a check every 0.3 seconds.
    /// </summary>
    private void AddFogComponents()
    {
        VisionComponent vision = gameObject.GetComponent<VisionComponent>();
        if (vision == null)
        {
            vision = gameObject.AddComponent<VisionComponent>();
        }
        vision.visionRadius = 15f;
        vision.team = 1;

        UnitVisibilityController visibility = gameObject.GetComponent<UnitVisibilityController>();
        if (visibility == null)
        {
            visibility = gameObject.AddComponent<UnitVisibilityController>();
        }
        visibility.team = 1;
        visibility.checkInterval = 0.3f;
    }

    /// <summary>
    /// Clears all attack state and stops the attack ability before restarting movement, so a plain
    /// move cancels combat and suppresses auto-attack until arrival.
    /// </summary>
    public override void MoveTo(Vector3 target)
    {
        attackTarget = null;
        attackMoveTarget = null;
        targetPosition = target;
        isAttacking = false;
        hasAttackOrder = false;
        hasMoveOrder = true;
        isAttackMoveMode = false;

        if (moveAbility != null)
        {
            if (attackAbility != null)
            {
                attackAbility.StopAttack();
            }
            moveAbility.Stop();
            moveAbility.MoveTo(target);
        }
        else
        {
            Debug.LogError("[Soldier] moveAbility = null!");
        }
    }

    /// <summary>
    /// Unlike MoveTo, this does not call StopAttack, so the attack ability's current target is not
    /// cleared.
    /// </summary>
    public void SetAttackMove(Vector3 target)
    {
        attackTarget = null;
        attackMoveTarget = target;
        targetPosition = target;
        isAttacking = false;
        hasAttackOrder = false;
        hasMoveOrder = true;
        isAttackMoveMode = true;

        if (moveAbility != null)
        {
            moveAbility.Stop();
            moveAbility.MoveTo(target);
        }
    }

    /// <summary>
    /// Dead or missing targets are ignored; otherwise move state is cleared and the target goes to
    /// Attack, which treats it as forced.
    /// </summary>
    public void AttackTarget(Entity target)
    {
        if (target == null || !target.isAlive) return;

        attackTarget = target;
        attackMoveTarget = null;
        targetPosition = null;
        isAttacking = true;
        hasAttackOrder = true;
        hasMoveOrder = false;
        isAttackMoveMode = false;

        if (attackAbility != null)
        {
            attackAbility.Attack(target);
        }
    }

    public bool IsAttacking()
    {
        return isAttacking && attackTarget != null && attackTarget.isAlive;
    }

    /// <summary>
    /// With a live attack order the target is issued again; in attack-move without a live target,
    /// the attack state is cleared so Update resumes walking to the destination.
    /// </summary>
    public void OnDamageDealt()
    {
        if (hasAttackOrder && attackTarget != null && attackTarget.isAlive)
        {
            if (attackAbility != null)
            {
                attackAbility.Attack(attackTarget);
            }
        }
        else if (isAttackMoveMode)
        {
            hasAttackOrder = false;
            attackTarget = null;
            isAttacking = false;
        }
    }

    protected override void Update()
    {
        base.Update();

        // Принудительная атака имеет ВЫСШИЙ приоритет, поэтому проверяем её ПЕРВОЙ
        if (hasAttackOrder && attackTarget != null && attackTarget.isAlive)
        {
            // Двигаемся к цели, если далеко
            if (Vector3.Distance(transform.position, attackTarget.transform.position) > attackRange + 0.5f)
            {
                if (moveAbility != null)
                {
                    if (!moveAbility.IsMoving())
                    {
                        moveAbility.MoveTo(attackTarget.transform.position);
                    }
                    else
                    {
                        moveAbility.UpdateDestination(attackTarget.transform.position);
                    }
                }
            }
            else
            {
                // Достигли рубежа атаки — останавливаем движение
                if (moveAbility != null && moveAbility.IsMoving())
                {
                    moveAbility.Stop();
                }
            }

            // Останавливаем любое другое движение
            return;
        }

        // Если цель умерла или её объект уничтожен — сбрасываем приказ атаки
        if (hasAttackOrder && (attackTarget == null || !attackTarget.isAlive))
        {
            attackTarget = null;
            isAttacking = false;
            hasAttackOrder = false;

            // Если был move order — возвращаемся
            if (attackMoveTarget.HasValue && moveAbility != null)
            {
                moveAbility.MoveTo(attackMoveTarget.Value);
            }
            return;
        }

        // Attack-move: двигаемся к точке, атакуем врагов по пути
        if (isAttackMoveMode && attackMoveTarget.HasValue && moveAbility != null)
        {
            // Scans every frame while in attack-move; the first enemy found becomes an attack
            // order and takes priority from the next frame.
            Entity nearestEnemy = FindNearestEnemy(autoAttackRange);
            if (nearestEnemy != null && nearestEnemy.isAlive && !hasAttackOrder)
            {
                attackTarget = nearestEnemy;
                isAttacking = true;
                hasAttackOrder = true;
                if (attackAbility != null)
                {
                    attackAbility.Attack(nearestEnemy);
                }
            }
            else if (Vector3.Distance(transform.position, attackMoveTarget.Value) > 0.3f)
            {
                // Движемся к цели attack-move
                if (!moveAbility.IsMoving())
                {
                    moveAbility.MoveTo(attackMoveTarget.Value);
                }
            }
            else
            {
                // Пришли в точку attack-move
                attackMoveTarget = null;
                targetPosition = null;
                hasMoveOrder = false;
                isAttackMoveMode = false;
                if (moveAbility != null)
                {
                    moveAbility.Stop();
                }
            }
            return;
        }

        // Автоатака — только если НЕТ приказов атаковать и НЕТ приказов двигаться
        if (!hasAttackOrder && !hasMoveOrder && !isAttackMoveMode)
        {
            CheckAutoAttack();
        }

        // Обычное движение
        if (targetPosition.HasValue && moveAbility != null && !attackMoveTarget.HasValue && !hasAttackOrder && !isAttackMoveMode)
        {
            if (Vector3.Distance(transform.position, targetPosition.Value) > 0.3f)
            {
                if (!moveAbility.IsMoving())
                {
                    moveAbility.MoveTo(targetPosition.Value);
                }
            }
            else
            {
                targetPosition = null;
                hasMoveOrder = false;
            }
        }
    }

    /// <summary>
    /// An enemy picked here becomes an attack order, so it is pursued and renewed exactly like a
    /// player-issued target.
    /// </summary>
    private void CheckAutoAttack()
    {
        // Не атакуем если уже сражаемся
        if (isAttacking) return;

        // Не атакуем если есть активный приказ атаковать
        if (hasAttackOrder) return;

        // Не атакуем если есть приказ двигаться
        if (hasMoveOrder) return;

        Entity nearestEnemy = FindNearestEnemy(autoAttackRange);

        if (nearestEnemy != null && nearestEnemy.isAlive)
        {
            attackTarget = nearestEnemy;
            isAttacking = true;
            hasAttackOrder = true;

            if (attackAbility != null)
            {
                attackAbility.Attack(nearestEnemy);
            }
        }
    }

    /// <summary>
    /// Starts with range as the best distance, so only units strictly closer count; e.g. with range
    /// 5 and enemies at 4 and 6 it returns the one at 4, and null when none is closer. Own team,
    /// team 0 and dead units are skipped.
    /// </summary>
    private Entity FindNearestEnemy(float range)
    {
        BaseUnit[] allUnits = FindObjectsOfType<BaseUnit>();
        Entity nearest = null;
        float nearestDist = range;

        foreach (BaseUnit unit in allUnits)
        {
            if (unit == null || unit == this) continue;
            if (unit.team == team) continue;
            if (unit.team == 0) continue; // Не атакуем захваченные объекты
            if (!unit.isAlive) continue;

            float dist = Vector3.Distance(transform.position, unit.transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = unit;
            }
        }

        return nearest;
    }

    /// <summary>
    /// Shows name, health and armor.
    /// </summary>
    public override string GetTooltipText()
    {
        return $"{entityName}\nHP: {currentHealth}/{maxHealth}\nБроня: {armor}";
    }
}
