/*
 * Hides an object's renderers and colliders while the fog of war reports its position as not
 * visible for its team, checking every checkInterval seconds. Start collects the child renderers
 * and colliders and hides them all; Update then asks FogOfWarRenderer periodically and toggles
 * only when the result changes. With colliders off, raycasts such as the selector's hover and
 * click cannot reach the object. If FogOfWarRenderer.Instance is null at Start, the object stays
 * hidden. OnDestroy switches everything back on.
 */
using UnityEngine;

public class UnitVisibilityController : MonoBehaviour
{
    [Header("Настройки")]
    public int team = 1;
    public bool isBase = false;
    public float checkInterval = 0.5f;

    private Renderer[] renderers;
    private Collider[] colliders;
    private float timer;
    /// <summary>
    /// Starts false to match the hidden state set in Start, so the first visible check turns the
    /// object on.
    /// </summary>
    private bool wasVisible;
    private bool currentVisibility;
    private FogOfWarRenderer fogRenderer;

    void Start()
    {
        renderers = GetComponentsInChildren<Renderer>();
        colliders = GetComponentsInChildren<Collider>();
        fogRenderer = FogOfWarRenderer.Instance;
        
        SetVisibility(false);
        wasVisible = false;
        currentVisibility = false;
    }

    void Update()
    {
        if (fogRenderer == null)
            return;
        
        timer += Time.deltaTime;
        if (timer >= checkInterval)
        {
            timer = 0;
            CheckVisibility();
        }
    }

    void CheckVisibility()
    {
        bool shouldBeVisible = fogRenderer.IsPositionVisible(transform.position, team);
        
        if (shouldBeVisible != wasVisible)
        {
            wasVisible = shouldBeVisible;
            currentVisibility = shouldBeVisible;
            SetVisibility(shouldBeVisible);
        }
    }

    void SetVisibility(bool visible)
    {
        if (renderers != null)
        {
            foreach (Renderer r in renderers)
            {
                if (r != null) r.enabled = visible;
            }
        }
        
        if (colliders != null)
        {
            foreach (Collider c in colliders)
            {
                if (c != null) c.enabled = visible;
            }
        }
    }

    public bool IsVisible()
    {
        return true;
    }

    /// <summary>
    /// The owning team always sees its own object; other teams ask the fog renderer, and without
    /// one the answer is false.
    /// </summary>
    public bool IsVisibleForTeam(int requestingTeam)
    {
        if (requestingTeam == team)
            return true;
        
        if (fogRenderer != null)
            return fogRenderer.IsPositionVisible(transform.position, requestingTeam);
        
        return false;
    }

    /// <summary>
    /// Applies the current fog state at once instead of waiting for the next interval.
    /// </summary>
    public void ForceUpdate()
    {
        CheckVisibility();
    }

    void OnDestroy()
    {
        SetVisibility(true);
    }
}
