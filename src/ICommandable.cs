/*
 * The contract for units that accept move and gather orders.
 */
using UnityEngine;

public interface ICommandable
{
    void MoveTo(Vector3 target);
    void Gather(ResourceZone zone);
}
