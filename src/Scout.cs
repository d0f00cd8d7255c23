/*
 * Configures a scout in Awake: adds a MoveAbility at scoutSpeed, initializes and registers it in
 * abilities, then sets name, team and health.
 */
using UnityEngine;

public class Scout : BaseUnit
{
    [Header("Scout Settings")]
    public float scoutSpeed = 8f;
    
    [SerializeField] private MoveAbility scoutMoveAbility;
    
    protected override void Awake()
    {
        base.Awake();
        
        // AddComponent adds a new MoveAbility even if one already exists.
        scoutMoveAbility = gameObject.AddComponent<MoveAbility>();
        scoutMoveAbility.speed = scoutSpeed;
        scoutMoveAbility.Initialize(this);
        abilities.Add(scoutMoveAbility);
        
        entityName = "Разведчик";
        team = 1;
        maxHealth = 30;
    }
    
    public MoveAbility GetMoveAbility()
    {
        return scoutMoveAbility;
    }
}
