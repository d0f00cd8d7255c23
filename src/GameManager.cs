/*
 * Holds the player's resource stock and decides when the game ends, keeping one instance alive
 * across scene loads. Awake makes the first instance persistent and fills the stock from the
 * serialized start values; later copies hand over their panels and destroy themselves. Update
 * polls for a live Queen and a live HumanBase every checkInterval seconds. GameOver freezes time,
 * shows a panel and frees the cursor, after which additions, spending and further checks are
 * refused until RestartGame reloads the scene. Each change to the stock is reported through
 * OnResourceChanged.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    [Header("Начальные ресурсы")]
    [SerializeField] private int startNectar = 50;
    [SerializeField] private int startMeat = 10;
    [SerializeField] private int startWood = 20;
    [SerializeField] private int startStone = 10;

    [Header("Проверка победы")]
    public float checkInterval = 1f;
    public bool enableAutoCheck = true;

    [Header("UI")]
    public GameObject victoryPanel;
    public GameObject defeatPanel;

    /// <summary>
    /// Once true, resource changes and win or loss checks are refused.
    /// </summary>
    private bool isGameOver = false;
    private float checkTimer = 0f;

    /// <summary>
    /// Passes the resource type and its new total after the clamp to zero.
    /// </summary>
    public event System.Action<ResourceType, int> OnResourceChanged;

    /// <summary>
    /// Types missing from the dictionary read as zero and are added on first change.
    /// </summary>
    private Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>();

    void Awake()
    {
        // A copy that arrives with a reloaded scene destroys itself, so the first instance keeps
        // its resources; it takes the copy's panels where its own went with the old scene.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // The stock is filled only here, so reloading the scene through RestartGame keeps the
            // current amounts.
            InitializeResources();
        }
        else
        {
            if (Instance.victoryPanel == null) Instance.victoryPanel = victoryPanel;
            if (Instance.defeatPanel == null) Instance.defeatPanel = defeatPanel;
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (victoryPanel != null) victoryPanel.SetActive(false);
        if (defeatPanel != null) defeatPanel.SetActive(false);
        // GameOver sets timeScale to 0 and timeScale outlives a scene load, so it is restored
        // here.
        Time.timeScale = 1f;
        isGameOver = false;
    }

    void Update()
    {
        if (!enableAutoCheck || isGameOver) return;

        checkTimer += Time.deltaTime;
        if (checkTimer >= checkInterval)
        {
            checkTimer = 0f;
            CheckWinCondition();
        }
    }

    void InitializeResources()
    {
        resources[ResourceType.Nectar] = startNectar;
        resources[ResourceType.Meat] = startMeat;
        resources[ResourceType.Wood] = startWood;
        resources[ResourceType.Stone] = startStone;
    }

    private void CheckWinCondition()
    {
        if (isGameOver) return;

        Queen playerQueen = FindObjectOfType<Queen>();
        // FindObjectOfType returns one object, so with several queens only the first one found is
        // checked.
        bool playerHasQueen = playerQueen != null && playerQueen.isAlive;

        HumanBase humanBase = FindObjectOfType<HumanBase>();
        bool humanAlive = humanBase != null && humanBase.isAlive;

        // Defeat is tested before victory: if both the queen and the base are gone in the same
        // check, the player loses.
        if (!playerHasQueen)
        {
            Debug.Log("💀 КОРОЛЕВА УНИЧТОЖЕНА! ИГРОК ПРОИГРАЛ!");
            GameOver(false);
            return;
        }

        if (!humanAlive)
        {
            Debug.Log("🏆 БАЗА ЛЮДЕЙ УНИЧТОЖЕНА! ИГРОК ПОБЕДИЛ!");
            GameOver(true);
            return;
        }
    }

    /// <summary>
    /// Same defeat test as the periodic check, for calling at once instead of waiting for the
    /// timer.
    /// </summary>
    public void CheckDefeat()
    {
        if (isGameOver) return;

        Queen queen = FindObjectOfType<Queen>();
        if (queen == null || !queen.isAlive)
        {
            Debug.Log("💀 КОРОЛЕВА УНИЧТОЖЕНА! ИГРОК ПРОИГРАЛ!");
            GameOver(false);
        }
    }

    public void CheckVictory()
    {
        if (isGameOver) return;

        HumanBase humanBase = FindObjectOfType<HumanBase>();
        if (humanBase == null || !humanBase.isAlive)
        {
            Debug.Log("🏆 БАЗА ЛЮДЕЙ УНИЧТОЖЕНА! ИГРОК ПОБЕДИЛ!");
            GameOver(true);
        }
    }

    public int GetResource(ResourceType type)
    {
        if (!resources.ContainsKey(type)) return 0;
        return resources[type];
    }

    public void AddResource(ResourceType type, int amount)
    {
        if (isGameOver) return;

        if (!resources.ContainsKey(type)) resources[type] = 0;
        // Totals never go below zero; for example, 10 plus -15 gives 0.
        resources[type] = Mathf.Max(0, resources[type] + amount);
        OnResourceChanged?.Invoke(type, resources[type]);
    }

    public bool SpendResource(ResourceType type, int amount)
    {
        if (isGameOver) return false;
        // Spending fails with no change when the stock is short.
        if (GetResource(type) < amount) return false;
        AddResource(type, -amount);
        return true;
    }

    public void AddNectar(int amount) { AddResource(ResourceType.Nectar, amount); }
    public void AddMeat(int amount) { AddResource(ResourceType.Meat, amount); }
    public void AddWood(int amount) { AddResource(ResourceType.Wood, amount); }
    public void AddStone(int amount) { AddResource(ResourceType.Stone, amount); }

    public bool SpendNectar(int amount) { return SpendResource(ResourceType.Nectar, amount); }
    public bool SpendMeat(int amount) { return SpendResource(ResourceType.Meat, amount); }
    public bool SpendWood(int amount) { return SpendResource(ResourceType.Wood, amount); }
    public bool SpendStone(int amount) { return SpendResource(ResourceType.Stone, amount); }

    public int Nectar { get { return GetResource(ResourceType.Nectar); } }
    public int Meat { get { return GetResource(ResourceType.Meat); } }
    public int Wood { get { return GetResource(ResourceType.Wood); } }
    public int Stone { get { return GetResource(ResourceType.Stone); } }

    public void GameOver(bool playerWon)
    {
        if (isGameOver) return;
        isGameOver = true;
        // Time.deltaTime becomes zero, so timer-driven Updates such as the fog passes stop
        // advancing.
        Time.timeScale = 0f;

        if (playerWon)
        {
            Debug.Log("🎉 ИГРОК ПОБЕДИЛ!");
            if (victoryPanel != null) victoryPanel.SetActive(true);
            else Debug.LogWarning("[GameManager] Victory Panel не назначен!");
        }
        else
        {
            Debug.Log("💀 ИГРОК ПРОИГРАЛ!");
            if (defeatPanel != null) defeatPanel.SetActive(true);
            else Debug.LogWarning("[GameManager] Defeat Panel не назначен!");
        }

        // The cursor is unlocked and shown so the panel can be used with the mouse.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Unfreezes time and hides the panels, then reloads the active scene; the persistent instance
    /// keeps its resources.
    /// </summary>
    public void RestartGame()
    {
        Time.timeScale = 1f;
        isGameOver = false;
        if (victoryPanel != null) victoryPanel.SetActive(false);
        if (defeatPanel != null) defeatPanel.SetActive(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public bool IsGameOver()
    {
        return isGameOver;
    }
}
