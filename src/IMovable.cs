/*
 * The movement contract: start a move, check it, stop it or change its target.
 */
using UnityEngine;

public interface IMovable
{
    void MoveTo(Vector3 target);
    bool IsMoving();
    void Stop();
    void UpdateDestination(Vector3 target);
}
