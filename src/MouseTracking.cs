/*
 * Keeps the latest mouse screen position from the point input action and turns it into a world
 * point on request, using an unlimited-distance raycast from the camera against all layers. A
 * single instance is exposed statically, and any later duplicate component is destroyed in Awake.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Vector2 = UnityEngine.Vector2;

public class MouseTracking : MonoBehaviour
{
    private Vector2 Position;

    private Vector3 WorldSpace;

    [SerializeField] Camera cam;

    public static MouseTracking instance;

    void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.LogError("MouseTracking can only exist once, this will be destroyed \n" + this);
            Destroy(this);
        }
    }

    private void Start()
    {
        if (cam == null)
        {
            // Falls back to the main camera only when none was assigned in the Inspector.
            cam = Camera.main;
        }
    }

    public void OnPoint(InputAction.CallbackContext context)
    {
        // Reads the mouse device directly instead of the value carried by the context.
        Position = Mouse.current.position.ReadValue();
    }

    public Vector2 GetPosition()
    {
        return Position;
    }

    public bool GetWorldSpace(out Vector3 pos)
    {
        Ray ray = cam.ScreenPointToRay(Position);
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity))
        {
            pos = WorldSpace = hit.point;
            return true;
        }

        // On a miss pos is zero, and the cached world point keeps its previous value.
        pos = Vector3.zero;
        return false;
    }
}
