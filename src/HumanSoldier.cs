using UnityEngine;

public class HumanSoldier : Soldier
{
    protected override void Awake()
    {
        base.Awake();
        entityName = "Солдат людей";
        team = 2;
        // Soldier.Awake has already added the VisionComponent, for team 1.
        GetComponent<VisionComponent>().team = 2;
    }
}
