/*
 * Base for buildings that own and spawn units. Update advances a timer and calls the OnSpawnTick
 * hook every spawnInterval seconds, and SpawnUnit places a prefab at a free spot near the
 * building, sets its team from faction, registers team-2 units with EnemyAI and counts them toward
 * the population. Resources are kept both in local fields and in GameManager; Start and
 * DepositResources feed the same amounts into both. Die kills every owned unit, checks whether
 * this building's loss ends the game, then destroys the object after a short delay.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Базовый класс для всех зданий с поддержкой производства юнитов.
/// </summary>
public abstract class BaseBuilding : Building
{
    [Header("Resource Storage")]
    // Ресурсы теперь хранятся в GameManager (единый источник)
    // Эти поля — только для быстрого доступа внутри здания
    public int storedNectar;
    public int storedMeat;
    public int storedWood;
    public int storedStone;

    [Header("Production")]
    public GameObject workerPrefab;
    public GameObject soldierPrefab;
    public GameObject scoutPrefab;
    /// <summary>
    /// Incremented by SpawnUnit; nothing in this class decreases it, so the cap of maxPopulation
    /// counts every unit spawned so far.
    /// </summary>
    public int currentPopulation = 0;

    [Header("Base Settings")]
    public FactionType faction = FactionType.Ants;
    public int maxPopulation = 20;
    public float spawnInterval = 5f;

    [Header("Spawn Settings")]
    public float spawnRadius = 3f;
    public int maxSpawnAttempts = 20;

    /// <summary>
    /// Filled by SpawnUnit and used by Die to kill the building's units.
    /// </summary>
    protected List<BaseUnit> ownedUnits = new List<BaseUnit>();
    protected float spawnTimer = 0f;

    /// <summary>
    /// Also works without a GameManager, in which case the initial amounts stay only in the local
    /// fields.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Update does nothing while isConstructed is false, so this enables spawning for buildings
        // placed in the scene.
        isConstructed = true;
        isBuilding = true;

        // Синхронизируем начальные ресурсы
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddNectar(storedNectar);
            GameManager.Instance.AddMeat(storedMeat);
            GameManager.Instance.AddWood(storedWood);
            GameManager.Instance.AddStone(storedStone);
            Debug.Log($"[BaseBuilding] {buildingName} синхронизирован с GameManager");
        }

        Debug.Log($"[BaseBuilding] Start: team = {team}, faction = {faction}");
    }

    protected virtual void Update()
    {
        if (!isConstructed || !isAlive) return;

        spawnTimer += Time.deltaTime;
        if (spawnTimer >= spawnInterval)
        {
            // The timer is reset rather than reduced, so overshoot is lost; e.g. with an interval
            // of 5, a frame at 5.03 drops the extra 0.03.
            spawnTimer = 0f;
            OnSpawnTick();
        }
    }

    /// <summary>
    /// Default does nothing; subclasses decide what, if anything, to spawn.
    /// </summary>
    protected virtual void OnSpawnTick() { }

    /// <summary>
    /// Picks a random angle and a distance between the building's radius plus 0.5 and that value
    /// plus spawnRadius; e.g. radius 1 and spawnRadius 3 give 1.5 to 4.5.
    /// </summary>
    protected Vector3 GetSpawnPosition()
    {
        float buildingRadius = GetBuildingRadius() + 0.5f;

        for (int i = 0; i < maxSpawnAttempts; i++)
        {
            float angle = Random.Range(0f, 360f);
            float distance = Random.Range(buildingRadius, buildingRadius + spawnRadius);
            Vector3 direction = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad) * distance, 0f, Mathf.Sin(angle * Mathf.Deg2Rad) * distance);
            Vector3 candidatePosition = transform.position + direction;

            if (IsPositionFree(candidatePosition))
            {
                return candidatePosition;
            }
        }

        // After maxSpawnAttempts failures, the point in front of the building is returned without
        // a free-space check.
        return transform.position + transform.forward * (GetBuildingRadius() + spawnRadius);
    }

    /// <summary>
    /// A 0.6 sphere counts as free when it contains only triggers, the building itself or units;
    /// units therefore never block a spawn point.
    /// </summary>
    protected bool IsPositionFree(Vector3 position)
    {
        Collider[] hits = Physics.OverlapSphere(position, 0.6f);
        foreach (Collider hit in hits)
        {
            if (hit.isTrigger) continue;
            if (hit.gameObject == gameObject) continue;
            if (hit.GetComponent<BaseUnit>() != null) continue;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same radius rule as AttackAbility's, but a building with no known collider type counts as 1.
    /// </summary>
    protected float GetBuildingRadius()
    {
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            if (col is SphereCollider sphere) return sphere.radius * transform.lossyScale.x;
            if (col is CapsuleCollider capsule) return capsule.radius * transform.lossyScale.x;
            if (col is BoxCollider box) return Mathf.Max(box.size.x, box.size.z) * 0.5f * transform.lossyScale.x;
        }
        return 1f;
    }

    /// <summary>
    /// Returns null, spawning nothing, when the prefab is null or the population is at its limit; a
    /// prefab without BaseUnit is instantiated and then destroyed. A null position means a random
    /// free spot is chosen.
    /// </summary>
    public virtual GameObject SpawnUnit(GameObject prefab, Vector3? position = null)
    {
        if (prefab == null)
        {
            Debug.LogError("[BaseBuilding] prefab = null!");
            return null;
        }

        if (currentPopulation >= maxPopulation)
        {
            Debug.Log($"{buildingName}: Достигнут лимит населения ({maxPopulation})");
            return null;
        }

        Vector3 spawnPosition = position ?? GetSpawnPosition();
        GameObject unitObj = Instantiate(prefab, spawnPosition, Quaternion.identity);

        BaseUnit unit = unitObj.GetComponent<BaseUnit>();
        if (unit != null)
        {
            // ВАЖНО: team = 1 для муравьев, team = 2 для людей
            if (faction == FactionType.Ants)
            {
                unit.team = 1;
            }
            else if (faction == FactionType.Humans)
            {
                unit.team = 2;
            }
            else
            {
                // Any other faction gets team 0, which Soldier's enemy search skips.
                unit.team = 0;
            }

            Debug.Log($"[BaseBuilding] Создан {unit.entityName} с team = {unit.team}");

            // Регистрируем юнит в EnemyAI
            EnemyAI enemyAI = FindObjectOfType<EnemyAI>();
            if (enemyAI != null && unit.team == 2)
            {
                enemyAI.RegisterUnit(unit);
            }

            // Only successfully spawned BaseUnits count toward population and get killed with the
            // building.
            ownedUnits.Add(unit);
            currentPopulation++;
            Debug.Log($"{buildingName} создал {unit.entityName}. Население: {currentPopulation}/{maxPopulation}, team = {unit.team}");
        }
        else
        {
            Debug.LogError($"[BaseBuilding] У префаба {prefab.name} нет компонента BaseUnit! Уничтожаем...");
            Destroy(unitObj);
            return null;
        }

        return unitObj;
    }

    public virtual GameObject SpawnWorker(Vector3? position = null) => SpawnUnit(workerPrefab, position);
    public virtual GameObject SpawnSoldier(Vector3? position = null) => SpawnUnit(soldierPrefab, position);
    public virtual GameObject SpawnScout(Vector3? position = null) => SpawnUnit(scoutPrefab, position);

    /// <summary>
    /// Every amount defaults to 0, so a caller can deposit just one resource; each amount is added
    /// both locally and to GameManager.
    /// </summary>
    public virtual void DepositResources(int nectar = 0, int meat = 0, int wood = 0, int stone = 0)
    {
        // Обновляем локальные поля
        storedNectar += nectar;
        storedMeat += meat;
        storedWood += wood;
        storedStone += stone;

        // Обновляем GameManager
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddNectar(nectar);
            GameManager.Instance.AddMeat(meat);
            GameManager.Instance.AddWood(wood);
            GameManager.Instance.AddStone(stone);
        }

        Debug.Log($"[{buildingName}] Получено: Нектар={nectar}, Мясо={meat}, Дерево={wood}, Камень={stone}");
    }

    public override void Die()
    {
        // Makes repeated calls do nothing, so owned units and defeat checks run at most once.
        if (!isAlive) return;
        isAlive = false;

        foreach (BaseUnit unit in ownedUnits)
        {
            // Null entries cover units already destroyed; dead ones are skipped so Die is not
            // called on them again.
            if (unit != null && unit.isAlive) unit.Die();
        }
        ownedUnits.Clear();

        Debug.Log($"{buildingName} уничтожена!");

        // Проверяем условия проигрыша
        CheckDefeat();

        // The 2-second delay keeps the object in the scene briefly after death.
        Destroy(gameObject, 2f);
    }

    // === УСЛОВИЯ ПРОИГРЫША/ПОБЕДЫ ===

    /// <summary>
    /// Проверка условий победы/поражения при уничтожении здания.
    /// </summary>
    private void CheckDefeat()
    {
        // Если уничтожена Королева — игрок проигрывает
        if (this is Queen && team == 1)
        {
            Debug.Log("💀 КОРОЛЕВА УНИЧТОЖЕНА! ИГРОК ПРОИГРАЛ!");
            GameOver(false);
            return;
        }

        // Если уничтожена база людей — игрок выигрывает
        if (this is HumanBase && team == 2)
        {
            Debug.Log("🏆 БАЗА ЛЮДЕЙ УНИЧТОЖЕНА! ИГРОК ПОБЕДИЛ!");
            GameOver(true);
            return;
        }
    }

    /// <summary>
    /// Показать экран победы/поражения.
    /// </summary>
    private void GameOver(bool playerWon)
    {
        // Передаём завершение игры в GameManager
        if (GameManager.Instance != null)
        {
            GameManager.Instance.GameOver(playerWon);
            return;
        }

        // Fallback: пауза без перезапуска
        Time.timeScale = 0f;
        Debug.Log(playerWon ? "🎉 ПОБЕДА!" : "💀 ПОРАЖЕНИЕ!");
    }

    /// <summary>
    /// Shows the local resource fields, which only hold this building's own amounts, not the
    /// GameManager totals.
    /// </summary>
    public override string GetSelectionInfo()
    {
        return $"{buildingName}\n" +
               $"HP: {currentHealth}/{maxHealth}\n" +
               $"Население: {currentPopulation}/{maxPopulation}\n" +
               $"Нектар: {storedNectar}\n" +
               $"Мясо: {storedMeat}\n" +
               $"Дерево: {storedWood}\n" +
               $"Камень: {storedStone}";
    }
}
