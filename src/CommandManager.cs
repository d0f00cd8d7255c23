/*
 * Turns a right mouse click into orders for the units currently held by the UnitSelector. The
 * click is raycast from the main camera up to 100 units. The hit object is tested in a fixed
 * priority: a friendly Queen, then a hostile entity, then a resource zone with resources left, and
 * finally plain ground. Each branch prefers the most specific component on a unit, such as Worker,
 * Soldier or HumanPeasant, and falls back to AttackAbility or ICommandable. A plain move toward
 * the target is the last resort. Holding Q during the click turns ground orders into attack-moves
 * for soldiers.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandManager : MonoBehaviour
{
    [Header("Ссылки")]
    public UnitSelector unitSelector;

    private Camera mainCamera;
    private bool isAttackMove = false;
    /// <summary>
    /// This is the player's team number. Team 0 is treated as neutral and is never picked as an
    /// attack target.
    /// </summary>
    private int playerTeam = 1;

    private void Start()
    {
        // Both the camera and the selector are required. If either is still missing after Start,
        // HandleRightClick returns without doing anything.
        mainCamera = Camera.main;

        if (mainCamera == null)
        {
            Debug.LogError("[CommandManager] Main Camera not found!");
            return;
        }

        if (unitSelector == null)
        {
            unitSelector = FindObjectOfType<UnitSelector>();
            if (unitSelector == null)
            {
                Debug.LogError("[CommandManager] UnitSelector not found!");
                return;
            }
        }
    }

    private void Update()
    {
        // Q is read every frame, so the attack-move state matches the frame of the click.
        isAttackMove = Input.GetKey(KeyCode.Q);

        if (Input.GetMouseButtonDown(1))
        {
            HandleRightClick();
        }
    }

    private void HandleRightClick()
    {
        if (mainCamera == null || unitSelector == null)
            return;

        List<GameObject> selectedUnits = unitSelector.GetSelectedUnits();
        if (selectedUnits == null || selectedUnits.Count == 0)
        {
            Debug.Log("[CommandManager] Нет выделенных юнитов");
            return;
        }

        RaycastHit hit;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

        // Clicks that hit nothing within 100 units are ignored, so units cannot be ordered into
        // empty space.
        if (!Physics.Raycast(ray, out hit, 100f))
        {
            Debug.Log("[CommandManager] ПКМ не попала никуда");
            return;
        }

        var hitObject = hit.collider.gameObject;
        Debug.Log($"[CommandManager] ПКМ попала в: {hitObject.name}");

        // The Queen is checked before the generic Entity test. Clicking the player's own queen
        // sends loaded workers to deliver, and every other unit walks to her. A Queen of another
        // team falls through to the attack branch.
        Queen queen = hitObject.GetComponent<Queen>();
        if (queen != null && queen.team == playerTeam)
        {
            Debug.Log("[CommandManager] ПКМ по Королеве!");
            foreach (var unit in selectedUnits)
            {
                if (unit == null) continue;
                Worker worker = unit.GetComponent<Worker>();
                if (worker != null && worker.HasResources())
                    worker.MoveToQueen();
                else
                {
                    ICommandable commandable = unit.GetComponent<ICommandable>();
                    commandable?.MoveTo(queen.transform.position);
                }
            }
            return;
        }

        Entity target = hitObject.GetComponent<Entity>();
        // Hostile means any team other than the player's and other than 0. Friendly and neutral
        // entities fall through to the later branches, so a neutral object that also has a
        // ResourceZone can still be gathered.
        if (target != null && target.team != playerTeam && target.team != 0)
        {
            Debug.Log($"[CommandManager] ⚔️ Атака: {target.name}");
            foreach (var unit in selectedUnits)
            {
                if (unit == null) continue;
                // The order of preference is the Soldier's own attack, then a bare AttackAbility.
                // Otherwise the unit only walks to the target's current position.
                Soldier soldier = unit.GetComponent<Soldier>();
                if (soldier != null)
                    soldier.AttackTarget(target);
                else
                {
                    AttackAbility attackAbility = unit.GetComponent<AttackAbility>();
                    if (attackAbility != null)
                        attackAbility.Attack(target);
                    else
                    {
                        ICommandable commandable = unit.GetComponent<ICommandable>();
                        commandable?.MoveTo(target.transform.position);
                    }
                }
            }
            return;
        }

        ResourceZone resourceZone = hitObject.GetComponent<ResourceZone>();
        // Depleted zones fall through to the ground branch, so units walk to the clicked point
        // instead.
        if (resourceZone != null && resourceZone.HasResources)
        {
            Debug.Log($"[CommandManager] 🧺 Сбор ресурсов: {resourceZone.name}");
            foreach (var unit in selectedUnits)
            {
                if (unit == null) continue;
                Worker worker = unit.GetComponent<Worker>();
                HumanPeasant peasant = unit.GetComponent<HumanPeasant>();
                GatherAbility gatherAbility = unit.GetComponent<GatherAbility>();
                // Worker and HumanPeasant use their own gather methods. Other units with a
                // GatherAbility go through ICommandable.Gather, and units without one only move to
                // the zone.
                if (worker != null)
                    worker.GatherResource(resourceZone);
                else if (peasant != null)
                    peasant.GatherResource(resourceZone);
                else if (gatherAbility != null)
                {
                    ICommandable commandable = unit.GetComponent<ICommandable>();
                    commandable?.Gather(resourceZone);
                }
                else
                {
                    ICommandable commandable = unit.GetComponent<ICommandable>();
                    commandable?.MoveTo(resourceZone.transform.position);
                }
            }
            return;
        }

        // The ground order uses the exact hit point, so all selected units share one destination.
        Vector3 clickPosition = hit.point;

        foreach (var unit in selectedUnits)
        {
            if (unit == null) continue;

            // ─── СНАЧАЛА проверяем специфичных юнитов ────
            Soldier soldier = unit.GetComponent<Soldier>();
            // Soldier is tested before ICommandable, so only soldiers turn a Q-held click into an
            // attack-move.
            if (soldier != null)
            {
                if (isAttackMove)
                    soldier.SetAttackMove(clickPosition);
                else
                    soldier.MoveTo(clickPosition);
                continue;
            }

            // ─── ЗАТЕМ ICommandable (общий интерфейс) ────
            ICommandable commandableUnit = unit.GetComponent<ICommandable>();
            if (commandableUnit != null)
            {
                if (isAttackMove)
                    commandableUnit.MoveTo(clickPosition);
                else
                    commandableUnit.MoveTo(clickPosition);
                continue;
            }
        }
    }
}
