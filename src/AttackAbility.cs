/*
 * Drives one unit's attack on a single Entity. Each frame it moves the unit to a ring around the
 * target whose radius is the target's size plus range, claims an angular slot on that ring so
 * several attackers spread out, then stops and strikes whenever the cooldown allows. Slots live in
 * a static per-target registry shared by every instance and are released when the target dies,
 * when the target changes, on StopAttack, or when the component is destroyed. Initialize must run
 * before the first Update, because the state machine reads the owning unit's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackAbility : Ability, IAttackAbility
{
    [Header("Атака")]
    public int damage = 10;
    public float range = 2f;
    public float cooldown = 1.5f;
    public float chaseRange = 20f;

    /// <summary>
    /// Starts at 0, so the first strike can happen once Time.time reaches cooldown, e.g. after 1.5
    /// seconds with the default.
    /// </summary>
    private float lastAttackTime;
    private Entity currentTarget;
    private IMovable movement;

    // Занятый сегмент на круге вокруг цели
    private float myAngle = -1f;
    /// <summary>
    /// Set by Attack; while true the target is kept after each hit instead of being dropped.
    /// </summary>
    private bool isForcedAttack = false;
    private bool hasAngle = false;

    // Глобальный реестр занятых углов
    private static Dictionary<Entity, List<float>> occupiedAngles = new Dictionary<Entity, List<float>>();

    void Awake()
    {
        abilityName = "Атака";
    }

    public override void Initialize(BaseUnit unit)
    {
        base.Initialize(unit);
        // Stays null if the unit has no IMovable component; every use below checks for that.
        movement = unit.GetComponent<IMovable>();
    }

    void OnDestroy()
    {
        // Frees this unit's slot so other attackers on the same target can take it.
        ReleaseAngle();
    }

    /// <summary>
    /// Removes myAngle from the current target's list and drops the list when it empties; does
    /// nothing when no slot is held.
    /// </summary>
    void ReleaseAngle()
    {
        // A destroyed target compares equal to null, yet its slot must still be released.
        if (!ReferenceEquals(currentTarget, null) && hasAngle)
        {
            if (occupiedAngles.ContainsKey(currentTarget))
            {
                occupiedAngles[currentTarget].Remove(myAngle);
                if (occupiedAngles[currentTarget].Count == 0)
                {
                    occupiedAngles.Remove(currentTarget);
                }
            }
            hasAngle = false;
            myAngle = -1f;
        }
    }

    void Update()
    {
        // An inactive ability skips the whole state machine but keeps its target and slot.
        if (!isActive) return;
        UpdateAbility();
    }

    /// <summary>
    /// The checks run in a fixed order: dead or missing target, unit standing inside a building,
    /// unit already on the ring with a slot, slot claiming, and finally approaching the ring point.
    /// </summary>
    public override void UpdateAbility()
    {
        // Цель умерла или исчезла — полный сброс
        if (currentTarget == null || !currentTarget.isAlive)
        {
            ReleaseAngle();
            currentTarget = null;
            isForcedAttack = false;
            return;
        }

        // Расстояние от юнита до центра цели
        float targetRadius = GetTargetRadius(currentTarget);
        // Center-to-center distance; e.g. a target with a sphere radius of 1 at scale 1 and range
        // 2 give optimalDist 3, so the unit stands 3 units from the target's center.
        float distToCenter = Vector3.Distance(unit.transform.position, currentTarget.transform.position);
        float optimalDist = targetRadius + range;

        // Юнит внутри здания — выходим НАРУЖУ
        if (currentTarget is Building && IsInsideBuilding(unit.transform.position, currentTarget))
        {
            Vector3 safePos = GetExitPosition(currentTarget);
            if (movement != null)
            {
                movement.MoveTo(safePos);
            }
            return;
        }

        // Уже в рубеже атаки — стоим и бьём
        if (hasAngle && Mathf.Abs(distToCenter - optimalDist) < 0.3f)
        {
            if (movement != null && movement.IsMoving())
            {
                movement.Stop();
            }

            if (Time.time >= lastAttackTime + cooldown)
            {
                lastAttackTime = Time.time;
                PerformAttack();
            }
            return;
        }

        // Назначаем персональный угол, если ещё нет
        if (!hasAngle && Mathf.Abs(distToCenter - optimalDist) < 0.5f)
        {
            myAngle = GetFreeAngle(currentTarget);
            hasAngle = true;
            RegisterAngle(currentTarget, myAngle);
        }

        // Вычисляем позицию на круге и семплируем NavMesh
        Vector3 desiredPos = GetPositionOnCircle(currentTarget, optimalDist);
        // Snaps the ring point to the NavMesh within 5 units; if nothing is found, the raw point
        // is used as it is.
        Vector3 approachPos = SampleNavMeshPosition(desiredPos);

        if (movement != null)
        {
            // Starts a new move when the unit is idle and otherwise only changes the destination
            // of the move already in progress.
            if (!movement.IsMoving())
            {
                movement.MoveTo(approachPos);
            }
            else
            {
                movement.UpdateDestination(approachPos);
            }
        }
    }

    /// <summary>
    /// Tries 12 candidate angles, 0, 30, …, 330, and returns the first one that lies at least 15
    /// degrees from every registered angle; e.g. with {0, 30} occupied it returns 60.
    /// </summary>
    float GetFreeAngle(Entity target)
    {
        float arcStep = 30f;
        int arcCount = Mathf.RoundToInt(360f / arcStep);

        List<float> occupied = new List<float>();
        if (occupiedAngles.ContainsKey(target))
        {
            occupied = occupiedAngles[target];
        }

        for (int i = 0; i < arcCount; i++)
        {
            float candidate = i * arcStep;
            bool angleOccupied = false;
            foreach (float existing in occupied)
            {
                if (Mathf.Abs(candidate - existing) < arcStep * 0.5f)
                {
                    angleOccupied = true;
                    break;
                }
            }
            if (!angleOccupied)
            {
                return candidate;
            }
        }

        // When all 12 candidates are taken, a random angle is returned and may overlap an existing
        // slot.
        return Random.Range(0f, 360f);
    }

    void RegisterAngle(Entity target, float angle)
    {
        if (!occupiedAngles.ContainsKey(target))
        {
            occupiedAngles[target] = new List<float>();
        }
        // Prevents the same angle value from being stored twice for one target.
        if (!occupiedAngles[target].Contains(angle))
        {
            occupiedAngles[target].Add(angle);
        }
    }

    Vector3 GetPositionOnCircle(Entity target, float radius)
    {
        Vector3 targetPos = target.transform.position;
        // Before a slot is held, the unit heads for the nearest point of the ring, on its own side.
        Vector3 unitPos = unit.transform.position;
        // Atan2(z, x) pairs with cos for x and sin for z below, so the angle and the direction
        // vector use the same convention.
        float angle = hasAngle ? myAngle * Mathf.Deg2Rad : Mathf.Atan2(unitPos.z - targetPos.z, unitPos.x - targetPos.x);
        Vector3 dir = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
        Vector3 surfacePoint = targetPos + dir * radius;
        // Height is forced to 0 before the point is handed to NavMesh sampling.
        surfacePoint.y = 0f;
        return surfacePoint;
    }

    /// <summary>
    /// Returns a point 1.5 units outside the building's radius, along the horizontal line from the
    /// center to the unit; a unit exactly at the center gets Vector3.forward, because normalizing a
    /// zero vector yields zero.
    /// </summary>
    Vector3 GetExitPosition(Entity building)
    {
        Vector3 center = building.transform.position;
        Vector3 unitPos = unit.transform.position;
        float radius = GetTargetRadius(building);

        Vector3 dir = unitPos - center;
        dir.y = 0;
        dir.Normalize();
        if (dir == Vector3.zero) dir = Vector3.forward;

        return center + dir * (radius + 1.5f);
    }

    bool IsInsideBuilding(Vector3 position, Entity building)
    {
        Collider col = building.GetComponent<Collider>();
        if (col == null) return false;

        // Collider.ClosestPoint returns the point itself when it lies inside the collider, so a
        // distance under 0.1 means inside or touching the surface.
        Vector3 closest = col.ClosestPoint(position);
        return Vector3.Distance(position, closest) < 0.1f;
    }

    /// <summary>
    /// Horizontal radius scaled by lossyScale.x only; a box uses half of its larger x or z size,
    /// and a missing or other collider type counts as 0.5.
    /// </summary>
    float GetTargetRadius(Entity target)
    {
        Collider col = target.GetComponent<Collider>();
        if (col != null)
        {
            if (col is SphereCollider sphere) return sphere.radius * target.transform.lossyScale.x;
            if (col is BoxCollider box) return Mathf.Max(box.size.x, box.size.z) * 0.5f * target.transform.lossyScale.x;
            if (col is CapsuleCollider cap) return cap.radius * target.transform.lossyScale.x;
        }
        return 0.5f;
    }

    Vector3 SampleNavMeshPosition(Vector3 position)
    {
        UnityEngine.AI.NavMeshHit hit;
        if (UnityEngine.AI.NavMesh.SamplePosition(position, out hit, 5f, UnityEngine.AI.NavMesh.AllAreas))
        {
            return hit.position;
        }
        return position;
    }

    void PerformAttack()
    {
        // Repeats the alive checks because the target may have died between the range check and
        // the strike.
        if (currentTarget == null) return;

        if (!currentTarget.isAlive)
        {
            currentTarget = null;
            return;
        }

        currentTarget.TakeDamage(damage);

        // Уведомляем юнита об уроне
        Soldier soldier = unit as Soldier;
        if (soldier != null)
        {
            soldier.OnDamageDealt();
        }
        else
        {
            HumanSoldier humanSoldier = unit as HumanSoldier;
            if (humanSoldier != null) humanSoldier.OnDamageDealt();
        }

        // Принудительная цель не сбрасывается — юнит продолжит атаковать
        if (!isForcedAttack)
        {
            // Clearing the target makes the next UpdateAbility take the reset branch and release
            // the slot.
            currentTarget = null;
        }

        Animator anim;
        if (unit.TryGetComponent<Animator>(out anim))
        {
            anim.SetTrigger("Attack");
        }
    }

    // === Ручная атака (правый клик по врагу) ===
    public void Attack(Entity target)
    {
        // Ignored while the ability is inactive or when the new target is missing or dead.
        if (!isActive || target == null || !target.isAlive) return;

        // Если уже атакуем не принудительно — не переключаемся
        if (currentTarget != null && currentTarget.isAlive && !isForcedAttack) return;

        // Must run before currentTarget is reassigned, since ReleaseAngle looks up the slot under
        // the old target.
        ReleaseAngle();
        currentTarget = target;
        isForcedAttack = true;
        hasAngle = false;
        myAngle = -1f;
    }

    public void StopAttack()
    {
        // Same order as in Attack: release under the old target, then clear it.
        ReleaseAngle();
        currentTarget = null;
        isForcedAttack = false;
    }

    public bool HasTarget => currentTarget != null && currentTarget.isAlive;
}
