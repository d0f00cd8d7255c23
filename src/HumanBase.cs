/*
 * Human headquarters: on Start it sets its name and faction and gives itself a VisionComponent of
 * radius 25 on its own team.
 */
using UnityEngine;

public class HumanBase : BaseBuilding
{
    protected override void Start()
    {
        base.Start();
        buildingName = "База людей";
        faction = FactionType.Humans;

        VisionComponent vision = gameObject.GetComponent<VisionComponent>();
        if (vision == null)
        {
            vision = gameObject.AddComponent<VisionComponent>();
        }
        vision.visionRadius = 25f;
        vision.team = team;

        Debug.Log($"[HumanBase] Start: team = {team}, faction = {faction}");
    }
}
