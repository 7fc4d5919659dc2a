/*
 * Turns the object toward the pointer. OnLook stores the pointer's screen position, and Update
 * converts it to world space for LookAt.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerRotation : Rotator
{
    private Vector2 screenMousePosition;

    void Update()
    {
        Vector2 mousePosition = Camera.main.ScreenToWorldPoint(screenMousePosition);
        LookAt(mousePosition);
    }

    private void OnLook(InputValue value)
    {
        screenMousePosition = value.Get<Vector2>();
    }
}
