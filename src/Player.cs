/*
 * On enable, hands the serialized player object, camera rig, view point, controller and animator
 * to the PlayerControl singleton. It also registers the camera with GameManager and sets
 * PlacementManager's placement origin. PlayerControl must already exist, and every reference
 * except animator must be assigned; otherwise it logs an error and wires nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour {
    [SerializeField] Player_Obj PO;

    [Space(20)]
    [SerializeField] GameObject player;

    [Space(20)]
    [SerializeField] GameObject Camera;
    [SerializeField] GameObject Camera_X;
    [SerializeField] GameObject Camera_Y;
    
    
    [Space(20)]
    [SerializeField] GameObject Placement;

    [SerializeField] GameObject ViewPoint;



    [Space(20)]
    [Header("Animators")]
    [SerializeField] CharacterController controller;
    [SerializeField] Animator animator;

    private void OnEnable ()
    {
        // Defensive null check for singleton
        if (PlayerControl.instance == null)
        {
            Debug.LogError("PlayerControl.instance is not initialized yet. Ensure PlayerControl exists and is enabled before Player.");
            return;
        }

        if (player == null || Camera == null || Camera_X == null || Camera_Y == null || Placement == null || ViewPoint == null || controller == null)
        {
            Debug.LogError("Player: One or more GameObject references are missing. Please assign all references in the Inspector.");
            return;
        }
        PlayerControl control = PlayerControl.instance;

        // Camera here is the serialized GameObject field, hence the fully qualified component
        // type.
        GameManager.instance.Cam = Camera.GetComponent<UnityEngine.Camera>();

        control.SetPlayer (player, PO, ViewPoint, controller);
        control.SetCamera (Camera, Camera_X, Camera_Y);
        // The animator is passed even when unassigned, since the check above does not include it.
        control.SetAnimator (animator);
        PlacementManager.Instance.placementOrigin = Placement.transform;
    }

}
