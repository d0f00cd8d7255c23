using UnityEngine;

/// <summary>
/// Takes collectAmount from the ordered zone about once a second while the unit is within
/// gatherRange of it or inside its trigger; stops when the carry is full or the zone is empty.
/// </summary>
public class GatherAbility : Ability
{
    [Header("Сбор")]
    public int carryCapacity = 5;
    public float gatherRange = 2f;
    public int currentCarry;

    public event System.Action OnInventoryFull;

    private ResourceZone targetZone;
    private ResourceZone zoneInside;
    private float gatherTimer;

    public bool IsGathering => targetZone != null;

    public void Gather(ResourceZone zone)
    {
        targetZone = zone;
        gatherTimer = 0f;
    }

    public void OnZoneEnter(ResourceZone zone)
    {
        zoneInside = zone;
    }

    public void OnZoneExit()
    {
        zoneInside = null;
    }

    // A corpse is a trigger, so the unit walks into it and collects it.
    void OnTriggerEnter(Collider other)
    {
        Corpse corpse = other.GetComponent<Corpse>();
        if (corpse != null)
        {
            corpse.Collect();
        }
    }

    public override void UpdateAbility()
    {
        if (!IsGathering) return;
        if (zoneInside != targetZone && Vector3.Distance(transform.position, targetZone.transform.position) > gatherRange) return;

        gatherTimer += Time.deltaTime;
        if (gatherTimer < 1f) return;
        gatherTimer = 0f;

        int collected = targetZone.CollectResource(Mathf.Min(targetZone.collectAmount, carryCapacity - currentCarry));
        currentCarry += collected;

        if (currentCarry >= carryCapacity)
        {
            targetZone = null;
            Debug.Log($"[GatherAbility] Инвентарь полон: {currentCarry}/{carryCapacity}");
            OnInventoryFull?.Invoke();
        }
        else if (collected == 0)
        {
            // The zone is empty.
            targetZone = null;
        }
    }
}
