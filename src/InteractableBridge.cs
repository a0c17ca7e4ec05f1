/*
 * Stores a reference to an Interactable and exposes it read-only, logging an editor error while it
 * is unset.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class InteractableBridge : MonoBehaviour
{
    [SerializeField] Interactable target;
    public Interactable Target => target;

    void OnValidate()
    {
        if (target == null) { Debug.LogError($"Target for {nameof(InteractableBridge)} not set! \n\n {this}"); }
    }
}
