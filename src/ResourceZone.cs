/*
 * Models a gatherable patch whose stock workers draw from, refilling over time and shrinking and
 * fading as it empties. Start fills the stock and caches the renderer and scale. Update
 * regenerates, and trigger callbacks tell a worker's GatherAbility when it enters or leaves. That
 * ability later calls CollectResource, which deducts stock and credits GameManager. UpdateVisuals
 * stores the stock-based color and scale in currentColor and currentScale, and ApplyVisualState
 * either shows those or replaces them with a yellow, enlarged highlight while hovered or selected.
 */
using UnityEngine;

public class ResourceZone : MonoBehaviour, ITooltipProvider
{
    [Header("Тип зоны")]
    public ZoneType zoneType;
    
    /// <summary>
    /// Start overwrites this with maxAmount, so a value set in the inspector does not survive into
    /// play.
    /// </summary>
    public int currentAmount;
    [Header("Ресурсы")]
    public int maxAmount = 100;
    public int collectAmount = 1;
    
    [Header("Регенерация")]
    public bool enableRegen = true;
    public float regenDelay = 3f;
    public float regenRate = 1f;
    public int regenAmount = 1;
    
    [Header("Визуал")]
    public Color fullColor;
    public Color emptyColor = Color.gray;
    public bool autoColor = true;
    
    [Header("Размер зоны")]
    public float baseScale = 5f;
    public float minScale = 0.5f;
    /// <summary>
    /// Size changes only in increments of 1/steps of the full-to-empty range.
    /// </summary>
    public int steps = 10;
    
    [Header("Сбор")]
    public LayerMask collectorLayer = ~0;
    
    public enum ZoneType { Aphid, Meat, Tree, Stone }
    
    private Renderer rend;
    private Vector3 originalScale;
    private float regenTimer;
    private Color currentColor;
    private Vector3 currentScale;
    private bool isHovered;
    private bool isSelected;
    
    void Start()
    {
        currentAmount = maxAmount;
        rend = GetComponent<Renderer>();
        originalScale = transform.localScale;
        
        // When autoColor is on, this replaces any inspector fullColor, and it must run before
        // UpdateVisuals so the first tint uses the type's color.
        if (autoColor)
        {
            SetColorByType();
        }
        
        Collider col = GetComponent<Collider>();
        // As a trigger, workers pass through the patch and the OnTrigger callbacks fire instead of
        // physical collisions.
        if (col != null)
            col.isTrigger = true;
            
        UpdateVisuals();
    }
    
    void Update()
    {
        if (enableRegen && currentAmount < maxAmount)
        {
            // An empty patch adds nothing until regenDelay seconds have passed, then adds
            // regenAmount and waits another full delay before the next step; a patch that is not
            // empty adds regenAmount every second.
            if (currentAmount <= 0)
            {
                regenTimer += Time.deltaTime;
                if (regenTimer >= regenDelay)
                {
                    regenTimer = 0;
                    currentAmount = Mathf.Min(currentAmount + regenAmount, maxAmount);
                    UpdateVisuals();
                }
            }
            else
            {
                regenTimer += Time.deltaTime;
                if (regenTimer >= 1f)
                {
                    regenTimer = 0;
                    currentAmount = Mathf.Min(currentAmount + regenAmount, maxAmount);
                    UpdateVisuals();
                }
            }
        }
    }
    
    void OnTriggerEnter(Collider other)
    {
        // Tests the collider's layer bit in the mask, e.g. layer 8 checks bit 256, and ignores the
        // collider if that bit is clear.
        if ((collectorLayer.value & (1 << other.gameObject.layer)) == 0)
            return;
        
        Worker worker = other.GetComponent<Worker>();
        if (worker != null)
        {
            var gatherAbility = worker.GetComponent<GatherAbility>();
            if (gatherAbility != null)
            {
                // The zone passes itself so the ability can call CollectResource on it later.
                gatherAbility.OnZoneEnter(this);
            }
        }
    }
    
    void OnTriggerExit(Collider other)
    {
        if ((collectorLayer.value & (1 << other.gameObject.layer)) == 0)
            return;
        
        Worker worker = other.GetComponent<Worker>();
        if (worker != null)
        {
            var gatherAbility = worker.GetComponent<GatherAbility>();
            if (gatherAbility != null)
            {
                gatherAbility.OnZoneExit();
            }
        }
    }
    
    /// <summary>
    /// Returns the amount actually taken, capped by the stock: asking for 5 with 3 left returns 3
    /// and leaves 0. The stock is deducted even when no GameManager instance exists to receive it.
    /// </summary>
    public int CollectResource(int amount)
    {
        if (currentAmount <= 0)
            return 0;
        
        int toCollect = Mathf.Min(amount, currentAmount);
        currentAmount -= toCollect;
        UpdateVisuals();
        
        if (GameManager.Instance != null)
        {
            switch (zoneType)
            {
                case ZoneType.Aphid:
                    GameManager.Instance.AddResource(ResourceType.Nectar, toCollect);
                    break;
                case ZoneType.Meat:
                    GameManager.Instance.AddResource(ResourceType.Meat, toCollect);
                    break;
                case ZoneType.Tree:
                    GameManager.Instance.AddResource(ResourceType.Wood, toCollect);
                    break;
                case ZoneType.Stone:
                    GameManager.Instance.AddResource(ResourceType.Stone, toCollect);
                    break;
            }
        }
        
        if (currentAmount <= 0)
        {
            // Clears time built up in the per-second branch so the full regenDelay is counted from
            // the moment the patch empties.
            regenTimer = 0;
        }
        
        return toCollect;
    }
    
    void UpdateVisuals()
    {
        if (rend == null) return;
        
        if (autoColor)
        {
            float colorLerp = currentAmount > 0 ? (float)currentAmount / maxAmount : 0;
            currentColor = Color.Lerp(emptyColor, fullColor, colorLerp);
            if (!isHovered && !isSelected)
                rend.material.color = currentColor;
        }
        
        // Example with steps 10: 37/100 gives 0.37, 0.37/0.1 rounds to 4, stepped is 0.4, width
        // becomes 0.5 + 4.5*0.4 = 2.3 and height 0.58 of the original.
        float targetRatio = currentAmount > 0 ? (float)currentAmount / maxAmount : 0f;
        float stepSize = 1f / steps;
        float stepped = Mathf.Round(targetRatio / stepSize) * stepSize;
        stepped = Mathf.Clamp(stepped, 0f, 1f);
        
        // Width and depth use absolute minScale and baseScale rather than the starting scale,
        // while height stays relative to originalScale.y and never drops below 30% of it.
        currentScale = new Vector3(
            minScale + (baseScale - minScale) * stepped,
            originalScale.y * (0.3f + 0.7f * stepped),
            minScale + (baseScale - minScale) * stepped
        );
        
        // While highlighted, the new scale is only stored; ApplyVisualState applies it when the
        // highlight ends.
        if (!isHovered && !isSelected)
            transform.localScale = currentScale;
    }
    
    void SetColorByType()
    {
        switch (zoneType)
        {
            case ZoneType.Aphid:
                fullColor = new Color(0.5f, 0f, 0.5f);
                break;
            case ZoneType.Meat:
                fullColor = new Color(0.8f, 0.2f, 0.1f);
                break;
            case ZoneType.Tree:
                fullColor = new Color(0.1f, 0.5f, 0.1f);
                break;
            case ZoneType.Stone:
                fullColor = new Color(0.4f, 0.4f, 0.4f);
                break;
            default:
                fullColor = Color.white;
                break;
        }
    }
    
    public void SetHovered(bool hovered)
    {
        isHovered = hovered;
        ApplyVisualState();
    }
    
    public void SetSelected(bool selected)
    {
        isSelected = selected;
        ApplyVisualState();
    }
    
    void ApplyVisualState()
    {
        if (rend == null) return;
        
        // Selection wins over hover and enlarges slightly more, by 1.15 against 1.1.
        if (isSelected)
        {
            rend.material.color = Color.yellow;
            transform.localScale = currentScale * 1.15f;
        }
        else if (isHovered)
        {
            rend.material.color = Color.yellow;
            transform.localScale = currentScale * 1.1f;
        }
        else
        {
            // Restores the stored stock-based color and scale, so both must be kept current by
            // UpdateVisuals.
            rend.material.color = currentColor;
            transform.localScale = currentScale;
        }
    }
    
    public string GetTooltipText()
    {
        // Prints the enum name over the stock, e.g. "Tree" then "40/100".
        return $"{zoneType}\n{currentAmount}/{maxAmount}";
    }

    public bool HasResources => currentAmount > 0;
}
