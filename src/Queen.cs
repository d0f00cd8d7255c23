/*
 * Defines the ant queen building: Start sets its stats and team, attaches vision and visibility
 * components, and larvae then accumulate over time while it is constructed and alive. Each
 * successful spawn spends one larva, uses one slot of population capacity and records the unit in
 * ownedUnits. Death kills each living owned unit, asks GameManager to check for defeat, and
 * destroys the object after a delay. GetSelectionInfo builds the multi-line status text.
 */
using UnityEngine;

public class Queen : BaseBuilding
{
    [Header("Queen Settings")]
    public int eggProductionRate = 1;
    public float baseVisionRadius = 25f;
    
    // Система личинок
    private int larvaeCount = 0;
    /// <summary>
    /// Cap on stored larvae; at the cap production adds nothing, but the timer keeps cycling.
    /// </summary>
    private int maxLarvae = 10;
    public float larvaeProductionInterval = 5f; // Секунд на производство 1 личинки
    private float larvaeProductionTimer = 0f;
    
    protected override void Start()
    {
        // These fields are assigned after base.Start, so the values below are the ones that remain
        // even if base.Start sets them too.
        base.Start();
        buildingName = "Королева";
        faction = FactionType.Ants;
        team = 1;
        maxHealth = 300;
        maxPopulation = 30;
        
        AddFogComponents();
            
        Debug.Log($"[Queen] Start: team = {team}, faction = {faction}");
    }
    
    private void AddFogComponents()
    {
        // Reuses a VisionComponent already on the object and adds one only if missing, so repeated
        // calls don't stack duplicates.
        VisionComponent vision = gameObject.GetComponent<VisionComponent>();
        if (vision == null)
        {
            vision = gameObject.AddComponent<VisionComponent>();
        }
        vision.visionRadius = baseVisionRadius;
        // Team 1 matches the team assigned in Start.
        vision.team = 1;
        
        UnitVisibilityController controller = gameObject.GetComponent<UnitVisibilityController>();
        if (controller == null)
        {
            controller = gameObject.AddComponent<UnitVisibilityController>();
        }
        controller.team = 1;
        controller.isBase = false;
        controller.checkInterval = 0.5f;
    }
    
    protected override void Update()
    {
        base.Update();

        // Производство личинок (только для королевы)
        if (isConstructed && isAlive)
        {
            larvaeProductionTimer += Time.deltaTime;

            if (larvaeProductionTimer >= larvaeProductionInterval)
            {
                // The timer resets to zero rather than subtracting the interval, so time past the
                // interval is dropped: with an interval of 5 and 0.4 s frames, a larva arrives at
                // 5.2 s and the next cycle starts from 0.
                larvaeProductionTimer = 0f;

                // At the cap the timer still resets, so after larvae are spent the next one can
                // take up to a full interval.
                if (larvaeCount < maxLarvae)
                {
                    larvaeCount++;
                    Debug.Log($"[Queen] Произведена личинка! ({larvaeCount}/{maxLarvae})");
                }
            }
        }
    }

    // Получение текущего количества личинок
    public int GetLarvaeCount()
    {
        return larvaeCount;
    }
    
    // Проверка наличия личинок
    public bool HasLarvae()
    {
        return larvaeCount > 0;
    }
    
    // Трата личинок
    public bool SpendLarvae(int amount)
    {
        // All-or-nothing: with 3 larvae, SpendLarvae(5) returns false and leaves 3.
        if (larvaeCount >= amount)
        {
            larvaeCount -= amount;
            return true;
        }
        return false;
    }
    
    public override GameObject SpawnUnit(GameObject prefab, Vector3? position = null)
    {
        // Larvae are checked before population, and nothing is spent unless both checks pass.
        if (!HasLarvae())
        {
            Debug.Log($"[Queen] Нет личинок для спавна!");
            return null;
        }
        
        if (currentPopulation >= maxPopulation)
        {
            Debug.Log($"{buildingName}: Достигнут лимит населения ({maxPopulation})");
            return null;
        }

        // Тратим личинку
        SpendLarvae(1);

        // An explicit position takes precedence over GetSpawnPosition.
        Vector3 spawnPos = position ?? GetSpawnPosition();
        GameObject unitObj = Instantiate(prefab, spawnPos, Quaternion.identity);
        BaseUnit unit = unitObj.GetComponent<BaseUnit>();
        
        if (unit != null)
        {
            // The unit is put on team 1 and counted toward population only once it is confirmed to
            // have a BaseUnit.
            unit.team = 1;
            ownedUnits.Add(unit);
            currentPopulation++;

            Debug.Log($"{buildingName} создал {unit.entityName}. Население: {currentPopulation}/{maxPopulation}");
        }
        else
        {
            Debug.LogError($"[Queen] У префаба {prefab.name} нет компонента BaseUnit!");
            // A prefab without BaseUnit is removed again and the caller gets null.
            Destroy(unitObj);
            return null;
        }
        
        return unitObj;
    }

    public override void Die()
    {
        // The isAlive guard makes repeated Die calls do nothing, so owned units are not killed
        // twice and defeat is not rechecked.
        if (!isAlive)
            return;
        
        isAlive = false;
        
        foreach (BaseUnit unit in ownedUnits)
        {
            if (unit != null && unit.isAlive)
            {
                unit.Die();
            }
        }
        // Clearing happens after the loop because changing a List during foreach throws.
        ownedUnits.Clear();
        
        Debug.Log($"{buildingName} уничтожена!");
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.CheckDefeat();
        }
        
        // The object lingers for 2 seconds with isAlive already false.
        Destroy(gameObject, 2f);
    }
    
    public override string GetSelectionInfo()
    {
        return $"{buildingName}\n" +
               $"HP: {currentHealth}/{maxHealth}\n" +
               $"Население: {currentPopulation}/{maxPopulation}\n" +
               $"Личинки: {larvaeCount}/{maxLarvae}\n" +
               $"Нектар: {storedNectar}\n" +
               $"Мясо: {storedMeat}\n" +
               $"Дерево: {storedWood}\n" +
               $"Камень: {storedStone}";
    }
}
