/*
 * Shows the player's resource stock, population and larvae count, and runs the unit-order panel.
 * Start takes the GameManager singleton, picks the player's base, wires every button, hides the
 * panel and subscribes UpdateUI to resource changes; Update also calls UpdateUI every frame.
 * UpdateButtons enables each order button from the base type and the current stock. The click
 * handlers spend resources through GameManager, ask the base to spawn, then refresh the buttons.
 * The subscription is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour
{
    [Header("Ресурсы")]
    public TextMeshProUGUI nectarText;
    public TextMeshProUGUI meatText;
    public TextMeshProUGUI woodText;
    public TextMeshProUGUI stoneText;
    
    [Header("Информация о фракции")]
    public TextMeshProUGUI factionText;
    public TextMeshProUGUI populationText;
    public TextMeshProUGUI larvaeText;
    
    [Header("Меню")]
    public GameObject btnMenu;
    public GameObject orderPanel;
    public Button btnCloseOrder;
    
    [Header("Кнопки заказа")]
    public Button btnWorker;
    public Button btnScout;
    public Button btnSoldier;
    public Button btnBuilder;
    
    /// <summary>
    /// Set once in Start; a null value turns every later method into a no-op.
    /// </summary>
    private GameManager gameManager;
    /// <summary>
    /// Either a Queen or a HumanBase; the handlers and UpdateButtons branch on which one it is
    /// through "as" casts.
    /// </summary>
    private BaseBuilding selectedBase;
    /// <summary>
    /// Starts false to match the panel being hidden in Start; ToggleOrderPanel is the only place
    /// that flips it.
    /// </summary>
    private bool isOrderPanelOpen = false;
    
    void Start()
    {
        gameManager = GameManager.Instance;
        
        // Returning here leaves every button unwired and the event unsubscribed, so the UI stays
        // static.
        if (gameManager == null)
        {
            Debug.LogError("[UIManager] GameManager не найден!");
            return;
        }
        
        FindPlayerBase();
        
        if (btnWorker != null)
        {
            btnWorker.onClick.AddListener(OnCreateWorker);
        }
        
        if (btnScout != null)
        {
            btnScout.onClick.AddListener(OnCreateScout);
        }
        
        if (btnSoldier != null)
        {
            btnSoldier.onClick.AddListener(OnCreateSoldier);
        }
        
        if (btnBuilder != null)
        {
            btnBuilder.onClick.AddListener(OnCreateBuilder);
        }
        
        // The menu object is stored as a GameObject so ToggleOrderPanel can hide it; its Button
        // component is fetched here only to attach the click.
        if (btnMenu != null)
        {
            Button menuButton = btnMenu.GetComponent<Button>();
            if (menuButton != null)
            {
                menuButton.onClick.AddListener(ToggleOrderPanel);
            }
        }
        
        // The open and close buttons share one toggle, so each click reverses the current state
        // rather than forcing it.
        if (btnCloseOrder != null)
        {
            btnCloseOrder.onClick.AddListener(ToggleOrderPanel);
        }
        
        if (orderPanel != null)
        {
            orderPanel.SetActive(false);
        }
        
        gameManager.OnResourceChanged += UpdateUI;
    }
    
    /// <summary>
    /// Only the first Queen found is checked; if it belongs to another team the search moves on to
    /// a team 1 HumanBase, and a log warning is left when neither matches.
    /// </summary>
    void FindPlayerBase()
    {
        Queen playerQueen = FindObjectOfType<Queen>();
        if (playerQueen != null && playerQueen.team == 1)
        {
            selectedBase = playerQueen;
            if (factionText != null)
                factionText.text = "Фракция: Муравьи";
            Debug.Log("[UIManager] Найдена Королева (муравьи)");
            return;
        }
        
        HumanBase playerBase = FindObjectOfType<HumanBase>();
        if (playerBase != null && playerBase.team == 1)
        {
            selectedBase = playerBase;
            if (factionText != null)
                factionText.text = "Фракция: Люди";
            Debug.Log("[UIManager] Найдена База людей");
            return;
        }
        
        Debug.LogWarning("[UIManager] База игрока не найдена!");
    }
    
    void Update()
    {
        // UpdateUI ignores both arguments, so these values are placeholders; the parameter list
        // exists to fit the OnResourceChanged subscription.
        UpdateUI(ResourceType.Nectar, 0);
    }
    
    /// <summary>
    /// Rewrites every label from GameManager's current totals instead of applying the changed
    /// amount, so it can be called at any time.
    /// </summary>
    void UpdateUI(ResourceType resourceType, int amount)
    {
        if (gameManager == null)
            return;
        
        if (nectarText != null)
            nectarText.text = $"{gameManager.Nectar}";
        
        if (meatText != null)
            meatText.text = $"{gameManager.Meat}";
        
        if (woodText != null)
            woodText.text = $"{gameManager.Wood}";
        
        if (stoneText != null)
            stoneText.text = $"{gameManager.Stone}";
        
        if (selectedBase != null)
        {
            if (populationText != null)
                populationText.text = $"Население: {selectedBase.currentPopulation}/{selectedBase.maxPopulation}";
        }
        
        // The larvae label only applies to a Queen base; for any other base, or none, it is
        // hidden.
        if (larvaeText != null)
        {
            Queen queen = selectedBase as Queen;
            if (queen != null)
            {
                larvaeText.gameObject.SetActive(true);
                larvaeText.text = $"{queen.GetLarvaeCount()}";
            }
            else
            {
                larvaeText.gameObject.SetActive(false);
            }
        }
        
        // Buttons are re-evaluated only while the panel is visible, since hidden buttons do not
        // need it.
        if (orderPanel != null && orderPanel.activeSelf)
        {
            UpdateButtons();
        }
    }
    
    /// <summary>
    /// The thresholds here mirror the amounts spent in the OnCreate handlers, so a cost change must
    /// be made in both places. Example: a Queen base with larvae, 20 nectar and 3 meat enables
    /// worker (10) and scout (15) but not soldier (30 nectar, 5 meat).
    /// </summary>
    void UpdateButtons()
    {
        if (selectedBase == null || gameManager == null)
            return;
        
        Queen queen = selectedBase as Queen;
        HumanBase humanBase = selectedBase as HumanBase;
        
        if (queen != null)
        {
            bool hasLarvae = queen.GetLarvaeCount() > 0;
            
            if (btnWorker != null)
            {
                btnWorker.interactable = hasLarvae && gameManager.Nectar >= 10;
            }
            
            if (btnScout != null)
            {
                btnScout.interactable = hasLarvae && gameManager.Nectar >= 15;
            }
            
            if (btnSoldier != null)
            {
                btnSoldier.interactable = hasLarvae && gameManager.Nectar >= 30 && gameManager.Meat >= 5;
            }
            
            if (btnBuilder != null)
            {
                // A Queen base never offers the builder order.
                btnBuilder.interactable = false;
            }
        }
        else if (humanBase != null)
        {
            if (btnWorker != null)
            {
                btnWorker.interactable = gameManager.Wood >= 10 && gameManager.Meat >= 5;
            }
            
            if (btnScout != null)
            {
                btnScout.interactable = gameManager.Wood >= 15 && gameManager.Meat >= 5;
            }
            
            if (btnSoldier != null)
            {
                btnSoldier.interactable = gameManager.Wood >= 20 && gameManager.Meat >= 10;
            }
            
            if (btnBuilder != null)
            {
                btnBuilder.interactable = gameManager.Wood >= 30 && gameManager.Stone >= 10 && gameManager.Meat >= 5;
            }
        }
    }
    
    /// <summary>
    /// First click opens the panel and hides the menu button; the next reverses both.
    /// </summary>
    void ToggleOrderPanel()
    {
        isOrderPanelOpen = !isOrderPanelOpen;
        
        if (orderPanel != null)
        {
            orderPanel.SetActive(isOrderPanelOpen);
        }
        
        if (btnMenu != null)
        {
            btnMenu.SetActive(!isOrderPanelOpen);
        }
        
        // Refreshes buttons right away so they are correct before the next UpdateUI call.
        if (isOrderPanelOpen)
        {
            UpdateButtons();
        }
    }
    
    void OnCreateWorker()
    {
        if (selectedBase == null || gameManager == null)
            return;
        
        Queen queen = selectedBase as Queen;
        HumanBase humanBase = selectedBase as HumanBase;
        
        // A Queen without larvae falls through, because the HumanBase cast is null for a Queen, so
        // nothing is spent or spawned.
        if (queen != null && queen.HasLarvae())
        {
            if (gameManager.SpendNectar(10))
            {
                queen.SpawnWorker();
                Debug.Log("Создан муравей-рабочий!");
            }
        }
        else if (humanBase != null)
        {
            // Meat is requested only after SpendWood returns true, since && stops at the first
            // false.
            if (gameManager.SpendWood(10) && gameManager.SpendMeat(5))
            {
                humanBase.SpawnWorker();
                Debug.Log("Создан крестьянин!");
            }
        }
        
        // Runs whether or not anything was spent, so the buttons reflect the new stock.
        UpdateButtons();
    }
    
    void OnCreateScout()
    {
        if (selectedBase == null || gameManager == null)
            return;
        
        Queen queen = selectedBase as Queen;
        HumanBase humanBase = selectedBase as HumanBase;
        
        if (queen != null && queen.HasLarvae())
        {
            if (gameManager.SpendNectar(15))
            {
                queen.SpawnScout();
                Debug.Log("Создан муравей-разведчик!");
            }
        }
        else if (humanBase != null)
        {
            if (gameManager.SpendWood(15) && gameManager.SpendMeat(5))
            {
                humanBase.SpawnScout();
                Debug.Log("Создан разведчик людей!");
            }
        }
        
        UpdateButtons();
    }
    
    void OnCreateSoldier()
    {
        if (selectedBase == null || gameManager == null)
            return;
        
        Queen queen = selectedBase as Queen;
        HumanBase humanBase = selectedBase as HumanBase;
        
        // An ant soldier needs both 30 nectar and 5 meat, spent in that order.
        if (queen != null && queen.HasLarvae())
        {
            if (gameManager.SpendNectar(30) && gameManager.SpendMeat(5))
            {
                queen.SpawnSoldier();
                Debug.Log("Создан муравей-солдат!");
            }
        }
        else if (humanBase != null)
        {
            if (gameManager.SpendWood(20) && gameManager.SpendMeat(10))
            {
                humanBase.SpawnSoldier();
                Debug.Log("Создан солдат людей!");
            }
        }
        
        UpdateButtons();
    }
    
    void OnCreateBuilder()
    {
        // Applies only to a HumanBase; for a Queen base the cast is null and only the button
        // refresh runs.
        HumanBase humanBase = selectedBase as HumanBase;
        if (humanBase != null && gameManager != null)
        {
            // Costs are taken in order wood 30, stone 10, meat 5, each only after the previous one
            // returns true.
            if (gameManager.SpendWood(30) && gameManager.SpendStone(10) && gameManager.SpendMeat(5))
            {
                Debug.Log("Создан строитель!");
            }
        }
        
        UpdateButtons();
    }
    
    /// <summary>
    /// Unsubscribing keeps GameManager from invoking UpdateUI on this component after it is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (gameManager != null)
        {
            gameManager.OnResourceChanged -= UpdateUI;
        }
    }
}
