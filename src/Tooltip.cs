/*
 * Shows one screen-space tooltip panel beside a world object, reachable through the static
 * Instance. Show sets the text, sizes the panel and places it; each frame Update follows the
 * target on screen and hides the panel once the target is gone or inactive. Every updateInterval
 * seconds the text is refreshed from the target's ITooltipProvider, if it has one, and the panel
 * is resized only when the text changed. Hide clears target and provider, and ForceUpdate
 * refreshes at once while visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public static Tooltip Instance;

    [Header("Настройки")]
    public GameObject tooltipPanel;
    public TextMeshProUGUI tooltipText;
    public Vector2 offset = new Vector2(0, 30);

    [Header("Адаптивность")]
    public Vector2 padding = new Vector2(15, 10);
    public float maxWidth = 300f;
    public float minWidth = 60f;

    [Header("Обновление")]
    public float updateInterval = 0.5f;
    
    private string lastText = "";
    
    private bool isVisible = false;
    private GameObject currentTarget;
    private ITooltipProvider currentProvider;
    private Camera mainCamera;
    private RectTransform panelRect;
    private float updateTimer = 0f;

    void Awake()
    {
        // The first instance wins; later ones destroy their GameObject, though the rest of Awake
        // still runs for them because Destroy is deferred.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);

        // The camera is looked up once here and reused for every position update.
        mainCamera = Camera.main;
        if (mainCamera == null)
            Debug.LogError("[Tooltip] Main Camera not found!");

        if (tooltipPanel != null)
        {
            panelRect = tooltipPanel.GetComponent<RectTransform>();
            // The panel starts hidden until Show is called.
            tooltipPanel.SetActive(false);
        }
    }

    void Update()
    {
        if (!isVisible)
            return;

        // Проверяем что цель всё ещё существует; a destroyed target compares equal to null
        if (currentTarget == null || !currentTarget.activeInHierarchy)
        {
            Hide();
            return;
        }

        UpdatePosition();

        updateTimer += Time.deltaTime;
        if (updateTimer >= updateInterval)
        {
            updateTimer = 0f;
            UpdateText();
        }
    }

    // Показать тултип на объекте
    public void Show(string text, GameObject target)
    {
        if (tooltipPanel == null || tooltipText == null)
            return;

        currentTarget = target;
        // Without an ITooltipProvider on the target, the text passed to Show stays fixed, since
        // UpdateText returns early.
        currentProvider = target?.GetComponent<ITooltipProvider>();

        Debug.Log($"[Tooltip] Show: target={target?.name}, provider={currentProvider != null}");

        lastText = "";

        tooltipText.text = text;
        tooltipPanel.SetActive(true);
        isVisible = true;
        // Resetting the timer makes the first provider refresh come a full interval after showing.
        updateTimer = 0f;

        UpdateSize();
        UpdatePosition();
    }

    // Скрыть тултип
    public void Hide()
    {
        if (tooltipPanel == null)
            return;

        tooltipPanel.SetActive(false);
        isVisible = false;
        currentTarget = null;
        currentProvider = null;
        lastText = "";
    }

    // Обновить размер панели под текст
    void UpdateSize()
    {
        if (tooltipText == null || panelRect == null)
            return;

        // Forces a layout pass so preferredWidth and preferredHeight reflect the text just
        // assigned.
        Canvas.ForceUpdateCanvases();

        // Width is padded, capped at maxWidth, then raised to minWidth: preferred 350 gives 365,
        // capped to 300; preferred 20 gives 35, raised to 60. Height is padded but not capped.
        float width = Mathf.Min(tooltipText.preferredWidth + padding.x, maxWidth);
        float height = tooltipText.preferredHeight + padding.y;

        width = Mathf.Max(width, minWidth);

        panelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        panelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    // Позиционировать рядом с объектом
    void UpdatePosition()
    {
        if (tooltipPanel == null || mainCamera == null || currentTarget == null)
            return;

        Vector3 targetWorldPos = currentTarget.transform.position;
        Vector3 screenPos = mainCamera.WorldToScreenPoint(targetWorldPos);

        Vector3 offsetVector = new Vector3(offset.x, offset.y, 0);
        Vector3 positionWithOffset = screenPos + offsetVector;

        // Получаем реальные размеры панели
        float panelWidth = panelRect != null ? panelRect.rect.width : 100f;
        // Fallback sizes apply only when the panel has no RectTransform.
        float panelHeight = panelRect != null ? panelRect.rect.height : 50f;

        // Ограничиваем позицию границами экрана
        positionWithOffset.x = Mathf.Clamp(
            positionWithOffset.x,
            10,
            Screen.width - panelWidth - 10
        );

        // Both axes keep a 10-pixel margin, treating the panel position as its lower-left corner:
        // on a 1920-wide screen with a 300-wide panel, x is held within 10 to 1610.
        positionWithOffset.y = Mathf.Clamp(
            positionWithOffset.y,
            10,
            Screen.height - panelHeight - 10
        );

        tooltipPanel.transform.position = positionWithOffset;
    }

    // Обновить текст
    void UpdateText()
    {
        Debug.Log($"[Tooltip] UpdateText вызван, provider={currentProvider != null}, target={currentTarget?.name}");

        if (currentProvider == null || tooltipText == null)
            return;

        string newText = currentProvider.GetTooltipText();

        Debug.Log($"[Tooltip] Получен текст: '{newText}'");

        // Compares against the displayed text, so the text passed to Show is replaced as soon as
        // the provider returns something different.
        if (tooltipText.text != newText)
        {
            Debug.Log($"[Tooltip] Текст изменён: '{tooltipText.text}' -> '{newText}'");
            tooltipText.text = newText;
            UpdateSize();
        }
        else
        {
            Debug.Log($"[Tooltip] Текст не изменился: '{newText}'");
        }
    }

    // Принудительно обновить текст
    public void ForceUpdate()
    {
        // The periodic timer is not reset here, so the next scheduled refresh keeps its timing.
        if (isVisible)
        {
            UpdateText();
            UpdatePosition();
        }
    }
}
