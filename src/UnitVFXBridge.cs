/*
 * Passes a firing state from other code to the Firing bool property of an assigned VisualEffect,
 * and does nothing when no effect is assigned.
 */
using UnityEngine;
using UnityEngine.VFX;

public class UnitVFXBridge : MonoBehaviour
{
    public VisualEffect muzzleFlash;

    public void SetFiring(bool firing)
    {
        if (muzzleFlash == null) return;

        if ((firing && !muzzleFlash.HasBool("Firing")) || !muzzleFlash.GetBool("Firing"))
        {
            muzzleFlash.SetBool("Firing", true);
        }
        if (!firing && muzzleFlash.GetBool("Firing"))
        {
            muzzleFlash.SetBool("Firing", false);
        }
    }
}
