/*
 * Keeps two fog-of-war layers, one for team 1 and one for team 2. Each layer is a visibility
 * texture, redrawn on a timer, and an explored texture that grows brighter over time. Start
 * creates the textures and materials, then sizes a flat quad to the combined bounds of ground
 * colliders near the origin, and that rectangle fixes the world-to-texture mapping in WorldToUV.
 * Every updateInterval seconds Update paints a white disc for each unit of a team onto one shared
 * CPU texture and blits it into that team's render textures. IsPositionVisible reads one pixel
 * back, and SetViewForTeam chooses which team's material the quad shows.
 */
using UnityEngine;

public class FogOfWarRenderer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several renderers exist, the last one to wake is the one stored here.
    /// </summary>
    public static FogOfWarRenderer Instance;

    [Header("Настройки")]
    public int textureSize = 512;
    public Color fogColor = new Color(0, 0, 0, 0.95f);
    public Color exploredColor = new Color(0.08f, 0.08f, 0.08f, 0.7f);
    public LayerMask groundLayer = 1;
    /// <summary>
    /// Seconds between visibility passes; each pass redraws and reads back a full texture for both
    /// teams.
    /// </summary>
    public float updateInterval = 0.3f;

    [Header("Материалы")]
    public Material fogMaterialPlayer;
    public Material fogMaterialEnemy;

    [Header("Коррекция координат")]
    public Vector2 manualCorrection = Vector2.zero;
    public int debugTeam = 1;

    [Header("Отладка")]
    public bool showDebug = false;

    /// <summary>
    /// x and y hold the minimum world x and z of the map rectangle; worldSize holds its width along
    /// x and its depth along z.
    /// </summary>
    private Vector2 worldOffset;
    private Vector2 worldSize;
    private RenderTexture visibilityTexturePlayer;
    private RenderTexture exploredTexturePlayer;
    private RenderTexture visibilityTextureEnemy;
    private RenderTexture exploredTextureEnemy;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    /// <summary>
    /// Scratch texture shared by both teams, RevealAllForTeam and the explored merge; each user
    /// overwrites it, so its contents mean nothing between calls.
    /// </summary>
    private Texture2D drawTexture;
    /// <summary>
    /// All-black buffer that resets drawTexture before each team's pass; red 0 means unseen.
    /// </summary>
    private Color[] clearPixels;
    private float updateTimer;
    /// <summary>
    /// Team whose material is on the quad; SetViewForTeam compares against it to skip redundant
    /// swaps.
    /// </summary>
    private int currentViewTeam = 1;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // InitializeFog must run first because CreateMesh assigns fogMaterialPlayer, which
        // InitializeFog may have just created.
        InitializeFog();
        FindGroundBounds();
        CheckTextureState();
    }

    /// <summary>
    /// Reads the bottom-left pixel of team 2's visibility texture and logs whether its red channel
    /// is above 0.5; just after the clears in InitializeFog it should be black.
    /// </summary>
    void CheckTextureState()
    {
        // ReadPixels copies from RenderTexture.active, so the target is made active first and
        // unset afterwards.
        RenderTexture.active = visibilityTextureEnemy;
        Texture2D tex = new Texture2D(1, 1);
        tex.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
        tex.Apply();
        RenderTexture.active = null;
        Color pixel = tex.GetPixel(0, 0);
        Destroy(tex);
        Debug.Log($"[FogOfWar] Текстура ИИ: pixel={pixel}, {(pixel.r > 0.5f ? "❌ ОТКРЫТА!" : "✅ ЗАКРЫТА")}");
    }

    void InitializeFog()
    {
        // R8 stores one channel; everywhere in this class only the red channel is compared.
        drawTexture = new Texture2D(textureSize, textureSize, TextureFormat.R8, false);
        clearPixels = new Color[textureSize * textureSize];
        for (int i = 0; i < clearPixels.Length; i++) clearPixels[i] = Color.black;

        visibilityTexturePlayer = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.R8);
        visibilityTexturePlayer.filterMode = FilterMode.Bilinear;
        exploredTexturePlayer = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.R8);
        exploredTexturePlayer.filterMode = FilterMode.Bilinear;
        ClearTexture(visibilityTexturePlayer, Color.black);
        ClearTexture(exploredTexturePlayer, Color.black);

        visibilityTextureEnemy = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.R8);
        visibilityTextureEnemy.filterMode = FilterMode.Bilinear;
        exploredTextureEnemy = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.R8);
        exploredTextureEnemy.filterMode = FilterMode.Bilinear;
        ClearTexture(visibilityTextureEnemy, Color.black);
        ClearTexture(exploredTextureEnemy, Color.black);

        // Both materials are created here when the player material is unassigned; an enemy one
        // left unassigned beside an assigned player one is copied from it below.
        if (fogMaterialPlayer == null)
        {
            Shader shader = Shader.Find("Custom/FogOfWar");
            if (shader != null)
            {
                fogMaterialPlayer = new Material(shader);
                fogMaterialEnemy = new Material(shader);
            }
            else
            {
                Debug.LogError("[FogOfWar] Shader 'Custom/FogOfWar' не найден!");
                return;
            }
        }
        // Copies the player material's shader and properties; the next two calls then rebind the
        // copy to team 2's own textures.
        if (fogMaterialEnemy == null) fogMaterialEnemy = new Material(fogMaterialPlayer);
        UpdateMaterial(fogMaterialPlayer, visibilityTexturePlayer, exploredTexturePlayer);
        UpdateMaterial(fogMaterialEnemy, visibilityTextureEnemy, exploredTextureEnemy);
    }

    /// <summary>
    /// Binds a team's two textures and the fog colours to the shader properties; it runs again
    /// after every pass, so colour edits take effect on the next pass.
    /// </summary>
    void UpdateMaterial(Material mat, RenderTexture vis, RenderTexture exp)
    {
        if (mat == null) return;
        mat.SetTexture("_RevealTexture", vis);
        mat.SetTexture("_ExploredTexture", exp);
        mat.SetColor("_FogColor", fogColor);
        mat.SetColor("_ExploredColor", exploredColor);
    }

    /// <summary>
    /// Fills the whole texture with the colour and leaves depth untouched.
    /// </summary>
    void ClearTexture(RenderTexture rt, Color color)
    {
        RenderTexture.active = rt;
        // GL.Clear acts on RenderTexture.active.
        GL.Clear(false, true, color);
        RenderTexture.active = null;
    }

    /// <summary>
    /// Builds the map rectangle from every collider on groundLayer within 5000 units of the origin
    /// and lays the fog quad over it.
    /// </summary>
    void FindGroundBounds()
    {
        Collider[] grounds = Physics.OverlapSphere(Vector3.zero, 5000f, groundLayer);
        if (grounds.Length == 0)
        {
            Debug.LogWarning("[FogOfWar] Ground не найден! Использую размер 1000x1000");
            // Fallback rectangle centred on the origin: x = -500 maps to u = 0 and x = 500 to u =
            // 1.
            worldOffset = new Vector2(-500f, -500f);
            worldSize = new Vector2(1000f, 1000f);
            CreateMesh(new Bounds(Vector3.zero, new Vector3(1000f, 0.1f, 1000f)));
            return;
        }

        Bounds totalBounds = grounds[0].bounds;
        // For example, grounds spanning x -100..100 and 50..300 give min x -100 and width 400.
        for (int i = 1; i < grounds.Length; i++) totalBounds.Encapsulate(grounds[i].bounds);

        worldOffset = new Vector2(totalBounds.min.x, totalBounds.min.z);
        worldSize = new Vector2(totalBounds.size.x, totalBounds.size.z);
        Debug.Log($"[FogOfWar] Карта: offset={worldOffset}, size={worldSize}");
        CreateMesh(totalBounds);
    }

    /// <summary>
    /// Builds a one-quad mesh at height 0.5 over the bounds' x/z extent, reusing or adding the
    /// needed components; UV (0,0) sits at the minimum corner, matching WorldToUV.
    /// </summary>
    void CreateMesh(Bounds bounds)
    {
        meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) meshFilter = gameObject.AddComponent<MeshFilter>();
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null) meshRenderer = gameObject.AddComponent<MeshRenderer>();

        Mesh mesh = new Mesh();
        float height = 0.5f;
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(bounds.min.x, height, bounds.min.z),
            new Vector3(bounds.max.x, height, bounds.min.z),
            new Vector3(bounds.min.x, height, bounds.max.z),
            new Vector3(bounds.max.x, height, bounds.max.z)
        };
        Vector2[] uvs = new Vector2[]
        {
            new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1)
        };
        // The winding is clockwise seen from above, so the quad faces upward in Unity.
        int[] triangles = new int[] { 0, 2, 1, 1, 2, 3 };
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        meshFilter.mesh = mesh;

        if (fogMaterialPlayer != null)
        {
            meshRenderer.material = fogMaterialPlayer;
            currentViewTeam = 1;
        }
    }

    void Update()
    {
        updateTimer += Time.deltaTime;
        // The timer resets to zero, so leftover time past the interval is dropped.
        if (updateTimer >= updateInterval)
        {
            updateTimer = 0;
            UpdateVisibility();
        }
    }

    void UpdateVisibility()
    {
        VisionComponent[] allUnits = FindObjectsOfType<VisionComponent>();
        // With no units the method returns before clearing, so both visibility textures keep their
        // last drawn view.
        if (allUnits.Length == 0) return;

        UpdateVisibilityForTeam(allUnits, 1, visibilityTexturePlayer, exploredTexturePlayer);
        UpdateVisibilityForTeam(allUnits, 2, visibilityTextureEnemy, exploredTextureEnemy);
    }

    /// <summary>
    /// Paints the current view of one team, blits it into visTex, then merges it into expTex as a
    /// per-pixel maximum and rebinds the material.
    /// </summary>
    void UpdateVisibilityForTeam(VisionComponent[] units, int team, RenderTexture visTex, RenderTexture expTex)
    {
        drawTexture.SetPixels(clearPixels);
        int totalDrawn = 0;

        foreach (VisionComponent unit in units)
        {
            if (unit == null || !unit.isActiveAndEnabled || unit.team != team) continue;

            Vector2 uv = WorldToUV(unit.transform.position);
            // Units whose position lies outside the map rectangle draw nothing, even if their
            // vision would reach inside.
            if (uv.x < 0 || uv.x > 1 || uv.y < 0 || uv.y > 1) continue;

            // u = 1 gives px = textureSize, one past the last column; DrawCircleOnTexture drops
            // such pixels.
            int px = Mathf.RoundToInt(uv.x * textureSize);
            int py = Mathf.RoundToInt(uv.y * textureSize);
            // Vision is scaled by the mean of width and depth; a 1000×600 map gives 800, so radius
            // 20 at size 512 is 12.8, rounded to 13 px.
            float mapSize = (worldSize.x + worldSize.y) / 2f;
            int radiusPx = Mathf.RoundToInt(unit.visionRadius / mapSize * textureSize);
            if (radiusPx < 1) radiusPx = 1;

            DrawCircleOnTexture(px, py, radiusPx, Color.white);
            totalDrawn++;
        }

        drawTexture.Apply();
        Graphics.Blit(drawTexture, visTex);
        // The explored texture keeps every area seen before: this pass's view is laid over it.
        Color[] seen = drawTexture.GetPixels();
        RenderTexture.active = expTex;
        // Overwrites drawTexture with the current explored texture, which is why the new view was
        // copied into seen first.
        drawTexture.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
        RenderTexture.active = null;
        Color[] explored = drawTexture.GetPixels();
        // A pixel seen now (1) over an unexplored one (0) becomes 1; an explored pixel not seen
        // now stays 1.
        for (int i = 0; i < explored.Length; i++) if (seen[i].r > explored[i].r) explored[i] = seen[i];
        drawTexture.SetPixels(explored);
        drawTexture.Apply();
        Graphics.Blit(drawTexture, expTex);

        if (team == 1 && fogMaterialPlayer != null) UpdateMaterial(fogMaterialPlayer, visTex, expTex);
        else if (team == 2 && fogMaterialEnemy != null) UpdateMaterial(fogMaterialEnemy, visTex, expTex);

        if (showDebug && totalDrawn > 0)
            Debug.Log($"[FogOfWar] Команда {team}: нарисовано {totalDrawn} кругов");
    }

    /// <summary>
    /// Scans the square around the centre and keeps offsets with dx² + dy² ≤ r²; radius 1 lights
    /// the centre and its four neighbours.
    /// </summary>
    void DrawCircleOnTexture(int cx, int cy, int radius, Color color)
    {
        int radiusSquared = radius * radius;
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                if (dx * dx + dy * dy <= radiusSquared)
                {
                    int x = cx + dx;
                    int y = cy + dy;
                    if (x >= 0 && x < textureSize && y >= 0 && y < textureSize)
                        drawTexture.SetPixel(x, y, color);
                }
            }
        }
    }

    /// <summary>
    /// Ignores height; with offset (-500, -500), size (1000, 1000) and no correction, world (0, y,
    /// 250) gives (0.5, 0.75).
    /// </summary>
    public Vector2 WorldToUV(Vector3 worldPos)
    {
        float correctedX = worldPos.x + manualCorrection.x;
        float correctedZ = worldPos.z + manualCorrection.y;
        float u = (correctedX - worldOffset.x) / worldSize.x;
        float v = (correctedZ - worldOffset.y) / worldSize.y;
        return new Vector2(u, v);
    }

    /// <summary>
    /// Maps texture coordinates back to the ground plane at y = 0; it does not remove
    /// manualCorrection, so it inverts WorldToUV only while that correction is zero.
    /// </summary>
    public Vector3 UVToWorld(Vector2 uv)
    {
        float worldX = worldOffset.x + uv.x * worldSize.x;
        float worldZ = worldOffset.y + uv.y * worldSize.y;
        return new Vector3(worldX, 0, worldZ);
    }

    /// <summary>
    /// Team 1 reads the player texture and any other team value reads team 2's; a red value above
    /// 0.5 counts as visible.
    /// </summary>
    public bool IsPositionVisible(Vector3 worldPos, int detectedByTeam)
    {
        Vector2 uv = WorldToUV(worldPos);
        if (uv.x < 0 || uv.x > 1 || uv.y < 0 || uv.y > 1) return false;

        RenderTexture.active = detectedByTeam == 1 ? visibilityTexturePlayer : visibilityTextureEnemy;
        Texture2D tex = new Texture2D(1, 1);
        // The pixel is taken at uv times textureSize in the active texture's pixel space.
        tex.ReadPixels(new Rect(uv.x * textureSize, uv.y * textureSize, 1, 1), 0, 0);
        tex.Apply();
        RenderTexture.active = null;
        Color pixel = tex.GetPixel(0, 0);
        Destroy(tex);
        return pixel.r > 0.5f;
    }

    public void SetViewForTeam(int team)
    {
        // Before Start has built the mesh there is no renderer; team values other than 1 and 2 are
        // ignored.
        if (meshRenderer == null) return;
        if (currentViewTeam == team) return;

        if (team == 1 && fogMaterialPlayer != null)
        {
            meshRenderer.material = fogMaterialPlayer;
            currentViewTeam = 1;
            if (showDebug) Debug.Log("[FogOfWar] Переключено на туман игрока (team 1)");
        }
        else if (team == 2 && fogMaterialEnemy != null)
        {
            meshRenderer.material = fogMaterialEnemy;
            currentViewTeam = 2;
            if (showDebug) Debug.Log("[FogOfWar] Переключено на туман ИИ (team 2)");
        }
    }

    /// <summary>
    /// Sets a team's visibility and explored textures to white.
    /// </summary>
    public void RevealAllForTeam(int team)
    {
        // Sized from clearPixels so it always matches textureSize.
        Color[] litPixels = new Color[clearPixels.Length];
        for (int i = 0; i < litPixels.Length; i++) litPixels[i] = Color.white;
        drawTexture.SetPixels(litPixels);
        drawTexture.Apply();

        // A team value other than 1 or 2 only fills drawTexture and writes no fog texture.
        if (team == 1)
        {
            Graphics.Blit(drawTexture, visibilityTexturePlayer);
            Graphics.Blit(drawTexture, exploredTexturePlayer);
            UpdateMaterial(fogMaterialPlayer, visibilityTexturePlayer, exploredTexturePlayer);
        }
        else if (team == 2)
        {
            Graphics.Blit(drawTexture, visibilityTextureEnemy);
            Graphics.Blit(drawTexture, exploredTextureEnemy);
            UpdateMaterial(fogMaterialEnemy, visibilityTextureEnemy, exploredTextureEnemy);
        }
        // The next UpdateVisibility pass redraws what this team sees from unit positions; the whole
        // map stays explored.
        Debug.Log($"[FogOfWar] Вся карта открыта для команды {team}");
    }

    public void RevealAll()
    {
        RevealAllForTeam(1);
        RevealAllForTeam(2);
    }

    /// <summary>
    /// Release frees the render textures' GPU memory; drawTexture is a regular object and is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (visibilityTexturePlayer != null) visibilityTexturePlayer.Release();
        if (exploredTexturePlayer != null) exploredTexturePlayer.Release();
        if (visibilityTextureEnemy != null) visibilityTextureEnemy.Release();
        if (exploredTextureEnemy != null) exploredTextureEnemy.Release();
        if (drawTexture != null) Destroy(drawTexture);
    }

    /// <summary>
    /// Outlines the map rectangle at y = 0 as WorldToUV sees it, ignoring manualCorrection.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!showDebug) return;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(new Vector3(worldOffset.x + worldSize.x / 2, 0, worldOffset.y + worldSize.y / 2),
            new Vector3(worldSize.x, 0.1f, worldSize.y));
    }

    /// <summary>
    /// Debug buttons to switch the shown team or reveal the whole map, plus a 200-pixel preview of
    /// the shown team's visibility texture.
    /// </summary>
    void OnGUI()
    {
        if (!showDebug) return;
        if (GUI.Button(new Rect(10, 10, 120, 30), "Туман игрока")) SetViewForTeam(1);
        if (GUI.Button(new Rect(140, 10, 120, 30), "Туман ИИ")) SetViewForTeam(2);
        if (GUI.Button(new Rect(270, 10, 120, 30), "Открыть всё")) RevealAll();

        RenderTexture currentTex = currentViewTeam == 1 ? visibilityTexturePlayer : visibilityTextureEnemy;
        if (currentTex != null)
        {
            GUI.Box(new Rect(10, 50, 220, 220), $"Туман команды {currentViewTeam}");
            GUI.DrawTexture(new Rect(15, 75, 200, 200), currentTex);
        }
    }
}
