/*
 * Picks the Interactable the player is pointing at and routes input to it. Each frame Update reads
 * the camera from GameManager and, unless InteractionSystem is busy, does one of two things: while
 * look-around is held it follows the mouse cursor, and otherwise it sphere-casts along the
 * camera's forward axis at refreshrate checks per second. Both paths turn colliders into
 * Interactables through Resolve and keep at most one selected in currentInteractable, deselecting
 * the previous one on change. The input callbacks then act on currentInteractable: quick interact
 * executes its quickInteract directly, while interact opens the pop-up for it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using System.Linq;

public class InteractionHandle : MonoBehaviour
{
    [SerializeField] private float interactionRadius = 0.5f;
    [SerializeField] public float interactionRange = 1.3f;
    /// <summary>
    /// Values below 1 are treated as 1 by Update, so the check interval is at most one second; at 5
    /// it is 0.2 s.
    /// </summary>
    [Tooltip("How often should be checked for Objects per second"), SerializeField] private int refreshrate = 5;
    [Header("Interaction Settings"), SerializeField] private Camera cam;
    [SerializeField] private Transform playerCamera;
    [SerializeField] private LayerMask interactableLayer;
    [Header("UI"), SerializeField] private UIInteractionPopUp interactionPopUp;

    /// <summary>
    /// The selection code below keeps this in step with Select(true) and Select(false) calls, and
    /// the input handlers act on whatever it holds.
    /// </summary>
    public Interactable currentInteractable;
    /// <summary>
    /// True while the look-around action is performed; it switches Update from the timed
    /// sphere-cast to per-frame cursor picking.
    /// </summary>
    private bool lookAround;
   

    /// <summary>
    /// Accumulates frame time between sphere-cast checks and is reset to zero each time a check
    /// runs.
    /// </summary>
    private float checkTimer;

    void Update()
    {
        if(GameManager.instance.Cam == null) return;

        // Re-read every frame so a camera swapped in GameManager is picked up without extra
        // wiring.
        cam = GameManager.instance.Cam;
        playerCamera = cam.transform;
        if (InteractionSystem.instance.busy) return;

        if (lookAround)
        {
            HandleCursorSelection();
        }
        else
        {
            checkTimer += Time.deltaTime;
            // The Max guards against zero: refreshrate 0 would divide by zero, so it becomes an
            // interval of 1 s.
            float interval = 1f / Mathf.Max(1, refreshrate);
            if (checkTimer >= interval)
            {
                // Reset rather than reduced by the interval, so time left over from a long frame
                // is dropped instead of carried into the next check.
                checkTimer = 0f;
                CheckForInteractables();
            }
        }
    }

    public void OnLookAround(InputAction.CallbackContext context)
    {
        if (InteractionSystem.instance.busy) return;
        // The same flag drives GameManager.equipUI, so look-around and the equip UI toggle
        // together; started and canceled phases set both to false.
        GameManager.instance.equipUI = lookAround = context.performed;
    }

    public void OnLookAlt(InputAction.CallbackContext context)
    {
        // Acts only while look-around is held, letting this button interact with whatever the
        // cursor has selected.
        if (!context.performed || !lookAround) return;
        OnInteract();
    }

    void HandleCursorSelection()
    {
        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());
        // The reach is interactionRange plus the sphere's diameter, about as far as the offset
        // sphere-cast can touch: with defaults 1.3 + 0.5·2 = 2.3.
        if (Physics.Raycast(ray, out RaycastHit hit, interactionRange + interactionRadius * 2, interactableLayer))
        {
            var interactable = Resolve(hit.collider);
            // A hit on a collider without an enabled Interactable leaves the selection unchanged,
            // whereas a complete miss clears it.
            if (interactable != null)
            {
                if (currentInteractable != interactable)
                {
                    if (currentInteractable != null)
                        currentInteractable.Select(false);

                    interactable.Select(true);
                    currentInteractable = interactable;
                }
            }
        }
        else
        {
            if (currentInteractable != null)
            {
                currentInteractable.Select(false);
                currentInteractable = null;
            }
        }
    }

    

    void CheckForInteractables()
    {
        if (playerCamera == null) return;

        // Starting one radius ahead of the camera keeps the sphere from beginning inside colliders
        // around the camera.
        Vector3 sphereStart = playerCamera.position + playerCamera.forward * interactionRadius;
        Ray ray = new Ray(sphereStart, playerCamera.forward);
        RaycastHit[] hits = Physics.SphereCastAll(ray, interactionRadius, interactionRange, interactableLayer);

        Interactable closest = null;

        // erster Direkttreffer zuerst prüfen
        if (Physics.SphereCast(sphereStart, interactionRadius, playerCamera.forward, out RaycastHit directHit, interactionRange, interactableLayer))
        {
            var direct = Resolve(directHit.collider);
            if (direct != null && direct.gameObject.IsVisible()) closest = direct;
        }

        // The sorted list is only a fallback, used when the first direct hit resolves to nothing
        // or is not visible.
        if (closest == null && hits.Length > 0)
        {
            // Pairs each hit with its resolved Interactable, drops hits without one and orders the
            // rest by cast distance, so the loop takes the nearest visible one.
            var sorted = hits.Select(h => new { hit = h, interactable = Resolve(h.collider) })
                             .Where(x => x.interactable != null)
                             .OrderBy(x => x.hit.distance);

            foreach (var x in sorted)
            {
                if (x.interactable.gameObject.IsVisible())
                {
                    closest = x.interactable;
                    break;
                }
            }
        }

        // Select is sent only on an actual change, not on every check; a null result just clears
        // the old selection.
        if (closest != currentInteractable)
        {
            if (currentInteractable != null)
                currentInteractable.Select(false);

            if (closest != null)
                closest.Select(true);

            currentInteractable = closest;
        }
    }

    public void OnQuickInteract(InputAction.CallbackContext context)
    {
        if (!context.performed) return;

        // Quick interaction is ignored while a UI is in use, whereas OnInteract has no such check.
        if (GameManager.instance.UsingUI) return;
        if (InteractionSystem.instance.IsBusy()) return;
        if (currentInteractable == null) return;

        Interaction interaction = currentInteractable.quickInteract;
        if (interaction == null) return;

        // State is a flag set, so several flags can be present at once; any one of hidden,
        // disabled or locked blocks execution.
        if (interaction.state.HasFlag(Inter_State.hidden) || 
            interaction.state.HasFlag(Inter_State.disabled) || 
            interaction.state.HasFlag(Inter_State.locked))
        {
            return;
        }

        interaction.Execute();
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (!context.performed) return;
        OnInteract();
    }

    /// <summary>
    /// Called by the input callback and by OnLookAlt; it only opens the pop-up for the current
    /// Interactable and does not execute anything itself.
    /// </summary>
    public void OnInteract()
    {
        if (InteractionSystem.instance.IsBusy()) return;
        if (currentInteractable == null) return;

        if (interactionPopUp == null)
        {
            Debug.LogWarning("InteractionHandle: Kein UIInteractionPopUp zugewiesen.");
        }
        else
        {
            interactionPopUp.Create(currentInteractable);
        }
    }

    /// <summary>
    /// Editor view of the detection volume: a green capsule for the sweep, a blue sphere at its
    /// start, red and yellow markers at each hit point and along its normal, and cyan for a hit
    /// from a separate sphere-cast.
    /// </summary>
    void OnDrawGizmos()
    {
        if (playerCamera == null) return;

        Gizmos.color = Color.green;
        Vector3 start = playerCamera.position + playerCamera.forward * interactionRadius;
        Vector3 end = start + playerCamera.forward * interactionRange;

        DrawWireCapsule(start, end, interactionRadius);

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(start, interactionRadius);

        Ray ray = new Ray(start, playerCamera.forward);
        RaycastHit[] hits = Physics.SphereCastAll(ray, interactionRadius, interactionRange, interactableLayer);

        foreach (RaycastHit hit in hits)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(hit.point, 0.2f);

            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(hit.point + hit.normal * 0.2f, 0.1f);
        }

        if (Physics.SphereCast(start, interactionRadius, Vector3.forward, out RaycastHit directHit, 0f, interactableLayer))
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(directHit.point, 0.25f);
        }
    }

    /// <summary>
    /// Draws the box inside a matrix rotated to face from start to end, then restores the previous
    /// Gizmos matrix before drawing the two end spheres in world space.
    /// </summary>
    void DrawWireCapsule(Vector3 start, Vector3 end, float radius)
    {
        Vector3 dir = (end - start).normalized;
        float distance = Vector3.Distance(start, end);
        Quaternion rot = Quaternion.LookRotation(dir);
        Matrix4x4 oldMatrix = Gizmos.matrix;
        Gizmos.matrix = Matrix4x4.TRS(start, rot, Vector3.one);

        // The box spans only the length between the two sphere caps: distance 1.3 with radius 0.5
        // gives 0.3, centred 0.65 along the axis; shorter spans draw spheres only.
        float cylinderLength = Mathf.Max(0f, distance - radius * 2f);
        if (cylinderLength > 0f)
        {
            Vector3 center = Vector3.forward * (cylinderLength / 2f + radius);
            Gizmos.DrawWireCube(center, new Vector3(radius * 2f, radius * 2f, cylinderLength));
        }

        Gizmos.matrix = oldMatrix;
        Gizmos.DrawWireSphere(start, radius);
        Gizmos.DrawWireSphere(end, radius);
    }

    /// <summary>
    /// Sucht den Interactable am Collider: erst direkt am Collider, dann über die Bridge.
    /// </summary>
    Interactable Resolve(Collider col)
    {
        if (col == null) return null;

        // direkter Interactable
        if (col.TryGetComponent<Interactable>(out var direct))
        {
            if (direct.enabled) return direct;
        }

        // Bridge (optimierte schnelle Referenz)
        if (col.TryGetComponent<InteractableBridge>(out var bridge))
        {
            // A disabled Interactable on the collider falls through to here, so an enabled bridge
            // target can still be returned.
            if (bridge.Target != null && bridge.Target.enabled)
                return bridge.Target;
        }

        return null;
    }
}
