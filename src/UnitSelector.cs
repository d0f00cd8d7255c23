/*
 * Handles mouse selection of the player's units and hover tooltips. Each frame UpdateHover
 * raycasts under the cursor; a left press records a start point, a drag past 10 pixels becomes a
 * box selection, and the release selects by box or by single click before raising
 * OnSelectionChanged. Selected units get an Outline component and an ISelectable.OnSelect call;
 * deselection destroys the outline and calls OnDeselect. Holding Left Shift adds to the selection
 * instead of replacing it. OnGUI draws the drag rectangle from two 1x1 textures made in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitSelector : MonoBehaviour
{
    /// <summary>
    /// Copied into each Outline when a unit is selected; changes apply to later selections only.
    /// </summary>
    [Header("Выделение")]
    public Color highlightColor = Color.yellow;
    public float highlightWidth = 5f;

    /// <summary>
    /// Baked into textures in Start, so changing these at runtime does not recolor the box.
    /// </summary>
    [Header("Рамка")]
    public Color boxColor = new Color(0f, 1f, 0f, 0.2f);
    public Color borderColor = Color.green;
    public float borderWidth = 2f;
    /// <summary>
    /// Raw Input.mousePosition values, bottom-left origin; a zero value means no drag is recorded.
    /// </summary>
    private Vector3 startMousePos;
    private Vector3 endMousePos;
    private bool isDragging;
    private bool isSelecting;
    private bool isProcessing;
    /// <summary>
    /// Destroyed units can linger here until GetSelectedUnits prunes them.
    /// </summary>
    private List<GameObject> selectedUnits = new List<GameObject>();
    private Texture2D boxTexture;
    private Texture2D borderTexture;
    private Camera mainCamera;
    private GameObject hoveredObject;

    /// <summary>
    /// Only units whose team matches this value can be selected.
    /// </summary>
    public int playerTeam = 1;
    /// <summary>
    /// Receives the live selectedUnits list, not a copy, so later selection changes show up in it.
    /// </summary>
    public System.Action<List<GameObject>> OnSelectionChanged;

    void Start()
    {
        mainCamera = Camera.main;
        
        if (mainCamera == null)
        {
            Debug.LogError("[UnitSelector] Main Camera not found!");
            return;
        }
        
        // Adds the EventSystems physics raycaster so pointer events reach 3D colliders through
        // this camera.
        if (mainCamera.GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>() == null)
        {
            mainCamera.gameObject.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>();
        }
        
        // A 1x1 texture is stretched by GUI.DrawTexture to any rectangle, so one pixel of color is
        // enough.
        boxTexture = new Texture2D(1, 1);
        boxTexture.SetPixel(0, 0, boxColor);
        boxTexture.Apply();

        borderTexture = new Texture2D(1, 1);
        borderTexture.SetPixel(0, 0, borderColor);
        borderTexture.Apply();
    }

    void OnDestroy()
    {
        // Runtime-created textures are not freed with the component, so they are destroyed
        // explicitly.
        Destroy(boxTexture);
        Destroy(borderTexture);
    }

    void Update()
    {
        UpdateHover();

        // Hover updates run even while a release is being handled.
        if (isProcessing) return;
        
        if (Input.GetMouseButtonDown(0))
        {
            startMousePos = Input.mousePosition;
            endMousePos = Input.mousePosition;
            isDragging = true;
            isSelecting = false;
        }

        if (Input.GetMouseButton(0) && isDragging)
        {
            endMousePos = Input.mousePosition;

            // Screen-space pixels; for example a press at (100,100) released at (106,108) is
            // exactly 10 pixels away, which is not greater than 10, so it counts as a click.
            if (Vector3.Distance(startMousePos, endMousePos) > 10f)
            {
                isSelecting = true;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            isProcessing = true;
            isDragging = false;

            if (isSelecting)
            {
                SelectUnitsInBox();
            }
            else
            {
                SelectSingleUnitAtMouse();
            }

            isSelecting = false;
            startMousePos = Vector3.zero;
            endMousePos = Vector3.zero;
            isProcessing = false;
            
            // Fires on every release, even when the selection did not change.
            OnSelectionChanged?.Invoke(selectedUnits);
        }
    }
    
    /// <summary>
    /// Tracks the object under the mouse; when it changes, the old one gets its hover exit and the
    /// tooltip hides, and the new one gets its hover enter and, if it provides one, the tooltip.
    /// </summary>
    void UpdateHover()
    {
        if (mainCamera == null) return;

        RaycastHit hit;
        // Misses, or hits beyond 100 units, count as hovering nothing.
        GameObject hovered = Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, 100f) ? hit.collider.gameObject : null;
        if (hovered == hoveredObject) return;

        if (hoveredObject != null)
        {
            hoveredObject.GetComponent<IHoverable>()?.OnHoverExit();
            hoveredObject.GetComponent<ResourceZone>()?.SetHovered(false);
        }
        // Hidden on every change of hovered object, so a tooltip never outlives its object.
        if (Tooltip.Instance != null) Tooltip.Instance.Hide();

        hoveredObject = hovered;
        if (hovered == null) return;

        hovered.GetComponent<IHoverable>()?.OnHoverEnter();
        hovered.GetComponent<ResourceZone>()?.SetHovered(true);
        ITooltipProvider provider = hovered.GetComponent<ITooltipProvider>();
        if (provider != null && Tooltip.Instance != null)
            Tooltip.Instance.Show(provider.GetTooltipText(), hovered);
    }

    /// <summary>
    /// Clicking an already selected own unit leaves the whole selection as it is, even without
    /// Shift; clicking empty ground or a non-player unit clears it unless Shift is held.
    /// </summary>
    void SelectSingleUnitAtMouse()
    {
        if (mainCamera == null) return;

        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 100f))
        {
            if (hit.collider == null || hit.collider.gameObject == null)
            {
                return;
            }

            BaseUnit unit = hit.collider.GetComponent<BaseUnit>();
            if (unit != null && unit.team == playerTeam)
            {
                if (selectedUnits.Contains(unit.gameObject))
                {
                    return;
                }
                
                SelectSingleUnit(unit.gameObject);
                return;
            }
        }

        if (!Input.GetKey(KeyCode.LeftShift))
        {
            ClearSelection();
        }
    }

    /// <summary>
    /// Without Shift the previous selection is cleared first, so a plain click leaves only this
    /// unit selected.
    /// </summary>
    void SelectSingleUnit(GameObject unit)
    {
        if (unit == null) return;
        
        if (selectedUnits.Contains(unit))
        {
            return;
        }
        
        if (!Input.GetKey(KeyCode.LeftShift))
        {
            ClearSelection();
        }
        
        selectedUnits.Add(unit);
        AddOutline(unit);

        ISelectable selectable = unit.GetComponent<ISelectable>();
        if (selectable != null)
        {
            selectable.OnSelect();
        }
    }

    /// <summary>
    /// Mouse and unit positions are both flipped to a top-left origin with Screen.height - y, so
    /// they are compared in the same space. Only each unit's pivot point is tested against the box.
    /// </summary>
    void SelectUnitsInBox()
    {
        if (mainCamera == null) return;
        
        // A zero start or end means no drag was recorded, so nothing is selected.
        if (startMousePos == Vector3.zero || endMousePos == Vector3.zero)
            return;
        
        BaseUnit[] allUnits = FindObjectsOfType<BaseUnit>();
        List<GameObject> boxSelectedUnits = new List<GameObject>();

        Vector2 min = new Vector2(Mathf.Min(startMousePos.x, endMousePos.x), 
                                  Mathf.Min(Screen.height - startMousePos.y, Screen.height - endMousePos.y));
        Vector2 max = new Vector2(Mathf.Max(startMousePos.x, endMousePos.x), 
                                  Mathf.Max(Screen.height - startMousePos.y, Screen.height - endMousePos.y));

        foreach (BaseUnit unit in allUnits)
        {
            if (unit == null) continue;
            if (unit.team != playerTeam) continue;

            Vector3 screenPos = mainCamera.WorldToScreenPoint(unit.transform.position);
            Vector2 unitScreenPos = new Vector2(screenPos.x, Screen.height - screenPos.y);

            if (unitScreenPos.x >= min.x && unitScreenPos.x <= max.x &&
                unitScreenPos.y >= min.y && unitScreenPos.y <= max.y)
            {
                boxSelectedUnits.Add(unit.gameObject);
            }
        }

        // An empty box changes nothing, so a drag over empty ground keeps the current selection
        // even without Shift.
        if (boxSelectedUnits.Count > 0)
        {
            if (!Input.GetKey(KeyCode.LeftShift))
            {
                if (selectedUnits.Count > 0)
                {
                    // Units to drop are gathered first because removing from selectedUnits while
                    // iterating it would throw.
                    List<GameObject> unitsToDeselect = new List<GameObject>();
                    foreach (GameObject unit in selectedUnits)
                    {
                        if (unit != null && !boxSelectedUnits.Contains(unit))
                        {
                            unitsToDeselect.Add(unit);
                        }
                    }

                    foreach (GameObject unit in unitsToDeselect)
                    {
                        if (unit != null)
                        {
                            RemoveOutline(unit);
                            ISelectable selectable = unit.GetComponent<ISelectable>();
                            if (selectable != null) selectable.OnDeselect();
                            selectedUnits.Remove(unit);
                        }
                    }
                }
            }
            
            // Units already selected and inside the box are skipped, so they do not get OnSelect a
            // second time.
            foreach (GameObject unit in boxSelectedUnits)
            {
                if (unit != null && !selectedUnits.Contains(unit))
                {
                    selectedUnits.Add(unit);
                    AddOutline(unit);

                    ISelectable selectable = unit.GetComponent<ISelectable>();
                    if (selectable != null)
                    {
                        selectable.OnSelect();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes entries whose units were destroyed, using Unity's null comparison, and returns the
    /// live list itself.
    /// </summary>
    public List<GameObject> GetSelectedUnits()
    {
        selectedUnits.RemoveAll(obj => obj == null);
        return selectedUnits;
    }

    /// <summary>
    /// Reuses an existing Outline if present; since RemoveOutline destroys the component, a fresh
    /// one is usually added.
    /// </summary>
    void AddOutline(GameObject unit)
    {
        if (unit == null) return;
        
        Outline outline = unit.GetComponent<Outline>();
        if (outline == null)
        {
            outline = unit.AddComponent<Outline>();
        }
        outline.OutlineColor = highlightColor;
        outline.OutlineWidth = highlightWidth;
        outline.enabled = true;
    }

    void RemoveOutline(GameObject unit)
    {
        if (unit == null) return;
        
        Outline outline = unit.GetComponent<Outline>();
        if (outline != null)
        {
            Destroy(outline);
        }
    }

    /// <summary>
    /// Destroyed entries get no callbacks but are still dropped by Clear.
    /// </summary>
    void ClearSelection()
    {
        foreach (GameObject unit in selectedUnits)
        {
            if (unit != null)
            {
                RemoveOutline(unit);
                ISelectable selectable = unit.GetComponent<ISelectable>();
                if (selectable != null) selectable.OnDeselect();
            }
        }
        selectedUnits.Clear();
    }

    /// <summary>
    /// Draws only while the left button is held; the fill goes first and four border strips of
    /// borderWidth are laid over its edges.
    /// </summary>
    void OnGUI()
    {
        if (!isDragging) return;

        Rect rect = GetScreenRect(startMousePos, endMousePos);
        GUI.DrawTexture(rect, boxTexture);

        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, borderWidth), borderTexture);
        GUI.DrawTexture(new Rect(rect.x, rect.y + rect.height - borderWidth, rect.width, borderWidth), borderTexture);
        GUI.DrawTexture(new Rect(rect.x, rect.y, borderWidth, rect.height), borderTexture);
        GUI.DrawTexture(new Rect(rect.x + rect.width - borderWidth, rect.y, borderWidth, rect.height), borderTexture);
    }

    /// <summary>
    /// Converts to GUI space, whose origin is top-left; height as the absolute y difference equals
    /// the difference of the flipped values.
    /// </summary>
    Rect GetScreenRect(Vector3 start, Vector3 end)
    {
        float x = Mathf.Min(start.x, end.x);
        float y = Mathf.Min(Screen.height - start.y, Screen.height - end.y);
        float width = Mathf.Abs(start.x - end.x);
        float height = Mathf.Abs(start.y - end.y);
        return new Rect(x, y, width, height);
    }
}
