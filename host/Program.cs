// The Unity player's part: builds scene 0 and the prefabs, then runs frames of 0.02 s while it reads
// input commands from standard input (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Program
{
    /// <summary>
    /// Read by BuildScene, so it has to be set before LoadScene runs; every load of scene 0 passes
    /// it to the new FogOfWarRenderer.
    /// </summary>
    static bool fogDebug;
    /// <summary>
    /// Made once in Start as prefabs outside the scene; every load of scene 0 hands these same six
    /// objects to the Queen, the HumanBase and EnemyAI.
    /// </summary>
    static GameObject antWorker, antSoldier, antScout, humanPeasant, humanSoldier, humanScout;

    public static void Main(string[] args)
    {
        // Any argument equal to --fog-debug turns on the fog debug view; other arguments are
        // ignored.
        Start(args.Contains("--fog-debug"));

        string line;
        while ((line = Console.ReadLine()) != null) Command(line);
    }

    /// <summary>Plays one input command line; `#` starts a comment.</summary>
    public static void Command(string line)
    {
        // Everything from the first # on is dropped, so a line like "click 10 20 # open menu"
        // becomes the words click, 10 and 20.
        int hash = line.IndexOf('#');
        // A null separator array splits on any whitespace, and empty entries are removed, so runs
        // of spaces or tabs give no empty words.
        string[] w = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank and comment-only lines run no frame.
        if (w.Length == 0) return;
        try
        {
            Execute(w);
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine($"> bad arguments: {line.Trim()}");
        }
    }

    /// <summary>Registers the prefabs, the Corpse resource and scene 0, loads it and runs the first frame.</summary>
    public static void Start(bool withFogDebug = false)
    {
        // Must come first, because the scene that LoadScene builds below reads it.
        fogDebug = withFogDebug;
        Screen.width = 1280;
        Screen.height = 720;
        // Engine.Prefab keeps these objects outside the scene, so they get no lifecycle calls and
        // Find never sees them.
        antWorker = UnitPrefab<Worker>("Worker", new Color(0.35f, 0.2f, 0.1f));
        antSoldier = UnitPrefab<Soldier>("Soldier", new Color(0.5f, 0.1f, 0.1f));
        // Only the two scouts get a VisionComponent here, team 1 for the ants' scout and team 2
        // for the humans'. Other units pass 0, which means none.
        antScout = UnitPrefab<Scout>("Scout", new Color(0.6f, 0.4f, 0.2f), 1);
        humanPeasant = UnitPrefab<HumanPeasant>("HumanPeasant", new Color(0.9f, 0.75f, 0.6f));
        humanSoldier = UnitPrefab<HumanSoldier>("HumanSoldier", new Color(0.2f, 0.3f, 0.8f));
        humanScout = UnitPrefab<Scout>("HumanScout", new Color(0.4f, 0.6f, 0.9f), 2);
        // The corpse prefab is stored in Assets under "Corpse", which is where
        // Resources.Load("Corpse") looks; HumanPeasant makes that call in Awake.
        GameObject corpse = Body(Engine.Prefab("Corpse"), Vector3.zero, new Vector3(1f, 0.3f, 1f), new Color(0.4f, 0.1f, 0.1f), typeof(BoxCollider));
        corpse.AddComponent<Corpse>();
        Engine.Assets["Corpse"] = corpse;
        // Scene 0 is a delegate, so each load, a restart included, runs BuildScene again and makes
        // fresh objects.
        Engine.Scenes[0] = BuildScene;

        // A fixed seed makes Random give the same values on every run, so the same input gives the
        // same output.
        Random.InitState(12345);
        Engine.LoadScene(0);
        Engine.Frame(); // the first frame is drawn before the player can act
    }

    static void Execute(string[] w)
    {
        switch (w[0])
        {
            // Engine.Run turns seconds into frames of Engine.Step: "wait 1" runs 50 frames of 0.02
            // s.
            case "wait": Engine.Run(F(w[1])); break;
            // One frame lets the scripts see the new pointer position with no button change.
            case "move": Mouse(F(w[1]), F(w[2])); Engine.Frame(); break;
            // The left button is index 0 and the right button is index 1.
            case "click": Click(0, F(w[1]), F(w[2])); break;
            case "rclick": Click(1, F(w[1]), F(w[2])); break;
            // The drag presses at the start, takes four equal steps and releases at the end, six
            // frames in all. For "drag 0 0 100 40" the pointer visits (25,10), (50,20), (75,30)
            // and (100,40) with the button held.
            case "drag":
                float x1 = F(w[1]), y1 = F(w[2]), x2 = F(w[3]), y2 = F(w[4]);
                Mouse(x1, y1);
                Input.SetMouseButton(0, true);
                Engine.Frame();
                for (int i = 1; i <= 4; i++)
                {
                    Mouse(x1 + (x2 - x1) * i / 4f, y1 + (y2 - y1) * i / 4f);
                    Engine.Frame();
                }
                Input.SetMouseButton(0, false);
                Engine.Frame();
                break;
            case "hold":
            case "release":
                // Enum.TryParse matches KeyCode names case by case; an unknown name prints a
                // message and runs no frame.
                if (!Enum.TryParse(w[1], out KeyCode key)) { Console.WriteLine($"> unknown key: {w[1]}"); break; }
                Input.SetKey(key, w[0] == "hold");
                Engine.Frame();
                break;
            case "press":
                // The listener is called directly, without the pointer. Find skips inactive
                // objects, so a btnRestart under a hidden result panel is never pressed.
                Button button = Find<Button>(w[1], b => b.isActiveAndEnabled && b.interactable);
                if (button == null) { Console.WriteLine($"> no active, interactable button {w[1]}"); break; }
                button.onClick.Invoke();
                Engine.Frame();
                break;
            case "pick":
                TMP_Dropdown dropdown = Find<TMP_Dropdown>(w[1], d => true);
                if (dropdown == null) { Console.WriteLine($"> no dropdown {w[1]}"); break; }
                // The index is set directly, with no range check here; a word that is not a number
                // throws FormatException and is reported as bad arguments.
                dropdown.value = int.Parse(w[2], CultureInfo.InvariantCulture);
                Engine.Frame();
                break;
            case "screen": PrintScreen(); break;
            default: Console.WriteLine($"> unknown command: {string.Join(" ", w)}"); break;
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same whatever the system locale is.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Mouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

    /// <summary>
    /// Two frames: the first one sees GetMouseButtonDown and the second GetMouseButtonUp, because
    /// Input.EndFrame records the held state after each frame.
    /// </summary>
    static void Click(int button, float x, float y)
    {
        Mouse(x, y);
        Input.SetMouseButton(button, true);
        Engine.Frame();
        Input.SetMouseButton(button, false);
        Engine.Frame();
    }

    /// <summary>
    /// Searches only active scene objects by exact name and returns the first matching component
    /// that passes usable, or null.
    /// </summary>
    static T Find<T>(string name, Func<T, bool> usable) where T : Component =>
        Engine.Objects.Where(go => go.name == name).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null && usable(c));

    static void PrintScreen()
    {
        Console.WriteLine($"=== screen, time {Time.time.ToString("0.00", CultureInfo.InvariantCulture)}");
        FogOfWarRenderer fog = Object.FindObjectOfType<FogOfWarRenderer>();
        foreach (GameObject go in Engine.Objects.ToList())
        {
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            if (text != null && text.enabled) Console.WriteLine($"text {go.name}: {text.text?.Replace("\n", " | ")}");
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled) Console.WriteLine($"button {go.name}{(button.interactable ? "" : " (not interactable)")}");
            Renderer r = go.GetComponent<Renderer>();
            // An object with no renderer, or a disabled one, still gets its text and button lines
            // but no object line; the fog quad itself is skipped too.
            if (r == null || !r.enabled || (fog != null && go == fog.gameObject)) continue;
            // The object's centre in screen pixels, rounded to whole numbers when printed.
            Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
            Outline outline = go.GetComponent<Outline>();
            string outlined = outline != null && outline.enabled ? $", outline {outline.OutlineColor}" : "";
            Console.WriteLine($"object {go.name} at ({Mathf.RoundToInt(p.x)}, {Mathf.RoundToInt(p.y)}), {r.material?.color}{outlined}");
        }
        MeshRenderer quad = fog != null ? fog.GetComponent<MeshRenderer>() : null;
        // Without the fog quad, its material or a reveal texture, only "fog: no material" is
        // printed.
        if (quad == null || quad.material == null || quad.material.GetTexture("_RevealTexture") == null)
        {
            Console.WriteLine("fog: no material");
            return;
        }
        // The team is worked out from which of the renderer's two fog materials is currently on
        // the quad.
        string team = quad.material == fog.fogMaterialPlayer ? "team 1" : quad.material == fog.fogMaterialEnemy ? "team 2" : "unknown";
        float Share(string texture)
        {
            Color[] pixels = quad.material.GetTexture(texture).pixels;
            // The share of pixels whose red channel is above 0.5: if 250 of 1000 pixels pass, this
            // prints 0.250.
            return pixels.Count(c => c.r > 0.5f) / (float)pixels.Length;
        }
        Console.WriteLine(FormattableString.Invariant($"fog: {team}, lit {Share("_RevealTexture"):0.000}, explored {Share("_ExploredTexture"):0.000}"));
    }

    // A plain coloured shape with a collider: the placeholder art of every object in the world.
    static GameObject Body(GameObject go, Vector3 position, Vector3 scale, Color color, Type collider)
    {
        go.transform.position = position;
        go.transform.localScale = scale;
        go.AddComponent<MeshRenderer>().material.color = color;
        go.AddComponent(collider);
        return go;
    }

    static GameObject Body(string name, Vector3 position, Vector3 scale, Color color, Type collider) =>
        Body(new GameObject(name), position, scale, color, collider);

    /// <summary>
    /// Every unit prefab gets a capsule collider and the unit script T, at the origin with unit
    /// scale.
    /// </summary>
    static GameObject UnitPrefab<T>(string name, Color color, int visionTeam = 0) where T : BaseUnit
    {
        GameObject go = Body(Engine.Prefab(name), Vector3.zero, Vector3.one, color, typeof(CapsuleCollider));
        go.AddComponent<T>();
        if (visionTeam != 0) go.AddComponent<VisionComponent>().team = visionTeam;
        return go;
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Makes a child object named after the component and returns the added component, not the
    /// object.
    /// </summary>
    static T Ui<T>(string name, Transform parent) where T : Component => Child(name, parent).AddComponent<T>();

    /// <summary>
    /// Runs inside LoadScene, where the engine holds back Awake until the whole scene is built.
    /// Fields assigned below, after AddComponent, are therefore set before any Awake reads them.
    /// </summary>
    static void BuildScene()
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 55f;
        cam.transform.position = new Vector3(0f, 50f, 0f);

        GameObject ground = Body("Ground", new Vector3(0f, -0.5f, 0f), Vector3.one, new Color(0.45f, 0.6f, 0.3f), typeof(BoxCollider));
        // Only the collider covers 100 x 100; the object itself keeps scale 1.
        ground.GetComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);

        GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
        // Each result panel gets its own btnRestart, and both buttons call RestartGame.
        gm.victoryPanel = Child("VictoryPanel", gm.transform);
        gm.defeatPanel = Child("DefeatPanel", gm.transform);
        Ui<Button>("btnRestart", gm.victoryPanel.transform).onClick.AddListener(gm.RestartGame);
        Ui<Button>("btnRestart", gm.defeatPanel.transform).onClick.AddListener(gm.RestartGame);

        new GameObject("FogOfWar").AddComponent<FogOfWarRenderer>().showDebug = fogDebug;

        // The ants' Queen stands at x = -30 on team 1, and the humans' base stands at x = 30 on
        // team 2.
        Queen queen = Body("Queen", new Vector3(-30f, 1f, 0f), new Vector3(1f, 2f, 1f), new Color(0.6f, 0.3f, 0.1f), typeof(BoxCollider)).AddComponent<Queen>();
        queen.team = 1;
        queen.maxHealth = 300;
        (queen.workerPrefab, queen.soldierPrefab, queen.scoutPrefab) = (antWorker, antSoldier, antScout);
        HumanBase humanBase = Body("HumanBase", new Vector3(30f, 1f, 0f), new Vector3(1f, 2f, 1f), new Color(0.3f, 0.4f, 0.9f), typeof(BoxCollider)).AddComponent<HumanBase>();
        humanBase.team = 2;
        (humanBase.workerPrefab, humanBase.soldierPrefab, humanBase.scoutPrefab) = (humanPeasant, humanSoldier, humanScout);

        EnemyAI ai = new GameObject("EnemyAI").AddComponent<EnemyAI>();
        (ai.humanBase, ai.workerPrefab, ai.soldierPrefab) = (humanBase, humanPeasant, humanSoldier);

        // One zone of each type, 20 and 15 units from the centre: aphid and meat on the ants'
        // side, tree and stone on the humans' side.
        Zone("Aphid", ResourceZone.ZoneType.Aphid, new Vector3(-20f, 0f, 15f));
        Zone("Meat", ResourceZone.ZoneType.Meat, new Vector3(-20f, 0f, -15f));
        Zone("Tree", ResourceZone.ZoneType.Tree, new Vector3(20f, 0f, 15f));
        Zone("Stone", ResourceZone.ZoneType.Stone, new Vector3(20f, 0f, -15f));

        UnitSelector selector = new GameObject("UnitSelector").AddComponent<UnitSelector>();
        // CommandManager gets the same selector that was just created.
        new GameObject("CommandManager").AddComponent<CommandManager>().unitSelector = selector;

        Transform canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;
        UIManager ui = Ui<UIManager>("UIManager", canvas);
        // Every public TextMeshProUGUI field of UIManager gets its own text object named after the
        // field, so the screen printout lists these texts under the field names.
        foreach (FieldInfo f in typeof(UIManager).GetFields().Where(f => f.FieldType == typeof(TextMeshProUGUI)))
            f.SetValue(ui, Ui<TextMeshProUGUI>(f.Name, canvas));
        ui.btnMenu = Ui<Button>("btnMenu", canvas).gameObject;
        ui.orderPanel = Child("orderPanel", canvas);
        Transform panel = ui.orderPanel.transform;
        (ui.btnWorker, ui.btnScout, ui.btnSoldier, ui.btnBuilder, ui.btnCloseOrder) = (Ui<Button>("btnWorker", panel),
            Ui<Button>("btnScout", panel), Ui<Button>("btnSoldier", panel), Ui<Button>("btnBuilder", panel), Ui<Button>("btnCloseOrder", panel));

        Tooltip tooltip = Ui<Tooltip>("Tooltip", canvas);
        tooltip.tooltipPanel = Ui<RectTransform>("tooltipPanel", canvas).gameObject;
        tooltip.tooltipText = Ui<TextMeshProUGUI>("tooltipText", tooltip.tooltipPanel.transform);

        // DropdownSample's fields are private [SerializeField]: set them as a scene file would.
        DropdownSample sample = Ui<DropdownSample>("DropdownSample", canvas);
        Serialize(sample, "dropdownWithoutPlaceholder", Ui<TMP_Dropdown>("dropdown", sample.transform));
        TMP_Dropdown withPlaceholder = Ui<TMP_Dropdown>("dropdownPlaceholder", sample.transform);
        // Set to -1 before it is given to the sample, so this dropdown starts with no option
        // chosen.
        withPlaceholder.value = -1;
        Serialize(sample, "dropdownWithPlaceholder", withPlaceholder);
        Serialize(sample, "text", Ui<TextMeshProUGUI>("dropdownText", sample.transform));
        Ui<Button>("btnDropdown", sample.transform).onClick.AddListener(sample.OnButtonClick);
    }

    static void Zone(string name, ResourceZone.ZoneType type, Vector3 position) =>
        Body(name, position, new Vector3(5f, 1f, 5f), Color.white, typeof(SphereCollider)).AddComponent<ResourceZone>().zoneType = type;

    /// <summary>
    /// Sets a private instance field by name. If no such field exists, GetField gives null and the
    /// call throws a NullReferenceException, which Command does not catch.
    /// </summary>
    static void Serialize(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
