/*
 * Turns Input System callbacks into manipulation of the singleton Inspector. The callbacks store
 * the latest move, lean and pointer-drag values, and FixedUpdate applies them through Move,
 * RotateX and Rotate, while scrolling zooms at once. Every callback and FixedUpdate returns early
 * unless Inspector.instance.busy is set, so input only acts during an inspection, and
 * Inspector.instance must be assigned before any of them runs.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Inspector))]
public class Inspector_Handle : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 10.0f;
    [SerializeField] private float rotationSpeed = 0.2f;
    [SerializeField] private float zoomSpeed = 10.0f;

    [SerializeField] private float leanRotationSpeed = 10f; // Drehgeschwindigkeit für Swipe

    [SerializeField] private Vector3 borderDistance;
    /// <summary>
    /// When true, flips the sign of move, lean, drag and scroll input before it reaches the
    /// Inspector.
    /// </summary>
    [SerializeField] private bool invertDelta = true;

    #region temp var input

    private bool isLeftMouseHeld = false;

    private Vector2 moveInput = Vector2.zero;
    private Vector2 dragStartPos;
    private Vector2 lastDisplacement;

    /// <summary>
    /// Gesammelte Delta-Bewegung des Punkt-Zeigers (Dragging)
    /// </summary>
    private Vector2 displacement;

    private float leanInput = 0f; // aktueller Wert von Input.Lean

    #endregion

    private void FixedUpdate()
    {
        if (!Inspector.instance.busy) return;

        // kontinuierliche Bewegung (z. B. Gamepad)
        if (moveInput != Vector2.zero)
        {
            Vector2 use = moveInput;
            if (invertDelta) use *= -1f;
            Inspector.instance.Move(use, moveSpeed, borderDistance);
        }

        // kontinuierliche Leaning-Rotation
        if (Mathf.Abs(leanInput) > 0.001f)
        {
            // Drehgeschwindigkeit pro Sekunde, mit Zeitkorrektur
            float delta = leanInput * leanRotationSpeed * Time.deltaTime;
            Inspector.instance.RotateX(invertDelta ? -delta : delta);
        }

        // displacement-Rotation
        Inspector.instance.Rotate(displacement * Time.deltaTime);
        displacement = Vector2.zero; // nur einmal anwenden, bis der Zeiger sich wieder bewegt
    }

    #region Input

    public void OnClick(InputAction.CallbackContext context)
    {
        if (!Inspector.instance.busy) return;

        if (context.performed)
        {
            // If there is no mouse, the start position is zero, so the first drag delta equals the
            // whole pointer position.
            isLeftMouseHeld = true;
            // Startposition: prefer direct Mouse.current, fallback Pointer
            if (Mouse.current != null) dragStartPos = Mouse.current.position.ReadValue();
            else dragStartPos = Vector2.zero;

            lastDisplacement = Vector2.zero;
        }
        else if (context.canceled)
        {
            isLeftMouseHeld = false;

            lastDisplacement = Vector2.zero;
            // Clearing displacement keeps a pending drag rotation from being applied after the
            // button is released.
            displacement = Vector2.zero;
        }
    }

    public void OnPoint(InputAction.CallbackContext context)
    {
        if (!Inspector.instance.busy || !isLeftMouseHeld) return;

        // aktuelle Pointer-Position (kann Mouse oder Gamepad-Stick abbilden je nach Scheme)
        Vector2 current = context.ReadValue<Vector2>();

        // Gesamtdrag seit Mausdown
        Vector2 totalDrag = current - dragStartPos;
        totalDrag *= invertDelta ? -1f : 1f;

        // Delta seit letztem Frame
        Vector2 delta = totalDrag - lastDisplacement;
        // Storing totalDrag makes the next delta relative to this event. With start (100,100),
        // then points (110,100) and (115,100) and invertDelta on, the deltas are (-10,0) and then
        // (-5,0).
        lastDisplacement = totalDrag;

        // Each event overwrites displacement rather than adding to it, so only the last delta
        // before FixedUpdate is applied.
        displacement = delta * rotationSpeed;
    }

    public void OnScrollWheel(InputAction.CallbackContext context)
    {
        if (!Inspector.instance.busy) return;

        float y = context.ReadValue<Vector2>().y;
        if (invertDelta) y *= -1f;
        // Zoom happens per scroll event, not per FixedUpdate.
        Inspector.instance.Zoom(y, zoomSpeed, borderDistance);
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        if (!Inspector.instance.busy) return;
        // The stored value is kept until the next callback, so movement repeats every FixedUpdate
        // while it is nonzero.
        moveInput = context.ReadValue<Vector2>();
    }

    public void OnLean(InputAction.CallbackContext context)
    {
        if (!Inspector.instance.busy) return;
        // As with move, the lean value persists between callbacks; values within 0.001 of zero are
        // ignored in FixedUpdate.
        leanInput = context.ReadValue<float>();
    }

    #endregion
}
