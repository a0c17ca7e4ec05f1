/*
 * Moves a CharacterController and turns a two-part camera rig from Input System callbacks.
 * SetPlayer and SetCamera hand in the objects to drive; until they are set, Move and the camera
 * rotations do nothing. OnMove keeps the latest stick value, while OnLook adds up mouse deltas,
 * which Update takes once per frame. Unless GameManager reports UI use, Update then applies Look
 * and Move. Yaw and pitch live as floats here and are written to the transforms rather than read
 * back each frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Bewegt den Spieler (CharacterController) über die Move-Aktion und dreht die Kamera über Look.
/// Camera_X dreht horizontal (Yaw), Camera_Y vertikal (Pitch); die Maus-Sensibilität kommt aus dem ControlManager.
/// </summary>
public class PlayerControl : MonoBehaviour
{
    public static PlayerControl instance;

    [Header("Bewegung")]
    [SerializeField] private float walkSpeed = 3f;
    [SerializeField] private float gravity = 9.81f;
    [SerializeField] private float lookScale = 0.1f;          // Grad pro Maus-Pixel bei Sensibilität 1
    [SerializeField] private float pitchLimit = 85f;

    [Header("Debug")]
    [SerializeField] private bool debug;
    [SerializeField] private float debugInterval = 1f;

    // Vom Player gesetzt
    private GameObject player;
    private Player_Obj playerObj;
    private GameObject viewPoint;
    private CharacterController controller;
    private GameObject cam, camX, camY;
    private Animator animator;

    // Eingabe
    private Vector2 moveInput;
    private Vector2 lookDelta;   // gesammelte Maus-Bewegung seit dem letzten Frame

    private float yaw, pitch;
    /// <summary>
    /// Kept across frames so that falling speed can build up while airborne.
    /// </summary>
    private float verticalSpeed;
    private Vector3 lastMove;
    private float debugTimer;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            UnityEngine.Debug.LogError("PlayerControl darf nur einmal existieren.");
            // This removes only the duplicate component, not its GameObject.
            Destroy(this);
            return;
        }
        instance = this;
    }

    public void SetPlayer(GameObject player, Player_Obj playerObj, GameObject viewPoint, CharacterController controller)
    {
        this.player = player;
        this.playerObj = playerObj;
        this.viewPoint = viewPoint;
        this.controller = controller;
    }

    public void SetCamera(GameObject cam, GameObject camX, GameObject camY)
    {
        this.cam = cam;
        this.camX = camX;
        this.camY = camY;
        if (camX != null) yaw = camX.transform.localEulerAngles.y;
        // DeltaAngle maps the stored 0..360 angle into -180..180, so 350 becomes -10 and the clamp
        // in Look works from the right starting value.
        if (camY != null) pitch = Mathf.DeltaAngle(0f, camY.transform.localEulerAngles.x);
    }

    public void SetAnimator(Animator animator)
    {
        this.animator = animator;
    }

    /// <summary>Debug-Ausgabe der Bewegungswerte an/aus (UIDebugMovement).</summary>
    public void Debug(bool enable)
    {
        debug = enable;
        // Resetting the timer means the first log appears one full interval after switching on.
        debugTimer = 0f;
    }

    #region Input (PlayerInput-Events)
    public void OnMove(InputAction.CallbackContext context)
    {
        // A canceled action yields zero so the player stops; otherwise the current vector replaces
        // the old one.
        moveInput = context.canceled ? Vector2.zero : context.ReadValue<Vector2>();
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        // Several events can arrive in one frame, so their deltas are summed.
        if (context.performed) lookDelta += context.ReadValue<Vector2>();
    }
    #endregion

    private void Update()
    {
        // Im Menü / beim Drehen einer Platzierung: keine Steuerung
        bool blocked = GameManager.instance != null && PlacementManager.Instance != null && GameManager.instance.UsingUI;
        Vector2 look = lookDelta;
        // The delta is cleared even when blocked, so mouse movement made over a menu is dropped
        // rather than applied later.
        lookDelta = Vector2.zero;
        // Reset so the debug line shows zero movement when blocked or when no controller is set.
        lastMove = Vector3.zero;

        if (!blocked)
        {
            Look(look);
            Move();
        }

        if (debug)
        {
            // Unscaled time keeps the log running while the game is paused.
            debugTimer += Time.unscaledDeltaTime;
            if (debugTimer >= debugInterval)
            {
                debugTimer = 0f;
                Vector3 pos = player != null ? player.transform.position : Vector3.zero;
                UnityEngine.Debug.Log($"[PlayerControl] move {moveInput} -> {lastMove} pos {pos} yaw {yaw:0.0} pitch {pitch:0.0}{(blocked ? " (UI)" : "")}");
            }
        }
    }

    private void Look(Vector2 delta)
    {
        if (delta == Vector2.zero) return;

        InputSettings settings = ControlManager.instance != null ? ControlManager.instance.Settings : null;
        float sensX = settings != null ? settings.CameraSensX : 1f;
        float sensY = settings != null ? settings.CameraSensY : 1f;

        yaw += delta.x * sensX * lookScale;
        // Example: 20 pixels right at sensitivity 1 and lookScale 0.1 adds 2 degrees of yaw; pitch
        // subtracts delta.y, so moving the mouse up lowers pitch, and it stays within plus or
        // minus pitchLimit.
        pitch = Mathf.Clamp(pitch - delta.y * sensY * lookScale, -pitchLimit, pitchLimit);

        // Yaw and pitch go on separate objects so the two rotations never mix into roll.
        if (camX != null) camX.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        if (camY != null) camY.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    private void Move()
    {
        if (controller == null) return;

        // Richtung aus der horizontalen Kameradrehung, flach auf dem Boden
        Transform basis = camX != null ? camX.transform : controller.transform;
        Vector3 forward = basis.forward; forward.y = 0f;
        Vector3 right = basis.right; right.y = 0f;
        forward = forward.normalized;
        // With y zeroed and the vectors renormalized, a tilted basis still gives full-speed flat
        // movement.
        right = right.normalized;

        Vector3 dir = forward * moveInput.y + right * moveInput.x;
        // Diagonal input (1,1) has length about 1.41 and is cut to 1; partial stick input below 1
        // keeps its size.
        if (dir.sqrMagnitude > 1f) dir = dir.normalized;

        // Schwerkraft: am Boden leicht andrücken, sonst fallen
        verticalSpeed = controller.isGrounded ? -1f : verticalSpeed - gravity * Time.deltaTime;

        // Example: walkSpeed 3, forward input, grounded, deltaTime 0.02 gives 0.06 forward and
        // -0.02 down, the small downward push keeping the controller grounded.
        lastMove = (dir * walkSpeed + Vector3.up * verticalSpeed) * Time.deltaTime;
        controller.Move(lastMove);
    }
}
