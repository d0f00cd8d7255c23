using UnityEngine;

public abstract class Entity : MonoBehaviour
{
    // Уникальный идентификатор сущности
    public int entityId;

    // Имя/тип сущности
    public string entityName;

    // 0 = Player, 1 = Bot
    public int team;

    // Признак строения
    public bool isBuilding;

    // Признак жив ли юнит
    public bool isAlive = true;

    protected virtual void Awake()
    {
        // With AddComponent, this runs before the caller assigns fields, so team logs as 0.
        Debug.Log($"[Entity] Awake на {gameObject.name}: team = {team}");
    }

    /// <summary>
    /// Kinds that don't override this ignore damage.
    /// </summary>
    public virtual void TakeDamage(int damage)
    {
        // Потомки реализуют уменьшение здоровья юнита
    }

    public virtual void Die()
    {
        // Потомки обрабатывают смерть юнита
    }
}
