/*
 * Pins down the rules under each game feature: limits, refusals, clamping, ordering and edge
 * cases, one small test class per area, each test on the fresh scene GameTest builds. RuleTest
 * adds lookups of the scene's main objects, reads hit points back out of tooltip text, drags a
 * selection box around a world point and measures a unit's angle around a centre. Many tests first
 * stop the enemy AI so its recruiting and spending cannot change stocks or units mid-test. Numbers
 * in the asserts follow from starting stocks of 50 nectar, 20 wood and 10 meat.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules, branches and error paths under the jobs; the main path of each job is in JobTests.
/// </summary>
public abstract class RuleTest : GameTest
{
    /// <summary>
    /// Each of these properties runs a fresh search on every read, so it never holds an object from
    /// before a restart.
    /// </summary>
    protected static Queen Queen => Find<Queen>("Queen");
    protected static HumanBase HumanBase => Find<HumanBase>("HumanBase");
    protected static GameManager Gm => GameManager.Instance;
    protected static List<GameObject> Selected => Find<UnitSelector>("UnitSelector").GetSelectedUnits();

    /// <summary>
    /// Reads the first "HP: n" in the tooltip, allowing a minus sign; a tooltip with no HP line
    /// gives an empty group, and int.Parse then throws FormatException.
    /// </summary>
    protected static int Hp(Entity e) =>
        int.Parse(Regex.Match(((ITooltipProvider)e).GetTooltipText(), @"HP: (-?\d+)").Groups[1].Value);

    /// <summary>Left-button drag over a 4 x 4 box around a world point.</summary>
    protected static void DragAround(Vector3 p)
    {
        // The box corners lie 2 units either side of the point in x and z, each projected to the
        // screen on its own.
        Vector3 a = Camera.main.WorldToScreenPoint(p + new Vector3(-2f, 0f, -2f)), b = Camera.main.WorldToScreenPoint(p + new Vector3(2f, 0f, 2f));
        // Invariant formatting keeps a decimal point in the coordinates whatever the machine's
        // culture.
        Program.Command(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
    }

    /// <summary>Angle in degrees of a unit around a centre, counter-clockwise from +x.</summary>
    protected static float AngleAround(Component unit, Vector3 centre) =>
        MathF.Atan2(unit.transform.position.z - centre.z, unit.transform.position.x - centre.x) * 180f / MathF.PI;
}

public class EconomyRules : RuleTest
{
    [Fact]
    public void SpendingNeverOverdrawsAndAddingClampsAtZero()
    {
        // 51 is one more than the 50 in stock, so the spend is refused and nothing is taken;
        // exactly 50 succeeds and leaves 0.
        Assert.False(Gm.SpendResource(ResourceType.Nectar, 51));
        Assert.Equal(50, Gm.Nectar);
        Assert.True(Gm.SpendResource(ResourceType.Nectar, 50));
        Assert.Equal(0, Gm.Nectar);

        var totals = new List<int>();
        Gm.OnResourceChanged += (type, total) => totals.Add(total);
        // Adding -100 to 10 meat would give -90; the total clamps to 0 and a single event reports
        // 0.
        Gm.AddResource(ResourceType.Meat, -100);
        Assert.Equal(0, Gm.Meat);
        Assert.Equal(new[] { 0 }, totals);
    }

    [Fact]
    public void StocksFreezeOnceTheGameIsOver()
    {
        int events = 0;
        Gm.OnResourceChanged += (type, total) => events++;
        // A loss ends the game; after it, neither adding nor spending changes a stock or raises an
        // event.
        Gm.GameOver(false);

        Gm.AddResource(ResourceType.Nectar, 10);
        Assert.False(Gm.SpendResource(ResourceType.Wood, 5));
        Assert.Equal(50, Gm.Nectar);
        Assert.Equal(20, Gm.Wood);
        Assert.Equal(0, events);
    }
}

public class GameEndRules : RuleTest
{
    [Fact]
    public void DefeatOutranksVictoryInTheSameCheck()
    {
        // Setting the flags directly, without Die, leaves the outcome to the periodic check that
        // the 1.1 s Wait lets run; with both sides dead, defeat is shown and victory is not.
        Queen.isAlive = false;
        HumanBase.isAlive = false;
        Wait(1.1f);

        Assert.True(Gm.defeatPanel.activeSelf);
        Assert.False(Gm.victoryPanel.activeSelf);
    }

    [Fact]
    public void TheFirstResultStands()
    {
        // Defeat is settled first, so destroying the base afterwards leaves the victory panel
        // hidden.
        Gm.GameOver(false);
        HumanBase.TakeDamage(1000);
        Wait(0.1f);

        Assert.False(HumanBase.isAlive);
        Assert.True(Gm.defeatPanel.activeSelf);
        Assert.False(Gm.victoryPanel.activeSelf);
    }

    [Fact]
    public void TheQueenTakesHerOwnUnitsWithHer()
    {
        StopEnemyAI();
        Queen queen = Queen;
        // A 0.1 s breeding interval gives the queen a larva within 0.2 s for the owned spawn.
        queen.larvaeProductionInterval = 0.1f;
        Wait(0.2f);
        // owned comes through the queen's SpawnUnit; stray is only instantiated, so the queen's
        // death kills the first and spares the second.
        Worker owned = queen.SpawnUnit(queen.workerPrefab, new Vector3(-25f, 0f, 5f)).GetComponent<Worker>();
        Worker stray = Spawn<Worker>(queen.workerPrefab, -25f, -5f);

        queen.Die();

        Assert.False(owned.isAlive);
        Assert.True(stray.isAlive);
        Assert.True(Gm.defeatPanel.activeSelf);
    }
}

public class ProductionRules : RuleTest
{
    [Fact]
    public void QueenNeedsALarvaAndRoomAndSpendsNothingWhenRefused()
    {
        StopEnemyAI();
        Queen queen = Queen;
        var at = new Vector3(-25f, 0f, 0f);
        // The queen starts with no larvae, so the first spawn is refused and leaves no worker
        // behind.
        Assert.Null(queen.SpawnUnit(queen.workerPrefab, at));
        Assert.Empty(Object.FindObjectsOfType<Worker>());

        queen.larvaeProductionInterval = 0.1f;
        Wait(0.25f);
        // 0.25 s at one larva per 0.1 s gives 2.
        Assert.Equal(2, queen.GetLarvaeCount());
        // At full population the spawn is refused and neither larva is spent.
        queen.currentPopulation = queen.maxPopulation;
        Assert.Null(queen.SpawnUnit(queen.workerPrefab, at));
        Assert.Equal(2, queen.GetLarvaeCount());

        // One free place: the spawn succeeds and spends a larva, after which the population is
        // full and the next spawn is refused.
        queen.currentPopulation = queen.maxPopulation - 1;
        Assert.NotNull(queen.SpawnUnit(queen.workerPrefab, at));
        Assert.Equal(1, queen.GetLarvaeCount());
        Assert.Null(queen.SpawnUnit(queen.workerPrefab, at));

        // Two more seconds would add 20 larvae at 0.1 s each to the 1 left, but the count stops at
        // 10.
        Wait(2f);
        Assert.Equal(10, queen.GetLarvaeCount());
    }

    [Fact]
    public void BaseRefusesPastTheCapAndPrefabsWithoutAUnit()
    {
        StopEnemyAI();
        HumanBase humanBase = HumanBase;
        // A null prefab is refused.
        Assert.Null(humanBase.SpawnUnit(null));
        // A prefab with a collider but no unit component is refused too and adds nothing to the
        // population.
        GameObject rock = Engine.Prefab("Rock");
        rock.AddComponent<BoxCollider>();
        Assert.Null(humanBase.SpawnUnit(rock));
        Assert.Equal(0, humanBase.currentPopulation);

        // At the cap, SpawnWorker is refused as well.
        humanBase.currentPopulation = humanBase.maxPopulation;
        Assert.Null(humanBase.SpawnWorker());
        // After a frame neither a peasant nor a Rock clone exists, so refused spawns leave no
        // object behind.
        Wait(0.1f);
        Assert.Empty(Object.FindObjectsOfType<HumanPeasant>());
        Assert.DoesNotContain(Engine.Objects, go => go.name == "Rock(Clone)");
    }
}

public class CombatRules : RuleTest
{
    [Fact]
    public void ArmourCutsUnitDamageDownToOneButBuildingsTakeItAll()
    {
        StopEnemyAI();
        Soldier soldier = Spawn<Soldier>(Queen.soldierPrefab, 0f, -40f);
        soldier.armor = 3;
        // Armour 3 turns 10 damage into 7, taking 100 to 93; armour 12 would give -2, which is
        // raised to 1, taking 93 to 92.
        soldier.TakeDamage(10);
        Assert.Equal(93, Hp(soldier));
        soldier.armor = 12;
        soldier.TakeDamage(10);
        Assert.Equal(92, Hp(soldier));

        // The base ignores armour and loses the full 10, 200 to 190.
        HumanBase.TakeDamage(10);
        Assert.Equal(190, Hp(HumanBase));
    }

    [Fact]
    public void EachAttackerTakesTheNextFreeSlotAroundItsTarget()
    {
        StopEnemyAI();
        Vector3 centre = HumanBase.transform.position;
        GameObject prefab = Queen.soldierPrefab;
        // Both start just inside the ring (radius 0.5 + range 2, from the base's centre 1 above the
        // ground), well away from the slots at 0° and 30°.
        Soldier first = Spawn<Soldier>(prefab, centre.x, 1.85f);
        Soldier second = Spawn<Soldier>(prefab, centre.x - 0.32f, 1.82f);
        Wait(0.02f);
        // first is ordered before second, so it takes the slot at 0° and second the next one, at
        // 30°.
        first.AttackTarget(HumanBase);
        second.AttackTarget(HumanBase);
        Wait(2f);

        Assert.InRange(AngleAround(first, centre), -5f, 18f);
        Assert.InRange(AngleAround(second, centre), 25f, 48f);
        // second ends about on the ring's 2.5 radius, not merely near its slot's angle.
        Assert.InRange(Vector3.Distance(second.transform.position, centre), 2.2f, 2.8f);

        // Leaving frees the slot for the next attacker.
        first.MoveTo(new Vector3(40f, 0f, 20f));
        // third starts below the base, mirroring first, and lands in the freed 0° slot; its range
        // leans negative because it comes from below.
        Soldier third = Spawn<Soldier>(prefab, centre.x, -1.85f);
        Wait(0.02f);
        third.AttackTarget(HumanBase);
        Wait(2f);
        Assert.InRange(AngleAround(third, centre), -18f, 5f);
    }
}

public class SoldierRules : RuleTest
{
    [Fact]
    public void IdleSoldiersEngageOnlyEnemiesWithinRange()
    {
        StopEnemyAI();
        GameObject soldier = Queen.soldierPrefab, peasant = HumanBase.workerPrefab;
        // Left pair: the peasant is 4 units away, inside the range of 5; the friendly worker 1.5
        // units away must not be hit.
        Spawn<Soldier>(soldier, -10f, -40f);
        HumanPeasant near = Spawn<HumanPeasant>(peasant, -6f, -40f);
        Worker friend = Spawn<Worker>(Queen.workerPrefab, -10f, -38.5f);
        // Right pair: the peasant is 6 units away, outside the range, so it stays at full health.
        Spawn<Soldier>(soldier, 10f, -40f);
        HumanPeasant far = Spawn<HumanPeasant>(peasant, 16f, -40f);
        Wait(3f);

        Assert.True(Hp(near) < 100);
        Assert.Equal(100, Hp(far));
        Assert.Equal(100, Hp(friend));
    }

    [Fact]
    public void AMoveOrderCancelsAForcedAttack()
    {
        StopEnemyAI();
        Soldier soldier = Spawn<Soldier>(Queen.soldierPrefab, 0f, -40f);
        HumanPeasant peasant = Spawn<HumanPeasant>(HumanBase.workerPrefab, 3f, -40f);
        // The forced attack on a peasant 3 units away must draw blood within 2 s.
        soldier.AttackTarget(peasant);
        Wait(2f);
        int hp = Hp(peasant);
        Assert.True(hp < 100);

        var destination = new Vector3(0f, 0f, -20f);
        // The move order ends the attack: 5 s later the soldier is at the destination and the
        // peasant's hit points have not changed.
        soldier.MoveTo(destination);
        Wait(5f);
        Assert.True(Vector3.Distance(soldier.transform.position, destination) < 0.3f);
        Assert.Equal(hp, Hp(peasant));
    }
}

public class CorpseRules : RuleTest
{
    [Fact]
    public void CollectingLateCostsMeatAndCountsOnce()
    {
        StopEnemyAI();
        var prefab = Resources.Load<GameObject>("Corpse");
        Corpse halfway = Spawn<Corpse>(prefab, 0f, 40f);
        halfway.meatAmount = 100;
        // A 10 s decay is set on a 100-meat corpse and it is collected 5 s in, halfway.
        halfway.SetDecayTime(10f);
        Wait(5f);

        halfway.Collect();
        halfway.Collect();
        // Starting 10 plus 85 from the halfway collection; the second Collect adds nothing.
        Assert.Equal(10 + 85, Gm.Meat);
        // The collected corpse is destroyed within 0.6 s.
        Wait(0.6f);
        Assert.True(halfway == null);
    }
}

public class ZoneRules : RuleTest
{
    [Fact]
    public void SizeStepsWithTheAmountAndCollectingNeverOverdraws()
    {
        ResourceZone zone = Find<ResourceZone>("Aphid");
        // The aphid holds 100; with 37 left its scale is 2.3 wide and 0.58 high.
        Assert.Equal(63, zone.CollectResource(63));
        Assert.Equal(2.3f, zone.transform.localScale.x, 3);
        Assert.Equal(0.58f, zone.transform.localScale.y, 3);

        // Asking for 50 of 37 returns 37 and empties the zone, whose width drops to 0.5; an empty
        // zone returns 0.
        Assert.Equal(37, zone.CollectResource(50));
        Assert.Equal(0, zone.currentAmount);
        Assert.Equal(0.5f, zone.transform.localScale.x, 3);
        Assert.Equal(0, zone.CollectResource(5));
        // Only what was taken is credited: 50 + 63 + 37 = 150 nectar.
        Assert.Equal(150, Gm.Nectar);
    }

    [Fact]
    public void AnEmptiedZoneWaitsTheFullRegenDelay()
    {
        ResourceZone zone = Find<ResourceZone>("Aphid");
        // Half the 100 is taken and 0.9 s passes before the other 50 empties the zone.
        zone.CollectResource(50);
        Wait(0.9f);
        Assert.Equal(50, zone.CollectResource(100));
        // Emptied, the zone stays at 0 for 2.9 s and gains its first unit only by 3.1 s.
        Wait(2.9f);
        Assert.Equal(0, zone.currentAmount);
        Wait(0.2f);
        Assert.Equal(1, zone.currentAmount);
    }
}

public class GatherRules : RuleTest
{
    [Fact]
    public void CarryStopsAtCapacityAndAnEmptyZoneEndsGathering()
    {
        StopEnemyAI();
        ResourceZone stone = Find<ResourceZone>("Stone"), tree = Find<ResourceZone>("Tree");
        // Regrowth is off so amounts stay fixed, and each collection takes 4.
        foreach (ResourceZone z in new[] { stone, tree }) { z.enableRegen = false; z.collectAmount = 4; }
        // 98 of the tree's 100 are taken, leaving it 2.
        tree.CollectResource(98);
        Worker full = Spawn<Worker>(Queen.workerPrefab, 20f, -15f);
        Worker partial = Spawn<Worker>(Queen.workerPrefab, 20f, 15f);
        Wait(0.02f);
        full.GatherResource(stone);
        partial.GatherResource(tree);
        Wait(2.5f);

        // The worker carries at most 5: 4 and then 1, taking the stone from 100 to 95.
        Assert.Equal(5, full.GetCarryAmount());
        Assert.Equal(95, stone.currentAmount);
        // The tree's last 2 fill the partial load, and the empty tree ends gathering.
        Assert.Equal(2, partial.GetCarryAmount());
        Assert.False(partial.gatherAbility.IsGathering);
    }
}

public class SelectionRules : RuleTest
{
    [Fact]
    public void BoxesReplaceTheSelectionUnlessShiftIsHeldAndSkipOtherTeams()
    {
        StopEnemyAI();
        Worker left = Spawn<Worker>(Queen.workerPrefab, -10f, 30f);
        Worker right = Spawn<Worker>(Queen.workerPrefab, 10f, 30f);
        // This peasant lies inside the box dragged around left, but other teams are never boxed.
        Spawn<HumanPeasant>(HumanBase.workerPrefab, -9f, 31f);
        Wait(0.5f);

        DragAround(left.transform.position);
        Assert.Equal(new[] { left.gameObject }, Selected);
        DragAround(right.transform.position);
        Assert.Equal(new[] { right.gameObject }, Selected);

        // With Shift held, a box adds to the selection and a click on empty ground keeps it.
        Program.Command("hold LeftShift");
        DragAround(left.transform.position);
        Assert.Equal(2, Selected.Count);
        Mouse("click", new Vector3(0f, 0f, 40f));
        Assert.Equal(2, Selected.Count);

        Program.Command("release LeftShift");
        // Without Shift, the same click clears the selection.
        Mouse("click", new Vector3(0f, 0f, 40f));
        Assert.Empty(Selected);
    }
}

public class OrderRules : RuleTest
{
    [Fact]
    public void RightClickOnAnEnemyAttacksWithSoldiersAndWalksOthersThere()
    {
        StopEnemyAI();
        Soldier soldier = Spawn<Soldier>(Queen.soldierPrefab, -5f, -35f);
        soldier.autoAttackRange = 0f; // only the order may start a fight
        Worker worker = Spawn<Worker>(Queen.workerPrefab, -5f, -37f);
        HumanPeasant enemy = Spawn<HumanPeasant>(HumanBase.workerPrefab, 1f, -35f);
        Wait(0.5f);
        // The box around z -36 covers z -35 and z -37, selecting the soldier and the worker
        // together.
        DragAround(new Vector3(-5f, 0f, -36f));
        Assert.Equal(2, Selected.Count);

        // One right click on an enemy makes the soldier attack while the worker walks onto the
        // enemy's spot.
        Mouse("rclick", enemy.transform.position);
        Wait(3f);
        Assert.True(Hp(enemy) < 100);
        Assert.True(Vector3.Distance(worker.transform.position, enemy.transform.position) < 0.5f);
    }

    [Fact]
    public void ADepletedZoneIsOnlyGround()
    {
        StopEnemyAI();
        ResourceZone aphid = Find<ResourceZone>("Aphid");
        // Collecting 100 empties the aphid.
        aphid.CollectResource(100);
        Worker worker = Spawn<Worker>(Queen.workerPrefab, -20f, 5f);
        Wait(0.5f);
        DragAround(worker.transform.position);

        // A right click on the empty zone is a plain move: no gathering starts, and the worker
        // walks there.
        Mouse("rclick", aphid.transform.position);
        Assert.False(worker.gatherAbility.IsGathering);
        Wait(3f);
        Assert.True(Vector3.Distance(worker.transform.position, aphid.transform.position) < 1f);

        // A zone that still holds some starts gathering at once.
        Mouse("rclick", Find<ResourceZone>("Meat").transform.position);
        Assert.True(worker.gatherAbility.IsGathering);
    }

    [Fact]
    public void HoldingQTurnsASoldiersMoveIntoAttackMove()
    {
        StopEnemyAI();
        Soldier plain = Spawn<Soldier>(Queen.soldierPrefab, -10f, -29f);
        Soldier attacking = Spawn<Soldier>(Queen.soldierPrefab, -10f, -36f);
        HumanPeasant enemy = Spawn<HumanPeasant>(HumanBase.workerPrefab, 0f, -32f);
        Wait(0.5f);

        // Each straight path passes within the soldiers' range of 5 of the enemy.
        DragAround(plain.transform.position);
        // A plain move passes the enemy without harming it.
        Mouse("rclick", new Vector3(10f, 0f, -29f));
        Wait(4.5f);
        Assert.True(Vector3.Distance(plain.transform.position, new Vector3(10f, 0f, -29f)) < 0.3f);
        Assert.Equal(100, Hp(enemy));

        DragAround(attacking.transform.position);
        // Q is held only for the right click and released before any frame runs, so the order
        // itself carries the attack-move.
        Program.Command("hold Q");
        Mouse("rclick", new Vector3(10f, 0f, -36f));
        Program.Command("release Q");
        Wait(4f);
        Assert.True(Hp(enemy) < 100);
    }
}

public class UiRules : RuleTest
{
    /// <summary>
    /// A button counts as enabled when interactable is set.
    /// </summary>
    static bool On(string button) => Find<Button>(button).interactable;

    [Fact]
    public void QueenOrderButtonsNeedALarvaAndTheirCost()
    {
        StopEnemyAI();
        Program.Command("press btnMenu");
        // With no larva, all three order buttons are off whatever the stock.
        Assert.False(On("btnWorker") || On("btnScout") || On("btnSoldier"));

        Queen.larvaeProductionInterval = 0.1f;
        // Spending 40 of 50 nectar leaves 10, enough for a worker.
        Gm.SpendResource(ResourceType.Nectar, 40);
        Wait(0.2f);
        Assert.True(On("btnWorker"));
        Gm.AddResource(ResourceType.Nectar, 4);
        // 14 nectar is short for a scout, 15 is enough.
        Assert.False(On("btnScout"));
        Gm.AddResource(ResourceType.Nectar, 1);
        Assert.True(On("btnScout"));
        Assert.False(On("btnSoldier"));

        // 30 nectar and 5 meat enable the soldier; dropping either by one turns it off again.
        Gm.AddResource(ResourceType.Nectar, 15);
        Gm.SpendResource(ResourceType.Meat, 5);
        Assert.True(On("btnSoldier"));
        Gm.SpendResource(ResourceType.Meat, 1);
        Assert.False(On("btnSoldier"));
        Gm.AddResource(ResourceType.Meat, 1);
        Gm.SpendResource(ResourceType.Nectar, 1);
        Assert.False(On("btnSoldier"));
        // The builder button stays off throughout.
        Assert.False(On("btnBuilder"));
    }

    [Fact]
    public void DropdownSampleAsksForAChoiceOfThePlaceholderDropdown()
    {
        TextMeshProUGUI text = Find<TextMeshProUGUI>("dropdownText");
        Program.Command("press btnDropdown");
        Assert.Equal("Error: Please make a selection", text.text);
        // Choosing only the first dropdown still gives the error; the placeholder dropdown must be
        // chosen too, and 0 counts as a choice.
        Program.Command("pick dropdown 2");
        Program.Command("press btnDropdown");
        Assert.Equal("Error: Please make a selection", text.text);
        Program.Command("pick dropdownPlaceholder 0");
        Program.Command("press btnDropdown");
        Assert.Equal("Selected values:\n2 - 0", text.text);
    }
}

public class FogRules : RuleTest
{
    [Fact]
    public void OnlyTheGroundIsSeenAndOnlyFromOnIt()
    {
        StopEnemyAI();
        // A team 1 eye placed off the ground sees nothing at all.
        VisionComponent eye = new GameObject("Eye").AddComponent<VisionComponent>();
        eye.transform.position = new Vector3(62f, 0f, 0f); // beyond the ground's edge at x 50
        eye.team = 1;
        Wait(0.4f);
        FogOfWarRenderer fog = FogOfWarRenderer.Instance;

        // The human base sees up to x 55; only the part on the ground counts.
        Assert.False(fog.IsPositionVisible(new Vector3(47f, 0f, 0f), 1));
        Assert.True(fog.IsPositionVisible(new Vector3(47f, 0f, 0f), 2));
        // x 52 is within the base's reach but beyond the ground's edge, so it is not seen.
        Assert.False(fog.IsPositionVisible(new Vector3(52f, 0f, 0f), 2));
    }
}

public class TooltipRules : RuleTest
{
    [Fact]
    public void PanelWidthIsClampedItStaysOnScreenAndHidesWithItsTarget()
    {
        Tooltip tooltip = Tooltip.Instance;
        RectTransform panel = tooltip.tooltipPanel.GetComponent<RectTransform>();
        var marker = new GameObject("Marker");
        marker.transform.position = new Vector3(90f, 0f, 0f); // right of the screen's edge

        // 60 characters at 8 px are 480 wide, clamped to 300; a marker past the right edge puts
        // the panel 10 px inside the 1280 px screen, at x 970.
        tooltip.Show(new string('x', 60), marker);
        Assert.Equal(300f, panel.rect.width);
        Assert.Equal(1280f - 300f - 10f, panel.transform.position.x);
        // Two lines of two characters measure 16 by 40, and the panel comes out 60 by 50.
        tooltip.Show("ab\ncd", marker);
        Assert.Equal(60f, panel.rect.width);
        Assert.Equal(50f, panel.rect.height);

        // Deactivating the target hides the panel on the next frame.
        marker.SetActive(false);
        Wait(0.02f);
        Assert.False(tooltip.tooltipPanel.activeSelf);
    }
}

public class EnemyAIRules : RuleTest
{
    static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

    [Fact]
    public void TheAIRecruitsOnlyAtItsThresholdsAndUpToItsWorkerCap()
    {
        // Wood goes from 20 to 10 and meat from 10 to 5 before the AI runs.
        Gm.SpendResource(ResourceType.Wood, 10);
        Gm.SpendResource(ResourceType.Meat, 5);
        // 2.1 s brings the first peasant, but no soldier.
        Wait(2.1f);
        Assert.Equal(1, Count<HumanPeasant>());
        Assert.Equal(0, Count<HumanSoldier>());

        // Six more seconds reach the cap of 3 peasants, and no soldier yet.
        Wait(6f);
        Assert.Equal(3, Count<HumanPeasant>());
        Assert.Equal(0, Count<HumanSoldier>());

        Gm.AddResource(ResourceType.Wood, 20);
        // Four more meat is still short of the soldier threshold; one more reaches it, and the
        // peasant count stays at 3.
        Gm.AddResource(ResourceType.Meat, 4);
        Wait(2f);
        Assert.Equal(0, Count<HumanSoldier>());
        Gm.AddResource(ResourceType.Meat, 1);
        Wait(2f);
        Assert.Equal(3, Count<HumanPeasant>());
        Assert.Equal(1, Count<HumanSoldier>());
    }
}
