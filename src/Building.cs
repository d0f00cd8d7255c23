/*
 * Base class for buildings that tracks health, a constructed flag and a color highlight on the
 * object's Renderer. Start records the renderer's starting color and marks the entity as a living
 * building. Damage flashes the material red for 0.1 seconds, and selection turns it yellow until
 * deselected. Reaching zero health marks the building dead and destroys the object after 2
 * seconds.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Базовый абстрактный класс для всех зданий
/// </summary>
public abstract class Building : Entity, ISelectable, IHoverable
{
    [Header("Building")]
    public string buildingName;
    public bool isConstructed = false;

    public int maxHealth = 200;
    public float constructionTime = 10f;

    protected int currentHealth;
    protected Renderer buildingRenderer;
    protected Color originalColor;
    private bool isSelected;

    /// <summary>
    /// Health and flags are set in Start rather than Awake, so a subclass that overrides Start has
    /// to call base.Start, or currentHealth stays 0.
    /// </summary>
    protected virtual void Start()
    {
        currentHealth = maxHealth;
        buildingRenderer = GetComponent<Renderer>();
        if (buildingRenderer != null)
        {
            // In Unity, reading renderer.material gives this object its own material instance, so
            // the color changes here affect only this building.
            originalColor = buildingRenderer.material.color;
        }
        entityName = buildingName;
        isBuilding = true;
        isAlive = true;
    }

    public virtual void Construct()
    {
        isConstructed = true;
        Debug.Log($"{buildingName} построен!");
    }

    public override void TakeDamage(int damage)
    {
        if (!isAlive) return;

        // Buildings take the full damage with no armor reduction or minimum of 1, unlike BaseUnit.
        currentHealth -= damage;
        Debug.Log($"{buildingName} получил {damage} урона (осталось {currentHealth} HP)");

        if (buildingRenderer != null)
        {
            // Every hit starts its own flash coroutine, and each one restores the color when its
            // own 0.1 seconds end.
            StartCoroutine(FlashDamage());
        }

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private IEnumerator FlashDamage()
    {
        if (buildingRenderer == null) yield break;

        buildingRenderer.material.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        // A selected building goes back to its selection highlight.
        buildingRenderer.material.color = isSelected ? Color.yellow : originalColor;
    }

    public override void Die()
    {
        if (!isAlive) return;

        isAlive = false;
        Debug.Log($"{buildingName} разрушен!");
        // Unlike BaseUnit, a building stays active and visible during its 2-second destruction
        // delay and leaves no corpse.
        Destroy(gameObject, 2f);
    }

    public virtual void OnSelect()
    {
        isSelected = true;
        if (buildingRenderer != null)
        {
            buildingRenderer.material.color = Color.yellow;
        }
    }

    public virtual void OnDeselect()
    {
        isSelected = false;
        if (buildingRenderer != null)
        {
            buildingRenderer.material.color = originalColor;
        }
    }

    /// <summary>
    /// Получить строку с информацией о здании для отображения в UI
    /// </summary>
    public virtual string GetSelectionInfo()
    {
        return $"{buildingName}\nHP: {currentHealth}/{maxHealth}\nСтатус: {(isConstructed ? "Построено" : "Строится")}";
    }

    /// <summary>
    /// Получить базовый tooltip для здания, если у здания еще не задан кастомный
    /// </summary>
    public virtual string GetTooltipText()
    {
        return $"{buildingName}\nHP: {currentHealth}/{maxHealth}";
    }

    public virtual void OnHoverEnter()
    {
    }

    public virtual void OnHoverExit()
    {
    }
}
