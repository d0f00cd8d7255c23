/*
 * A gathering unit for team 1. Awake adds its MoveAbility and GatherAbility, copies this class's
 * settings into them, loads the corpse prefab, sets up fog components and subscribes to the
 * inventory-full event. Start takes the first Queen found, with no team check. When the inventory
 * fills, the worker walks to that Queen; Update hands over whatever it carries once it is within 3
 * units, and the delivery is booked entirely as nectar. The subscription is removed in OnDestroy.
 */
using UnityEngine;

public class Worker : BaseUnit
{
    private Queen queen;

    [Header("Настройки рабочего")]
    public int carryCapacity = 5;
    public float gatherRange = 2f;

    protected override void Awake()
    {
        moveAbility = gameObject.AddComponent<MoveAbility>();
        gatherAbility = gameObject.AddComponent<GatherAbility>();
        
        // Values are copied once here; editing these fields later does not update the abilities.
        moveAbility.speed = moveSpeed;
        gatherAbility.carryCapacity = carryCapacity;
        gatherAbility.gatherRange = gatherRange;

        abilities.Add(moveAbility);
        abilities.Add(gatherAbility);

        // Assigned before base.Awake, so the team is already 1 when that runs.
        team = 1;
        base.Awake();
        entityName = "Рабочий";

        corpsePrefab = Resources.Load<GameObject>("Corpse");
        if (corpsePrefab == null)
        {
            Debug.LogWarning("[Worker] Префаб трупа не найден!");
        }

        AddFogComponents();
        
        if (gatherAbility != null)
        {
            gatherAbility.OnInventoryFull += OnInventoryFull;
        }
    }

    void Start()
    {
        queen = FindObjectOfType<Queen>();
        
        if (queen == null)
        {
            Debug.LogWarning("[Worker] Королева не найдена!");
        }
    }

    void AddFogComponents()
    {
        VisionComponent vision = gameObject.GetComponent<VisionComponent>();
        if (vision == null)
        {
            vision = gameObject.AddComponent<VisionComponent>();
        }
        // Workers see 12 units and recheck their own visibility every 0.3 seconds, overriding both
        // components' defaults.
        vision.visionRadius = 12f;
        vision.team = 1;
        
        UnitVisibilityController visibility = gameObject.GetComponent<UnitVisibilityController>();
        if (visibility == null)
        {
            visibility = gameObject.AddComponent<UnitVisibilityController>();
        }
        visibility.team = 1;
        visibility.checkInterval = 0.3f;
    }

    void OnDestroy()
    {
        if (gatherAbility != null)
        {
            gatherAbility.OnInventoryFull -= OnInventoryFull;
        }
    }

    void OnInventoryFull()
    {
        // Walks back only when the queen is known and something is carried.
        if (queen != null && gatherAbility != null && gatherAbility.currentCarry > 0)
        {
            MoveToQueen();
        }
    }

    protected override void Update()
    {
        base.Update();

        if (queen != null && gatherAbility != null && gatherAbility.currentCarry > 0)
        {
            float distanceToQueen = Vector3.Distance(transform.position, queen.transform.position);
            // Delivery is triggered by distance alone, so a carrying worker passing within 3 units
            // of the queen unloads even mid-task.
            if (distanceToQueen < 3f)
            {
                DeliverResources();
            }
        }
    }

    /// <summary>
    /// Stops the current move first so the new destination replaces it.
    /// </summary>
    public void MoveToQueen()
    {
        if (queen == null)
        {
            Debug.LogWarning("[Worker] Королева не найдена!");
            return;
        }
        
        if (moveAbility != null)
        {
            moveAbility.Stop();
            moveAbility.MoveTo(queen.transform.position);
        }
    }

    public override void MoveTo(Vector3 target)
    {
        if (moveAbility != null)
        {
            moveAbility.Stop();
            moveAbility.MoveTo(target);
        }
    }

    public void GatherResource(ResourceZone zone)
    {
        if (gatherAbility == null)
            return;

        // Gathering starts before the worker reaches the zone; the move is only toward the zone's
        // center.
        gatherAbility.Gather(zone);
        
        if (moveAbility != null)
        {
            moveAbility.Stop();
            moveAbility.MoveTo(zone.transform.position);
        }
    }

    public void DeliverResources()
    {
        if (queen == null || gatherAbility == null)
            return;

        int carryAmount = gatherAbility.currentCarry;
        if (carryAmount <= 0)
            return;

        // The whole load goes into the first argument with the other three at zero; for example
        // carrying 5 calls DepositResources(5, 0, 0, 0).
        queen.DepositResources(carryAmount, 0, 0, 0);
        
        // Zeroing the carry makes the Update distance check false on the next frame, so one load
        // is delivered once.
        gatherAbility.currentCarry = 0;
        
        Debug.Log($"[Worker] Сдал ресурсы: {carryAmount} нектара");
    }

    public bool HasResources()
    {
        return gatherAbility != null && gatherAbility.currentCarry > 0;
    }

    public int GetCarryAmount()
    {
        return gatherAbility != null ? gatherAbility.currentCarry : 0;
    }

    public override string GetTooltipText()
    {
        int carry = gatherAbility != null ? gatherAbility.currentCarry : 0;
        // The capacity shown is this class's field, which the ability received only in Awake.
        return $"{entityName}\nHP: {currentHealth}/{maxHealth}\nИнвентарь: {carry}/{carryCapacity}";
    }
}
