/*
 * Drives each game feature once along its ordinary path, on the scene the host builds, using
 * public members, host input commands and simulated time. GameTest's constructor resets the engine
 * and starts the program again for every test, so no test sees another's units or stocks. The
 * assembly runs tests one at a time because Engine and GameManager.Instance are static. Input goes
 * through Program.Command strings, with Mouse turning a world position into a screen point first.
 * Wait advances the engine so timed behaviour (larva breeding, regrowth, walking, fog passes,
 * corpse decay) can happen before the asserts.
 */
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>One test per job: the main path, through the scene's own objects.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void Economy_SpendingTakesFromTheStockTellsListenersAndShows()
    {
        (ResourceType, int)? told = null;
        // told keeps only the last event raised, so the assert checks the final type and total,
        // not how many events fired.
        GameManager.Instance.OnResourceChanged += (type, total) => told = (type, total);
        Assert.True(GameManager.Instance.SpendNectar(20));
        // One short Wait runs the engine before the on-screen label is read; from a stock of 50,
        // spending 20 must leave 30 in both the event and the label.
        Wait(0.02f);
        Assert.Equal((ResourceType.Nectar, 30), told);
        Assert.Equal("30", Find<TextMeshProUGUI>("nectarText").text);
    }

    [Fact]
    public void WinLossAndRestart_PanelsShowAndRestartBuildsAFreshScene()
    {
        // 1000 is far above the base's 200 hit points, so this one call destroys it, shows the
        // victory panel and stops time with a timeScale of 0.
        Find<HumanBase>("HumanBase").TakeDamage(1000);
        Assert.True(GameManager.Instance.victoryPanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        // The restart rebuilds the scene, so the HumanBase that Find returns afterwards is a new,
        // living object and the victory panel is hidden again.
        Program.Command("press btnRestart");
        Assert.False(GameManager.Instance.victoryPanel.activeSelf);
        Assert.True(Find<HumanBase>("HumanBase").isAlive);
        Wait(0.1f);
        // The rebuilt scene runs briefly first; the queen's death must then bring up the defeat
        // panel.
        Find<Queen>("Queen").TakeDamage(1000);
        Assert.True(GameManager.Instance.defeatPanel.activeSelf);
    }

    [Fact]
    public void Queen_BreedsALarvaAndSpendsItOnASpawnedUnit()
    {
        StopEnemyAI();
        Queen queen = Find<Queen>("Queen");
        // With the AI stopped, 5.1 s covers one larva's breeding time, so the label reads 1 before
        // the spawn spends that larva.
        Wait(5.1f);
        Assert.Equal("1", Find<TextMeshProUGUI>("larvaeText").text);
        Worker worker = queen.SpawnWorker().GetComponent<Worker>();
        // The new unit must stand near the queen, between 0.5 and 5 units away, and not inside
        // her.
        Assert.InRange(Vector3.Distance(worker.transform.position, queen.transform.position), 0.5f, 5f);
        Assert.Equal(0, queen.GetLarvaeCount());
        Assert.Equal(1, queen.currentPopulation);
    }

    [Fact]
    public void BaseProduction_HumanBaseSpawnsItsSideAndDepositsIntoTheStock()
    {
        StopEnemyAI();
        HumanBase humanBase = Find<HumanBase>("HumanBase");
        HumanSoldier soldier = humanBase.SpawnSoldier().GetComponent<HumanSoldier>();
        // Units from the human base belong to team 2.
        Assert.Equal(2, soldier.team);
        Assert.InRange(Vector3.Distance(soldier.transform.position, humanBase.transform.position), 0.5f, 5f);
        // The ring search finds free points, so the next unit stands elsewhere.
        Assert.NotEqual(soldier.transform.position, humanBase.SpawnSoldier().transform.position);
        Assert.Equal(2, humanBase.currentPopulation);
        // Depositing 7 wood into the starting stock of 20 gives 27.
        humanBase.DepositResources(wood: 7);
        Assert.Equal(27, GameManager.Instance.Wood);
    }

    [Fact]
    public void OrderPanel_OpensAndOrdersAWorkerForNectar()
    {
        StopEnemyAI();
        // The 5.1 s wait breeds one larva, which the worker button needs; the order then costs 10
        // nectar, taking the label from 50 to 40.
        Wait(5.1f);
        Program.Command("press btnMenu");
        Assert.True(Find<UIManager>("UIManager").orderPanel.activeSelf);
        Program.Command("press btnWorker");
        Assert.Single(Object.FindObjectsOfType<Worker>());
        Assert.Equal("40", Find<TextMeshProUGUI>("nectarText").text);
    }

    [Fact]
    public void Selection_ClickOnOwnUnitSelectsAndOutlinesIt()
    {
        // The Wait before the click lets the engine run with the new worker in the scene; the
        // click must then select exactly this worker and turn its Outline component on.
        Worker worker = Spawn<Worker>(Find<Queen>("Queen").workerPrefab, -25f, 0f);
        Wait(0.5f);
        Mouse("click", worker.transform.position);
        Assert.Equal(new[] { worker.gameObject }, Find<UnitSelector>("UnitSelector").GetSelectedUnits());
        Assert.True(worker.GetComponent<Outline>().enabled);
    }

    [Fact]
    public void Orders_RightClickOnGroundSendsTheSelectedUnitThere()
    {
        Worker worker = Spawn<Worker>(Find<Queen>("Queen").workerPrefab, -25f, 0f);
        Wait(0.5f);
        Mouse("click", worker.transform.position);
        // A left click selects, then a right click on empty ground 8 units away must bring the
        // worker within 0.1 of that point inside 2 s.
        Mouse("rclick", new Vector3(-25f, 0f, -8f));
        Wait(2f);
        Assert.InRange(Vector3.Distance(worker.transform.position, new Vector3(-25f, 0f, -8f)), 0f, 0.1f);
    }

    [Fact]
    public void Movement_ScoutWalksAtItsSpeedAndStopsOnArrival()
    {
        Scout scout = Spawn<Scout>(Find<Queen>("Queen").scoutPrefab, -25f, 0f);
        Wait(0.02f);
        scout.MoveTo(new Vector3(-25f, 0f, 20f));
        Wait(1f);
        // After 1 s the scout has gone about 8 of the 20 units, so it walks near 8 units a second.
        Assert.InRange(scout.transform.position.z, 7.9f, 8.1f);
        Wait(3f);
        // Three more seconds end the trip exactly on the target, with no overshoot and movement
        // reported as stopped.
        Assert.Equal(new Vector3(-25f, 0f, 20f), scout.transform.position);
        Assert.False(scout.GetMoveAbility().IsMoving());
    }

    [Fact]
    public void Gathering_WorkerAndPeasantFillUpAndDeliverToTheirBase()
    {
        StopEnemyAI();
        Queen queen = Find<Queen>("Queen");
        HumanBase humanBase = Find<HumanBase>("HumanBase");
        Worker worker = Spawn<Worker>(queen.workerPrefab, -27f, 0f);
        HumanPeasant peasant = Spawn<HumanPeasant>(humanBase.workerPrefab, 27f, 0f);
        Wait(0.5f);
        Mouse("click", worker.transform.position);
        // The worker gets its order through a right click on the zone and the peasant through
        // GatherResource directly, so both order paths are covered.
        Mouse("rclick", Find<ResourceZone>("Aphid").transform.position);
        peasant.GatherResource(Find<ResourceZone>("Tree"));
        // In 15 s each brings one load of 5 back to its own side's store and ends with empty
        // hands.
        Wait(15f);
        Assert.Equal(5, queen.storedNectar);
        Assert.Equal(5, humanBase.storedWood);
        Assert.False(worker.HasResources() || peasant.HasResources());
    }

    [Fact]
    public void Combat_OrderedSoldierKillsAnEnemyWhichLeavesACorpse()
    {
        StopEnemyAI();
        Soldier soldier = Spawn<Soldier>(Find<Queen>("Queen").soldierPrefab, 0f, 0f);
        HumanPeasant peasant = Spawn<HumanPeasant>(Find<HumanBase>("HumanBase").workerPrefab, 8f, 0f);
        Wait(0.5f);
        Mouse("click", soldier.transform.position);
        Mouse("rclick", peasant.transform.position);
        // It heads straight for the ring around its target, never off the line between them.
        for (int frame = 0; frame < 60; frame++)
        {
            // Sixty frames of 0.02 s cover the first 1.2 s of the approach; both units sit on z 0,
            // so any sideways step would break the range.
            Wait(0.02f);
            Assert.InRange(soldier.transform.position.z, -0.01f, 0.01f);
        }
        // Nineteen more seconds let the soldier kill the peasant, whose Corpse clone must lie
        // exactly where it died and hold 100 meat.
        Wait(19f);
        Assert.False(peasant.isAlive);
        Corpse corpse = Find<Corpse>("Corpse(Clone)");
        Assert.Equal(new Vector3(8f, 0f, 0f), corpse.transform.position);
        Assert.Equal(100, corpse.meatAmount);

        // An order on a unit whose object is destroyed ends, so the soldier takes on the next enemy.
        Vector3 at = soldier.transform.position;
        // Both peasants are 3 units from the soldier, inside its range of 5, so the second can be
        // engaged without any order.
        HumanPeasant gone = Spawn<HumanPeasant>(Find<HumanBase>("HumanBase").workerPrefab, at.x, at.z + 3f);
        Wait(0.1f);
        soldier.AttackTarget(gone);
        // The target is destroyed right after the order, before any frame runs with it.
        Object.Destroy(gone.gameObject);
        HumanPeasant next = Spawn<HumanPeasant>(Find<HumanBase>("HumanBase").workerPrefab, at.x, at.z - 3f);
        Wait(3f);
        // Any damage at all removes "HP: 100/" from the tooltip, which shows the soldier has moved
        // on to the next peasant.
        Assert.DoesNotContain("HP: 100/", next.GetTooltipText());
    }

    [Fact]
    public void Corpses_DecayAwayUnlessAUnitWalksIntoOne()
    {
        GameObject corpse = Resources.Load<GameObject>("Corpse");
        GameObject left = Object.Instantiate(corpse, new Vector3(-25f, 0f, 10f), Quaternion.identity);
        GameObject walkedInto = Object.Instantiate(corpse, new Vector3(-25f, 0f, 5f), Quaternion.identity);
        Worker worker = Spawn<Worker>(Find<Queen>("Queen").workerPrefab, -25f, 0f);
        // One frame lets the worker start up before it is ordered to walk onto the nearer corpse.
        Wait(0.02f);
        worker.MoveTo(walkedInto.transform.position);
        Wait(2f);
        // Walking into the corpse collects it: the meat stock goes from its starting 10 to 15 and
        // the corpse object is gone.
        Assert.Equal(15, GameManager.Instance.Meat);
        Assert.True(walkedInto == null);
        // The untouched corpse shrinks as it decays, and 29 s more, 31 in all, outlast its decay
        // so it is destroyed.
        Assert.True(left != null && left.transform.localScale.x < 1f);
        Wait(29f);
        Assert.True(left == null);
    }

    [Fact]
    public void ResourceZones_CollectShrinksAndCreditsRegrowsAndLightsOnHover()
    {
        StopEnemyAI();
        ResourceZone tree = Find<ResourceZone>("Tree");
        Renderer look = tree.GetComponent<Renderer>();
        Color full = look.material.color;
        // Collecting 50 from the tree returns 50 and adds it straight to the wood stock, 20 to 70;
        // the tree shrinks and its colour changes with the amount left.
        Assert.Equal(50, tree.CollectResource(50));
        Assert.Equal(70, GameManager.Instance.Wood);
        Assert.True(tree.transform.localScale.x < 5f && !look.material.color.Equals(full));
        // 2.1 s of regrowth takes the 50 left to 52.
        Wait(2.1f);
        Assert.Equal(52, tree.currentAmount);
        Mouse("move", tree.transform.position);
        // Hovering over the zone colours it yellow, replacing the amount-based colour.
        Assert.Equal(Color.yellow, look.material.color);
    }

    [Fact]
    public void EnemyAI_BuildsUpGathersAndAttacksASeenAntUnit()
    {
        // The AI runs untouched for 25 s: it fills up to 3 peasants, recruits at least one
        // soldier, gathers wood past its starting 20, and kills a worker placed at x 15 once it is
        // seen.
        Worker worker = Spawn<Worker>(Find<Queen>("Queen").workerPrefab, 15f, 0f);
        Wait(25f);
        Assert.Equal(3, Object.FindObjectsOfType<HumanPeasant>().Length);
        Assert.NotEmpty(Object.FindObjectsOfType<HumanSoldier>());
        Assert.True(GameManager.Instance.Wood > 20);
        Assert.False(worker.isAlive);
    }

    [Fact]
    public void FogOfWar_EachTeamSeesItsOwnSideViewSwitchesAndRevealLastsOnePass()
    {
        FogOfWarRenderer fog = FogOfWarRenderer.Instance;
        fog.showDebug = true; // as the program started with --fog-debug
        Vector3 queen = new Vector3(-30f, 0f, 0f), humans = new Vector3(30f, 0f, 0f), far = new Vector3(0f, 0f, 40f);
        Vector3 seenOnce = new Vector3(0f, 0f, 30f);
        Scout scout = Spawn<Scout>(Find<Queen>("Queen").scoutPrefab, seenOnce.x, seenOnce.z);
        // 0.4 s lets at least one fog pass run; each team then sees its own base and not the
        // other's.
        Wait(0.4f);
        Assert.True(fog.IsPositionVisible(queen, 1) && fog.IsPositionVisible(humans, 2));
        Assert.False(fog.IsPositionVisible(queen, 2) || fog.IsPositionVisible(humans, 1));
        // Where the scout has been stays explored after it leaves.
        scout.MoveTo(new Vector3(-25f, 0f, 30f));
        // After 3.5 s the scout has left seenOnce, which is no longer seen now.
        Wait(3.5f);
        Assert.False(fog.IsPositionVisible(seenOnce, 1));
        // The explored map is read back from a render texture: WorldToUV scaled by textureSize
        // gives the texel under seenOnce, and a red channel above half marks it explored.
        RenderTexture.active = (RenderTexture)fog.fogMaterialPlayer.GetTexture("_ExploredTexture");
        Vector2 uv = fog.WorldToUV(seenOnce) * fog.textureSize;
        var texel = new Texture2D(1, 1);
        texel.ReadPixels(new Rect(uv.x, uv.y, 1, 1), 0, 0);
        Assert.True(texel.GetPixel(0, 0).r > 0.5f);
        Program.Command("click 200 695"); // "Туман ИИ"
        // This button switches the fog mesh to the enemy team's material.
        Assert.Same(fog.fogMaterialEnemy, fog.GetComponent<MeshRenderer>().material);
        Program.Command("click 330 695"); // "Открыть всё"
        // Reveal-all makes the far point visible for both teams at once, and the next pass, within
        // 0.4 s, hides it again.
        Assert.True(fog.IsPositionVisible(far, 1) && fog.IsPositionVisible(far, 2));
        Wait(0.4f);
        Assert.False(fog.IsPositionVisible(far, 1) || fog.IsPositionVisible(far, 2));
    }

    [Fact]
    public void UnitVisibility_EnemyInTheFogIsHiddenUntilAnAntSeesIt()
    {
        StopEnemyAI();
        HumanSoldier enemy = Spawn<HumanSoldier>(Find<HumanBase>("HumanBase").soldierPrefab, 15f, 0f);
        HumanPeasant peasant = Spawn<HumanPeasant>(Find<HumanBase>("HumanBase").workerPrefab, 15f, 2f);
        Wait(0.5f);
        foreach (Component unit in new Component[] { enemy, peasant })
            Assert.False(unit.GetComponent<Renderer>().enabled || unit.GetComponent<Collider>().enabled);
        Spawn<Scout>(Find<Queen>("Queen").scoutPrefab, 5f, 0f);
        // A scout at x 5 sees both within 0.7 s, which turns renderer and collider back on.
        Wait(0.7f);
        foreach (Component unit in new Component[] { enemy, peasant })
            Assert.True(unit.GetComponent<Renderer>().enabled && unit.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void Tooltip_ShowsOnHoverRefreshesAndHidesWhenTheMouseLeaves()
    {
        Queen queen = Find<Queen>("Queen");
        Tooltip tip = Tooltip.Instance;
        // Each Wait runs the engine before the hover and after the damage, so the refreshed text
        // can be checked.
        Wait(0.6f);
        Mouse("move", queen.transform.position);
        Assert.True(tip.tooltipPanel.activeSelf);
        string before = tip.tooltipText.text;
        // The tooltip is the unit's name line and then "HP: current/max"; the queen starts at 300
        // of 300.
        Assert.Equal("Королева\nHP: 300/300", before);
        queen.TakeDamage(10);
        Wait(0.6f);
        Assert.NotEqual(before, tip.tooltipText.text);
        Assert.Equal(queen.GetTooltipText(), tip.tooltipText.text);
        // Moving the mouse onto empty ground hides the panel.
        Mouse("move", new Vector3(0f, 0f, -40f));
        Assert.False(tip.tooltipPanel.activeSelf);
    }

    [Fact]
    public void DropdownSample_ButtonShowsBothChosenValues()
    {
        // Each pick sets one dropdown's value; the button writes both chosen values into the text.
        Program.Command("pick dropdown 2");
        Program.Command("pick dropdownPlaceholder 1");
        Program.Command("press btnDropdown");
        Assert.Equal("Selected values:\n2 - 1", Find<TextMeshProUGUI>("dropdownText").text);
    }
}
