/*
 * A human worker that gathers from a zone and brings the load home. Awake adds movement and
 * gathering, copies the carry settings into GatherAbility and subscribes to its full-inventory
 * event. Start finds the HumanBase; a full inventory walks the unit there, and Update unloads the
 * load within 3 units. The unit sees for team 2 and is hidden in team 1's fog.
 */
using UnityEngine;

/// <summary>
/// Human worker that gathers and, once within 3 units of the HumanBase, hands its load in as wood.
/// </summary>
public class HumanPeasant : BaseUnit
{
    private HumanBase humanBase;

    [Header("Настройки крестьянина")]
    public int carryCapacity = 5;
    public float gatherRange = 2f;

    protected override void Awake()
    {
        // Abilities are added before base.Awake, as Worker does.
        moveAbility = gameObject.AddComponent<MoveAbility>();
        gatherAbility = gameObject.AddComponent<GatherAbility>();
        // These values are copied once, in Awake; later changes to carryCapacity or gatherRange do
        // not reach the ability.
        gatherAbility.carryCapacity = carryCapacity;
        gatherAbility.gatherRange = gatherRange;

        abilities.Add(moveAbility);
        abilities.Add(gatherAbility);

        team = 2;
        base.Awake();
        entityName = "Крестьянин";

        corpsePrefab = Resources.Load<GameObject>("Corpse");
        if (corpsePrefab == null)
        {
            Debug.LogWarning("[HumanPeasant] Префаб трупа не найден!");
        }

        VisionComponent vision = gameObject.GetComponent<VisionComponent>();
        if (vision == null)
        {
            vision = gameObject.AddComponent<VisionComponent>();
        }
        vision.visionRadius = 12f;
        vision.team = 2;

        // Hidden in the player's fog, as Worker's set-up adds it.
        UnitVisibilityController visibility = gameObject.GetComponent<UnitVisibilityController>();
        if (visibility == null)
        {
            visibility = gameObject.AddComponent<UnitVisibilityController>();
        }
        visibility.team = 1;
        visibility.checkInterval = 0.3f;

        gatherAbility.OnInventoryFull += OnInventoryFull;
    }

    void Start()
    {
        // Only the first HumanBase found is used; with none, a full peasant stays where it is and
        // never unloads.
        humanBase = FindObjectOfType<HumanBase>();

        if (humanBase == null)
        {
            Debug.LogWarning("[HumanPeasant] База людей не найдена!");
        }
    }

    void OnInventoryFull()
    {
        if (humanBase != null)
        {
            MoveTo(humanBase.transform.position);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (humanBase != null && HasResources() && Vector3.Distance(transform.position, humanBase.transform.position) < 3f)
        {
            int carryAmount = gatherAbility.currentCarry;
            // The whole load goes in as the third argument, logged as wood, whatever zone it came
            // from: a load of 5 from a Stone zone deposits (0, 0, 5, 0).
            humanBase.DepositResources(0, 0, carryAmount, 0);
            gatherAbility.currentCarry = 0;
            Debug.Log($"[HumanPeasant] Сдал ресурсы: {carryAmount} дерева");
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

        gatherAbility.Gather(zone);
        MoveTo(zone.transform.position);
    }

    public bool HasResources()
    {
        return gatherAbility != null && gatherAbility.currentCarry > 0;
    }
}
