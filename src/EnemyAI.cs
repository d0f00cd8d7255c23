/*
 * Drives the computer opponent, team 2, against the player's team 1. Every thinkingInterval
 * seconds, Think rebuilds the list of team-2 units and then works through its steps in order. It
 * records visible resource zones, trains a peasant and a soldier at the HumanBase when caps and
 * resources allow, and sends one idle peasant to gather or scout. It also launches an attack once
 * attackCooldown has passed. Attacks go to the nearest target visible to team 2, or else to the
 * last remembered enemy position, which is forgotten after memoryDuration. Every frame, AutoAttack
 * also sends idle soldiers against visible enemies within autoAttackRange.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EnemyAI : MonoBehaviour
{
    [Header("Ссылки")]
    public HumanBase humanBase;
    public GameObject workerPrefab;
    public GameObject soldierPrefab;

    [Header("Настройки ИИ")]
    public float thinkingInterval = 2f;
    private float thinkingTimer;
    public float attackCooldown = 10f;
    private float attackTimer;
    public int maxWorkers = 3;
    public int maxSoldiers = 5;
    public float autoAttackRange = 8f;
    public float memoryDuration = 15f;

    /// <summary>
    /// This list is rebuilt from scratch on every Think. RegisterUnit can add units between thinks,
    /// and entries may point to destroyed objects until the next rebuild.
    /// </summary>
    private List<BaseUnit> ownedUnits = new List<BaseUnit>();
    /// <summary>
    /// The list grows only with zones that team 2 has seen or that were registered by hand. Each
    /// scan prunes destroyed and empty zones from it.
    /// </summary>
    private List<ResourceZone> knownResourceZones = new List<ResourceZone>();
    private bool isInitialized = false;

    /// <summary>
    /// Holds the position of the last target attacked while visible. Together with memoryTimer, it
    /// lets soldiers keep pushing toward where the enemy was after it leaves sight.
    /// </summary>
    private Vector3? lastKnownEnemyPosition;
    private float memoryTimer = 0f;
    private Entity lastKnownTarget;

    private void Start()
    {
        if (humanBase == null)
            humanBase = FindObjectOfType<HumanBase>();

        if (humanBase == null)
        {
            Debug.LogError("[EnemyAI] HumanBase не найдена!");
            return;
        }

        // Without a HumanBase the AI never becomes initialized, so Update does nothing.
        isInitialized = true;
        Debug.Log("[EnemyAI] Инициализирован");
    }

    private void Update()
    {
        if (!isInitialized) return;

        thinkingTimer += Time.deltaTime;
        attackTimer += Time.deltaTime;

        // The memory timer runs only while a position is remembered. After memoryDuration seconds
        // (15 by default) without a new visible attack, both the position and the target are
        // cleared.
        if (lastKnownEnemyPosition.HasValue)
        {
            memoryTimer += Time.deltaTime;
            if (memoryTimer > memoryDuration)
            {
                lastKnownEnemyPosition = null;
                lastKnownTarget = null;
                memoryTimer = 0f;
            }
        }

        if (thinkingTimer >= thinkingInterval)
        {
            thinkingTimer = 0f;
            Think();
        }

        // AutoAttack runs every frame but uses the ownedUnits list from the most recent Think.
        AutoAttack();
    }

    private void Think()
    {
        // Units are refreshed first because every management step after it reads ownedUnits.
        UpdateOwnedUnits();
        ScanForResources();
        ManageWorkers();
        ManageSoldiers();
        ManageGathering();
        ManageAttack();
    }

    private void UpdateOwnedUnits()
    {
        ownedUnits.Clear();
        BaseUnit[] allUnits = FindObjectsOfType<BaseUnit>();
        foreach (var unit in allUnits)
        {
            if (unit != null && unit.team == 2)
                ownedUnits.Add(unit);
        }
    }

    private void ScanForResources()
    {
        ResourceZone[] allZones = FindObjectsOfType<ResourceZone>();
        foreach (var zone in allZones)
        {
            if (zone == null || !zone.HasResources) continue;
            // Only zones visible to team 2 through the fog are learned. With no FogOfWarRenderer,
            // the visibility check is false, so no zone is ever learned here.
            if (!IsResourceZoneVisible(zone)) continue;
            if (!knownResourceZones.Contains(zone))
            {
                knownResourceZones.Add(zone);
                Debug.Log($"[EnemyAI] 🗺️ НАЙДЕНА НОВАЯ ЗОНА: {zone.name} ({zone.zoneType})");
            }
        }
        knownResourceZones.RemoveAll(z => z == null || !z.HasResources);
    }

    private bool IsResourceZoneVisible(ResourceZone zone)
    {
        if (zone == null) return false;
        return FogOfWarRenderer.Instance != null && FogOfWarRenderer.Instance.IsPositionVisible(zone.transform.position, detectedByTeam: 2);
    }

    private void ManageWorkers()
    {
        int workerCount = 0;
        foreach (var unit in ownedUnits)
        {
            if (unit is HumanPeasant) workerCount++;
        }

        // Peasants cost 10 wood and 5 meat, and soldiers cost 20 wood and 10 meat, read from
        // GameManager. At most one unit of each kind is ordered per think.
        if (workerCount < maxWorkers &&
            humanBase != null &&
            GameManager.Instance != null &&
            GameManager.Instance.Wood >= 10 &&
            GameManager.Instance.Meat >= 5)
        {
            humanBase.SpawnWorker();
            Debug.Log($"[EnemyAI] Создан рабочий ({workerCount + 1}/{maxWorkers})");
        }
    }

    private void ManageSoldiers()
    {
        int soldierCount = 0;
        foreach (var unit in ownedUnits)
        {
            if (unit is HumanSoldier) soldierCount++;
        }

        if (soldierCount < maxSoldiers &&
            humanBase != null &&
            GameManager.Instance != null &&
            GameManager.Instance.Wood >= 20 &&
            GameManager.Instance.Meat >= 10)
        {
            humanBase.SpawnSoldier();
            Debug.Log($"[EnemyAI] Создан солдат ({soldierCount + 1}/{maxSoldiers})");
        }
    }

    private void ManageGathering()
    {
        var idleWorkers = new List<HumanPeasant>();
        foreach (var unit in ownedUnits)
        {
            if (unit is HumanPeasant peasant)
            {
                var gatherAbility = peasant.GetComponent<GatherAbility>();
                // A peasant counts as idle when it has a GatherAbility that is not gathering and
                // it carries no resources.
                if (gatherAbility != null && !gatherAbility.IsGathering && !peasant.HasResources())
                    idleWorkers.Add(peasant);
            }
        }

        if (idleWorkers.Count == 0) return;

        ResourceZone nearestZone = null;
        float nearestDistance = float.MaxValue;

        // Picks the zone with the closest zone-to-peasant distance over all idle peasants. For
        // example, zones 12 and 20 units from different peasants give the 12-unit zone. Only the
        // first idle peasant is sent there, and the others wait for later thinks.
        foreach (var zone in knownResourceZones)
        {
            if (zone == null || !zone.HasResources) continue;
            foreach (var worker in idleWorkers)
            {
                float dist = Vector3.Distance(worker.transform.position, zone.transform.position);
                if (dist < nearestDistance)
                {
                    nearestDistance = dist;
                    nearestZone = zone;
                }
            }
        }

        if (nearestZone != null && idleWorkers.Count > 0)
        {
            idleWorkers[0].GatherResource(nearestZone);
            Debug.Log($"[EnemyAI] Рабочий отправлен на сбор к {nearestZone.name}");
        }
        else if (idleWorkers.Count > 0 && knownResourceZones.Count == 0)
        {
            var worker = idleWorkers[0];
            Vector3 searchDir = Random.insideUnitCircle.normalized * 30f;
            Vector3 searchPos = humanBase.transform.position + new Vector3(searchDir.x, 0, searchDir.y);
            worker.MoveTo(searchPos);
            Debug.Log($"[EnemyAI] Рабочий отправлен на разведку (нет известных ресурсов)");
        }
    }

    private void ManageAttack()
    {
        // attackTimer counts up every frame and resets only when an order goes out. After a wait
        // with no targets, the next order can be issued on the very next think.
        if (attackTimer < attackCooldown) return;

        List<HumanSoldier> soldiers = GetSoldiers();
        if (soldiers.Count == 0) return;

        List<Entity> visibleTargets = GetVisibleEnemyTargets();

        if (visibleTargets.Count > 0)
        {
            Entity target = GetNearestTarget(visibleTargets);
            if (target != null)
            {
                // A visible target refreshes the memory and restarts memoryTimer, so the
                // remembered position always follows the latest visible attack.
                lastKnownEnemyPosition = target.transform.position;
                lastKnownTarget = target;
                memoryTimer = 0f;

                SendSoldiersToAttack(target);
                attackTimer = 0f;
                Debug.Log($"[EnemyAI] Атака на видимую цель: {target.name}");
                return;
            }
        }

        // With nothing visible, every soldier attack-moves to the remembered position instead of
        // chasing a specific entity.
        if (lastKnownEnemyPosition != null)
        {
            Debug.Log($"[EnemyAI] Нет видимых целей. Иду в последнюю известную позицию: {lastKnownEnemyPosition.Value}");
            foreach (var soldier in soldiers)
                soldier.SetAttackMove(lastKnownEnemyPosition.Value);
            attackTimer = 0f;
        }
        else
        {
            Debug.Log($"[EnemyAI] Нет целей для атаки. Ожидаю...");
        }
    }

    // Получение только видимых целей
    private List<Entity> GetVisibleEnemyTargets()
    {
        // Both branches collect a living Queen once, plus every living team-1 BaseUnit other than
        // that Queen. Both sort the result by distance from the HumanBase, so the first entry is
        // the one closest to the AI's base, not to its soldiers.
        var targets = new List<Entity>();

        // Если FogOfWarRenderer нет - возвращаем всех
        if (FogOfWarRenderer.Instance == null)
        {
            Queen queen = FindObjectOfType<Queen>();
            if (queen != null && queen.isAlive)
                targets.Add(queen);

            BaseUnit[] allUnits = FindObjectsOfType<BaseUnit>();
            foreach (var unit in allUnits)
            {
                if (unit != null && unit.isAlive && unit.team == 1 && unit != queen)
                    targets.Add(unit);
            }

            targets.Sort((a, b) =>
                Vector3.Distance(humanBase.transform.position, a.transform.position)
                    .CompareTo(Vector3.Distance(humanBase.transform.position, b.transform.position)));
            return targets;
        }

        // Проверяем видимость тумана войны
        Queen foundQueen = FindObjectOfType<Queen>();
        if (foundQueen != null && foundQueen.isAlive && IsTargetVisible(foundQueen))
        {
            targets.Add(foundQueen);
        }

        BaseUnit[] allUnits2 = FindObjectsOfType<BaseUnit>();
        foreach (var unit in allUnits2)
        {
            if (unit == null || !unit.isAlive || unit.team != 1 || unit == foundQueen)
                continue;

            // Проверяем видимость тумана войны команды 2 (враг)
            if (IsTargetVisible(unit))
            {
                targets.Add(unit);
            }
        }

        targets.Sort((a, b) =>
            Vector3.Distance(humanBase.transform.position, a.transform.position)
                .CompareTo(Vector3.Distance(humanBase.transform.position, b.transform.position)));

        return targets;
    }

    /// <summary>
    /// A UnitVisibilityController on the target decides on its own. Only without one is the fog
    /// record for team 2 consulted, and with no FogOfWarRenderer the answer is false.
    /// </summary>
    private bool IsTargetVisible(Entity target)
    {
        if (target == null) return false;

        // Проверяем UnitVisibilityController если есть
        UnitVisibilityController visController = target.GetComponent<UnitVisibilityController>();
        if (visController != null)
        {
            return visController.IsVisibleForTeam(2); // 2 = команда противника (враг)
        }

        // Fallback: проверяем запись разведки для команды 2 (враг)
        return FogOfWarRenderer.Instance != null &&
               FogOfWarRenderer.Instance.IsPositionVisible(target.transform.position, detectedByTeam: 2);
    }

    /// <summary>
    /// This relies on the list already being sorted by distance from the base, so it takes the
    /// first entry. An empty list gives null.
    /// </summary>
    private Entity GetNearestTarget(List<Entity> targets)
    {
        if (targets.Count == 0) return null;
        return targets[0];
    }

    private void SendSoldiersToAttack(Entity target)
    {
        // Soldiers are looked up again from ownedUnits, which gives the same set the caller just
        // checked.
        List<HumanSoldier> soldiers = GetSoldiers();
        if (soldiers.Count == 0)
            return;

        foreach (var soldier in soldiers)
        {
            soldier.AttackTarget(target);
        }

        Debug.Log($"[EnemyAI] {soldiers.Count} солдат атакуют {target.name}");
    }

    private List<HumanSoldier> GetSoldiers()
    {
        var soldiers = new List<HumanSoldier>();
        foreach (var unit in ownedUnits)
        {
            // Dead soldiers stay in ownedUnits until the next rebuild, so they are filtered out
            // here.
            if (unit is HumanSoldier soldier && soldier.isAlive)
                soldiers.Add(soldier);
        }
        return soldiers;
    }

    /// <summary>
    /// A soldier that is already attacking keeps its current target. Otherwise it engages the
    /// closest visible, living, non-team-2, non-neutral BaseUnit within autoAttackRange.
    /// </summary>
    private void AutoAttack()
    {
        foreach (var unit in ownedUnits)
        {
            if (!(unit is HumanSoldier soldier)) continue;
            if (soldier.IsAttacking()) continue;

            Entity nearestEnemy = FindNearestEnemy(soldier, autoAttackRange);
            // ТОЛЬКО если враг видим!
            if (nearestEnemy != null && nearestEnemy.isAlive && IsTargetVisible(nearestEnemy))
                soldier.AttackTarget(nearestEnemy);
        }
    }

    private Entity FindNearestEnemy(HumanSoldier soldier, float range)
    {
        BaseUnit[] allUnits = FindObjectsOfType<BaseUnit>();
        Entity nearest = null;
        // Starting the search at range means only units strictly closer than range qualify. With
        // the default of 8, a unit exactly 8.0 away is ignored.
        float nearestDist = range;

        foreach (var unit in allUnits)
        {
            if (unit == null || unit == soldier) continue;
            if (unit.team == 2 || unit.team == 0) continue; // Ignore own units and neutral
            if (!unit.isAlive) continue;
            if (!IsTargetVisible(unit)) continue;

            float dist = Vector3.Distance(soldier.transform.position, unit.transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = unit;
            }
        }

        return nearest;
    }

    /// <summary>
    /// Adds a team-2 unit without waiting for the next rebuild. Duplicates and units of other teams
    /// are ignored.
    /// </summary>
    public void RegisterUnit(BaseUnit unit)
    {
        if (unit != null && unit.team == 2 && !ownedUnits.Contains(unit))
        {
            ownedUnits.Add(unit);
            Debug.Log($"[EnemyAI] Зарегистрирован юнит: {unit.name}");
        }
    }

    /// <summary>
    /// Lets a zone become known without being seen. It is still dropped at the next scan once it
    /// runs out of resources.
    /// </summary>
    public void RegisterResourceZone(ResourceZone zone)
    {
        if (zone != null && !knownResourceZones.Contains(zone))
        {
            knownResourceZones.Add(zone);
            Debug.Log($"[EnemyAI] Ручная регистрация зоны: {zone.name}");
        }
    }
}
