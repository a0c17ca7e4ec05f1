using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Singleton that spawns a copy of an object under Pos, frames it for a camera, lets input move,
/// zoom and rotate it, and captures icon textures. Every capture or inspection goes through Clear,
/// which destroys the previous copy.
/// </summary>
public class Inspector : MonoBehaviour
{
    [Tooltip("Layer mask for the inspector.")]
    [SerializeField] int mask;

    [Header("Iso View Settings")]
    [Tooltip("Yaw (Y-Rotation) for isometric capture in degrees.")]
    [SerializeField] private float isoRotY = 45f;
    [Tooltip("Pitch (X-Rotation) for isometric capture in degrees.")]
    [SerializeField] private float isoRotX = 30f;

    [Tooltip("Roll (Z-Rotation) für Iso-Ansicht, korrigiert das 'Kippen' der Objekte")]
    [SerializeField] private float isoRotZ = 0f;

    [Tooltip("Properties for configuring the inspector behavior.")]
    [SerializeField] public Inspector_Properties properties;

    [Space(16)]
    [Tooltip("Lighting object for the inspector.")]
    [SerializeField] GameObject lighting;
    [Tooltip("Background object for the inspector.")]
    [SerializeField] GameObject background;

    [Space(16)]
    [Tooltip("Main camera used for rendering the inspected object.")]
    [SerializeField] Camera cam;
    [Tooltip("Camera for rendering icons of the inspected object.")]
    [SerializeField] Camera cam_icon;
    [Tooltip("Orthographic camera for specialized views.")]
    [SerializeField] Camera cam_ortho;

    [Space(16)]
    [Tooltip("Spawn location for the inspected object.")]
    [SerializeField] GameObject Pos;

    [Space(16)]
    [Tooltip("Offset applied to the object's position to center it in the camera view.")]
    [SerializeField] float offset;

    [Space(16)]
    [Tooltip("The original object being inspected.")]
    [SerializeField] GameObject origin;
    [Tooltip("Snapshot of the object being inspected.")]
    [SerializeField] GameObject snapshot;

    [Tooltip("Texture2D output of the inspected object.")]
    public Texture2D image;
    [Tooltip("Texture2D output of the icon view.")]
    public Texture2D icon;
    [Tooltip("Temporary render texture for capturing the inspection view.")]
    [SerializeField] RenderTexture temp_render;
    [Tooltip("Render texture for final output.")]
    [SerializeField] RenderTexture render;

    [SerializeField] private Vector2Int RTSize;
    [SerializeField] private Vector2Int RTSizeWearable;

    [Space(20)]
    [Tooltip("Indicates whether the inspector is currently busy.")]
    public bool busy = false;

    [SerializeField] private Vector2 rotation;

    [Tooltip("Event triggered during the inspection process.")]
    public UnityEvent<int, float, string, bool> Inspecting;
    [Tooltip("Event triggered when the inspection is aborted.")]
    public UnityEvent Inspecting_Abort;

    [Tooltip("Singleton instance of the Inspector class.")]
    public static Inspector instance;

    /// <summary>
    /// Also set in the editor so ContextMenu actions and edit-time tools can reach the instance
    /// without entering play mode.
    /// </summary>
    void OnValidate() => instance = this;

    void Awake()
    {
        instance = this;
        // Starts from the resting state: Pos reset, all three cameras and the lighting off, the
        // background on.
        Clear();
    }

    public RenderTexture Inspect(GameObject obj, Camera cam, bool windowed)
    {
        busy = true;
        gameObject.SetActive(true);
        cam.gameObject.SetActive(true);

        Instant(obj);

        Initial(cam, properties.HasFlag(Inspector_Properties.light), properties.HasFlag(Inspector_Properties.background));

        snapshot.SetActive(true);

        Corrector(cam);

        Inspecting.Invoke(0, 0, "", windowed);

        Animator animator = snapshot.GetComponentInChildren<Animator>();
        // An animator on the copy always starts in State 0; ChangeState switches it between 0 and
        // 100.
        if (animator != null) animator.SetInteger("State", 0);

        if (windowed)
        {
            // Screen-sized temporary texture. Clear releases it, and detaches it only from the cam
            // field, not from another camera passed in here.
            temp_render = RenderTexture.GetTemporary(Screen.width, Screen.height, 32);
            cam.targetTexture = temp_render;
            return temp_render;
        }
        else
        {
            // Non-windowed views draw straight to the screen; depth 100 makes this camera render
            // after the lower-depth cameras, so it appears on top.
            cam.depth = 100;
            return null;
        }
    }

    public void Inspect(GameObject item)
    {
        Inspect(item, cam, false);
    }

    public void Inspect_Windowed(GameObject item)
    {
        Inspect(item, cam, true);
    }

    public GameObject Instant(GameObject obj)
    {
        origin = obj;

        // Snapshot erstellen
        snapshot = Instantiate(obj, Pos.transform);
        // Instantiate already parents it under Pos, so this call leaves the hierarchy unchanged.
        snapshot.transform.SetParent(Pos.transform);
        // World origin only as a start; Corrector replaces it with a local offset when
        // snapshot_data is found.
        snapshot.transform.position = Vector3.zero;

        // Layer zuweisen
        snapshot.layer = mask;

        if (snapshot.TryGetComponent<snapshot_data>(out snapshot_data data))
        {
            data.enabled = true;
        }

        // iterativ alle children durchlaufen und Layer zuweisen
        foreach (Transform child in snapshot.transform)
        {
            SetLayerRecursively(child.gameObject, mask);
        }

        return snapshot;
    }

    /// <summary>
    /// initializes inspector behavior
    /// </summary>
    /// <param name="cam">camera used for rendering</param>
    /// <param name="light">true to enable lighting</param>
    /// <param name="background">true to enable background</param>
    public void Initial(Camera cam, bool light, bool background)
    {
        // Each of these objects is optional; a null reference is skipped rather than failing.
        if (lighting != null)
        {
            lighting.SetActive(light);
        }

        if (this.background != null)
        {
            this.background.SetActive(background);
        }

        if (cam != null)
        {
            cam.gameObject.SetActive(true);
        }
    }

    // korrigiert die position des Snapshots
    private void Corrector(Camera cam)
    {
        if (snapshot == null || origin == null || cam == null || Pos == null) return;

        // Prüfe, welches Objekt die snapshot_data-Komponente enthält
        snapshot_data data;
        if (!snapshot.TryGetComponent<snapshot_data>(out data))
        {
            if (!origin.TryGetComponent<snapshot_data>(out data))
                return;
        }

        // Wende RotationOffset an (vorher/nachher ist geschmacksfrage. Hier vorher)
        if (data.RotationOffset != Vector3.zero)
        {
            // Rotate is relative, so every call adds RotationOffset again. ResetInspector zeroes
            // the rotation first for that reason.
            Pos.transform.Rotate(data.RotationOffset, Space.World);
        }

        // Berechne, wie weit das Objekt maximal von der Kamera entfernt sein kann,
        // wenn es noch vollständig ins Bild passt.
        float verticalFOV = cam.fieldOfView * Mathf.Deg2Rad;
        float aspect = cam.aspect;
        // Horizontal FOV from vertical FOV. Example: 60° vertical at aspect 16/9 gives
        // 2·atan(0.577·1.778) ≈ 91.5°.
        float horizontalFOV = 2f * Mathf.Atan(Mathf.Tan(verticalFOV / 2f) * aspect);

        // Benutze die X-Achse als "Breite" (data.Size.x) und Y-Achse als "Höhe" (data.Size.y).
        // Offset skaliert die benötigte Größe (z.B. 1.2 für etwas Abstand).
        float horizontalNeeded = data.Size.x * offset / 2f / Mathf.Tan(horizontalFOV / 2f);
        float verticalNeeded = data.Size.y * offset / 2f / Mathf.Tan(verticalFOV / 2f);
        // The distance is half-size·offset / tan(half-FOV), and the tighter axis wins. Example:
        // Size 2×1, offset 1.2, 60°/91.5° FOV gives 1.17 horizontally and 1.04 vertically, so
        // 1.17.
        float requiredDistance = Mathf.Max(horizontalNeeded, verticalNeeded);

        // Da Pos das Weltobjekt ist, setze die Distanz,
        // wobei wir den Szenen-Offset (default -2m) abziehen.
        // Außerdem berücksichtigen wir den Z-Offset des Snapshot (data.Size.z / 2f).
        float pos_x = requiredDistance - 2f + data.Size.z / 2f;

        Pos.transform.localPosition = new Vector3(pos_x, 0f, 0f);

        Debug.Log($"Offseting local {data.Offset}");

        // Verschiebe den Snapshot lokal in die Mitte des Bildes.
        snapshot.transform.localPosition = new Vector3(data.Offset.z, data.Offset.y, data.Offset.x);
        
    }

    // korrigiert die position des Snapshots für die Iso-Ansicht
    private void CorrectorIso(Camera cam)
    {
        if (snapshot == null || origin == null || cam == null) return;

        // Prüfe, welches Objekt die snapshot_data-Komponente enthält
        snapshot_data data;
        if (!origin.TryGetComponent<snapshot_data>(out data))
            return;

        // Berechne, wie weit das Objekt maximal von der Kamera entfernt sein kann,
        // wenn es noch vollständig ins Bild passt.
        float verticalFOV = cam.fieldOfView * Mathf.Deg2Rad;
        float aspect = cam.aspect;
        float horizontalFOV = 2f * Mathf.Atan(Mathf.Tan(verticalFOV / 2f) * aspect);

        // Breite/Höhe basis (wie vorher)
        float horizontalNeeded = data.Size.x * offset / 2f / Mathf.Tan(horizontalFOV / 2f);
        float verticalNeeded = data.Size.y * offset / 2f / Mathf.Tan(verticalFOV / 2f);
        float requiredDistance = Mathf.Max(horizontalNeeded, verticalNeeded);

        // längenabhängiger Abstand für isometrische Ansicht
        float yawRad = isoRotY * Mathf.Deg2Rad;
        float pitchRad = isoRotX * Mathf.Deg2Rad;

        // projiziere die Tiefe auf die rechte Achse (mit Yaw)
        float depthProjection = Mathf.Abs(Mathf.Sin(yawRad)) * (data.Size.z * 0.5f);

        // Pitch erhöht die effektive Distanz: 1 / cos(pitch).
        float safeCos = 1f / Mathf.Max(0.0001f, Mathf.Cos(Mathf.Abs(pitchRad)));

        // requiredDistance ist aktuell in "Breiten/Höhen" Einheiten.
        // Als Sicherheitsabschlag nutzen wir depthProjection und skalieren dann mit pitch-Faktor.
        // Erst Distanz restaurieren:
        requiredDistance *= safeCos;

        // dann Tiefe addieren (roughly so: Kamera näher an die vorderste Kante)
        requiredDistance += depthProjection;

        Vector3 snapPos = Vector3.zero;
        snapPos.x = requiredDistance - 2f + data.Size.z / 2f;
        snapPos.y = data.Offset.y;
        snapPos.z = data.Offset.x;

        // Same crossed axis mapping as in Corrector.
        snapshot.transform.localPosition = new Vector3(data.Offset.z, data.Offset.y, data.Offset.x);
        Pos.transform.localPosition = new Vector3(snapPos.x, 0f, 0f);
    }

    /// <summary>
    /// Move the inspected object based on the specified vector and speed.
    /// </summary>
    /// <param name="vector">The movement vector.</param>
    /// <param name="moveSpeed">The speed of movement.</param>
    public void Move(Vector2 vector, float moveSpeed, Vector3 borderDistance)
    {
        // Only Y and Z of Pos move. X stays, so this pans without changing the zoom distance.
        if (snapshot == null || Pos == null) return;

        // up left
        vector = new Vector2(vector.x, -vector.y);

        float deltaTime = Time.deltaTime;
        // Input X drives world Z and input Y drives world Y. From FixedUpdate, Time.deltaTime
        // yields the fixed step.
        Vector3 displacement = new Vector3(0f, vector.y, vector.x) * moveSpeed * deltaTime;
        Vector3 newPosition = Pos.transform.position + displacement;

        Vector3 center = transform.position;
        float currentX = Pos.transform.position.x;

        float minY = center.y - borderDistance.y;
        float maxY = center.y + borderDistance.y;
        float minZ = center.z - borderDistance.z;
        float maxZ = center.z + borderDistance.z;

        // The limits are measured from this component's position, so panning can never leave that
        // fixed box.
        float clampedY = Mathf.Clamp(newPosition.y, minY, maxY);
        float clampedZ = Mathf.Clamp(newPosition.z, minZ, maxZ);

        Pos.transform.position = new Vector3(currentX, clampedY, clampedZ);
    }

    /// <summary>
    /// Zoom into the inspected object based on the specified input and speed.
    /// </summary>
    /// <param name="value">The zoom input value.</param>
    /// <param name="zoomSpeed">The speed of zooming.</param>
    public void Zoom(float value, float zoomSpeed, Vector3 borderDistance)
    {
        if (snapshot == null || Pos == null) return;
        float deltaTime = Time.deltaTime;

        // 1. Berechne die Verschiebung (entlang der lokalen X-Achse, da vorwärts = x)
        Vector3 displacement = new Vector3(value, 0f, 0f) * zoomSpeed * deltaTime;

        // 2. Aktuelle Position speichern (Start)
        Vector3 currentPos = Pos.transform.position;

        // 3. Neue Ziel-Position berechnen
        Vector3 newPosition = currentPos + displacement;

        // 4. Clamping basierend auf der START-Position (currentPos)
        // Ändere die Position auf x clamping
        float clampedX = Mathf.Clamp(newPosition.x,
            currentPos.x - borderDistance.x,
            currentPos.x + borderDistance.x);

        float clampedY = currentPos.y; // new clampedY wäre newPosition.y und downwards
        float clampedZ = currentPos.z; // New clampedZ = newPosition.z and left right

        Pos.transform.position = new Vector3(clampedX, clampedY, clampedZ);
    }

    /// <summary>
    /// Rotate the inspected object based on the input vector.
    /// </summary>
    /// <param name="input">Rotation input vector.</param>
    internal void Rotate(Vector2 input)
    {
        if (snapshot == null || Pos == null) return;

        // Drehen um die globale UP-Achse = Vertikale Drehung wie im Bild
        Pos.transform.Rotate(Vector3.up, input.x, Space.World);
        // Drehen um die globale forward-achse = Horizontale Drehung wie im Bild
        Pos.transform.Rotate(Vector3.forward, input.y, Space.World);
    }

    /// <summary>
    /// Rotate the inspected object around the X axis.
    /// </summary>
    /// <param name="degrees">Degrees to rotate.</param>
    internal void RotateX(float degrees)
    {
        if (snapshot == null || Pos == null) return;
        // Drehen um die Rechts achse = vorwärts und Rückwärts kippen
        Pos.transform.Rotate(Vector3.right, degrees, Space.World);
    }

    [ContextMenu("Test Correction")]
    void Test_Correction()
    {
        Corrector(cam_icon);
    }

    #region Icon
    /// <summary>
    /// Renders one frame of the object into a texture and returns it. A texture already assigned to
    /// cam_icon is reused and never released here.
    /// </summary>
    public async Task<Texture2D> CaptureIcon(GameObject obj, bool background = false, bool transparency = true)
    {
        if (cam_icon == null)
        {
            Debug.LogError("Icon-Kamera ist nicht gesetzt.");
            return null;
        }

        // Destroys any earlier copy and resets Pos, so framing starts from identity rotation.
        Clear();
        busy = true;
        gameObject.SetActive(true);

        Instant(obj);

        Initial(cam_icon, true, background);

        if (transparency)
        {
            // wichtig für alpha
            var hdCam = cam_icon.GetComponent<HDAdditionalCameraData>();
            if (hdCam != null)
            {
                // no skybox
                hdCam.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color;
                // An alpha of 0 gives a transparent background. Only the clear mode is put back
                // afterwards; the background colour stays set.
                hdCam.backgroundColorHDR = new Color(0, 0, 0, 0);
            }
        }

        snapshot.SetActive(true);
        Corrector(cam_icon);

        // Resumes on Unity's main thread later, so the transform changes from Corrector are in
        // place before rendering.
        await Task.Yield();

        bool createdNewRT = false;

        // Wearable objects get their own render size. Only a texture created here is released
        // below.
        if (!snapshot.TryGetComponent<Wearable>(out _))
        {
            if (cam_icon.targetTexture == null)
            {
                cam_icon.targetTexture = RenderTexture.GetTemporary(RTSize.x, RTSize.y, 32);
                createdNewRT = true;
            }
        }
        else
        {

            if (cam_icon.targetTexture == null)
            {
                cam_icon.targetTexture = RenderTexture.GetTemporary(RTSizeWearable.x, RTSizeWearable.y, 32);
                createdNewRT = true;
            }
        }

        // Renders synchronously into targetTexture, independent of the camera's normal frame.
        cam_icon.Render();

        await Task.Delay(10);

        RenderTexture prevRT = RenderTexture.active;
        // ReadPixels copies from the active render texture, so it is switched and then restored
        // for other rendering.
        RenderTexture.active = cam_icon.targetTexture;

        // ARGB32 keeps the alpha channel that the transparent clear produced.
        var result = new Texture2D(cam_icon.targetTexture.width, cam_icon.targetTexture.height, TextureFormat.ARGB32, false, false);
        result.ReadPixels(new Rect(0, 0, result.width, result.height), 0, 0);
        result.Apply();

        RenderTexture.active = prevRT;

        if (createdNewRT)
        {
            RenderTexture.ReleaseTemporary(cam_icon.targetTexture);
            cam_icon.targetTexture = null;
        }

        busy = false;

        await Task.Yield();
        Clear();
        // Clear nulls icon, so the result must be assigned after it.
        icon = result; // nach Clear, das icon zurücksetzt

        if (transparency)
        {
            var hdCam = cam_icon.GetComponent<HDAdditionalCameraData>();
            if (hdCam != null)
            {
                hdCam.clearColorMode = HDAdditionalCameraData.ClearColorMode.Sky;
            }
        }

        return result;
    }

    #endregion

    /// <summary>
    /// Returns everything to rest. It fires Inspecting_Abort on every call, including from Awake
    /// and at the start of each capture. Pos must be assigned.
    /// </summary>
    [ContextMenu("Clear")]
    public void Clear()
    {
        busy = false;
        Inspecting_Abort.Invoke();
        Pos.transform.position = Vector3.zero;
        Pos.transform.rotation = Quaternion.Euler(0, 0, 0);

        if (temp_render != null)
        {
            if (cam != null && cam.targetTexture == temp_render) cam.targetTexture = null;
            RenderTexture.ReleaseTemporary(temp_render);
            temp_render = null;
        }

        image = null;
        icon = null;

        if (snapshot != null)
        {
            Destroy(snapshot);
            snapshot = null;
        }

        if (cam != null)
        {
            cam.gameObject.SetActive(false);
        }

        if (cam_icon != null)
        {
            cam_icon.gameObject.SetActive(false);
        }

        if (cam_ortho != null)
        {
            cam_ortho.gameObject.SetActive(false);
        }

        if (lighting != null)
        {
            lighting.SetActive(false);
        }

        if (background != null)
        {
            // Unlike the lighting, the background is left enabled at rest.
            background.SetActive(true);
        }
    }

    #region Iso

    /// <summary>
    /// Isometric variant of CaptureIcon. It uses the camera's clearFlags instead of the HDRP
    /// settings, and does not restore them.
    /// </summary>
    public async Task<Texture2D> CaptureIso(GameObject obj, bool back = false, bool transparency = true)
    {
        if (cam_icon == null)
        {
            Debug.LogError("Iso-Icon-Kamera ist nicht gesetzt (cam_icon).");
            return null;
        }

        // Cleanup von temp-Objekten/Textures
        Clear();
        busy = true;
        gameObject.SetActive(true);
        cam_icon.gameObject.SetActive(true);

        // Objekt instanzieren
        Instant(obj);

        // Camera-State / Lighting etc.
        Initial(cam_icon, true, back);

        // Transparenz / clear flags
        if (transparency)
        {
            cam_icon.clearFlags = CameraClearFlags.SolidColor;
            cam_icon.backgroundColor = new Color(0, 0, 0, 0); // alpha = 0
        }

        snapshot.SetActive(true);

        // Drehungen anwenden (nutze Pos.transform wie in anderen Methoden)
        Pos.transform.Rotate(Vector3.right, isoRotX, Space.World);
        Pos.transform.Rotate(Vector3.up, isoRotY, Space.World);
        Pos.transform.Rotate(Vector3.forward, isoRotZ, Space.World);

        // Korrektur: Iso-Korrektur, die RotationOffset ignoriert
        CorrectorIso(cam_icon);

        // kurz warten (HDRP / Rendering-Sync)
        await Task.Yield();

        // RenderTexture: Ziel bestimmen (wie in CaptureIcon)
        bool createdNewRT = false;

        if (!snapshot.TryGetComponent<Wearable>(out _))
        {
            if (cam_icon.targetTexture == null)
            {
                cam_icon.targetTexture = RenderTexture.GetTemporary(RTSize.x, RTSize.y, 32);
                createdNewRT = true;
            }
        }
        else
        {
            if (cam_icon.targetTexture == null)
            {
                cam_icon.targetTexture = RenderTexture.GetTemporary(RTSizeWearable.x, RTSizeWearable.y, 32);
                createdNewRT = true;
            }
        }

        // Render
        await Task.Yield();
        cam_icon.Render();

        // stabilisieren
        await Task.Delay(10);

        // Readback
        RenderTexture prevRT = RenderTexture.active;
        RenderTexture.active = cam_icon.targetTexture;

        var result = new Texture2D(cam_icon.targetTexture.width, cam_icon.targetTexture.height, TextureFormat.ARGB32, false, false);
        result.ReadPixels(new Rect(0, 0, result.width, result.height), 0, 0);
        result.Apply();

        RenderTexture.active = prevRT;

        // RT freigeben, falls wir sie temporär angelegt haben
        if (createdNewRT)
        {
            RenderTexture.ReleaseTemporary(cam_icon.targetTexture);
            cam_icon.targetTexture = null;
        }

        busy = false;

        await Task.Yield();
        Clear();
        icon = result; // nach Clear, das icon zurücksetzt

        return result;
    }

    #endregion

    #region GUI

    internal void ResetInspector()
    {
        Pos.transform.localPosition = Vector3.zero;
        Pos.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        // Corrector reapplies RotationOffset and the framing distance onto the now-zeroed
        // transform.
        Corrector(cam);
    }

    internal void ChangeState()
    {
        Animator animator = snapshot.GetComponentInChildren<Animator>();
        // Any State other than 0 goes to 0. This needs a live snapshot.
        if (animator != null) animator.SetInteger("State", animator.GetInteger("State") == 0 ? 100 : 0);
    }

    /// <summary>
    /// Depth-first walk, so every descendant gets the layer, not just the direct children.
    /// </summary>
    internal static void SetLayerRecursively(GameObject obj, int layer)
    {
        if (obj == null) return;

        // assign new
        obj.layer = layer;

        // recursive solo kind
        foreach (Transform c in obj.transform)
        {
            SetLayerRecursively(c.gameObject, layer);
        }
    }

    #endregion

    public GameObject GetItem()
    => origin;
}
