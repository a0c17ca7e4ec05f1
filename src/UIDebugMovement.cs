/*
 * Enables debug mode on the referenced player control while this component is enabled and disables
 * it when disabled.
 */
using UnityEngine;

public class UIDebugMovement : MonoBehaviour
{
    [SerializeField] private PlayerControl control;

    void OnEnable()
    {
        control.Debug(true);
    }

    void OnDisable()
    {
        control.Debug(false);
    }
}
