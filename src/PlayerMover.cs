/*
 * Stores the Input System's move vector, with z set to zero, for Mover to apply.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
public class PlayerMover : Mover
{
    private void OnMove(InputValue value)
    {
        _currentInput = new Vector3(value.Get<Vector2>().x, value.Get<Vector2>().y, 0);
    }
}
