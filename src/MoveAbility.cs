using UnityEngine;

/// <summary>
/// Moves the unit in a straight line toward its destination; BaseUnit.Update drives it through
/// UpdateAbility.
/// </summary>
public class MoveAbility : Ability, IMovable
{
    [Header("Движение")]
    public float speed = 5f;

    private Vector3 destination;
    private bool isMoving;

    public void MoveTo(Vector3 target)
    {
        destination = target;
        isMoving = true;
    }

    // BaseUnit passes false; the flag changes nothing.
    public void MoveTo(Vector3 target, bool queued)
    {
        MoveTo(target);
    }

    public void UpdateDestination(Vector3 target)
    {
        destination = target;
    }

    public void Stop()
    {
        isMoving = false;
    }

    public bool IsMoving()
    {
        return isMoving;
    }

    public override void UpdateAbility()
    {
        if (!isMoving) return;

        transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
        // MoveTowards lands exactly on the destination, so arrival is an exact match.
        if (transform.position == destination)
        {
            isMoving = false;
        }
    }
}
