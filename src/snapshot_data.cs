/*
 * Measures how far an object's own colliders reach along six world directions by moving thin
 * overlap boxes outward step by step. It then stores a bounding Size and a center Offset. Sizing
 * runs the six scans asynchronously, yielding between steps and stopping once isDestroyed is set.
 * Sizing_Editor runs the same six scans synchronously with a simpler loop. Each scan counts steps
 * whose box still touches a cached collider, and one step covers distance / steps world units.
 * Each Size component is the sum of two opposite counts times that step; each Offset component is
 * half their difference, negated.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class snapshot_data : MonoBehaviour
{
    [Tooltip("Maximum scan distance in world units.")]
    public float distance = 2f;

    [Tooltip("Number of scanning steps for precision.")]
    public int steps = 200;

    [Tooltip("Indicates whether the sizing process is currently running.")]
    public bool sizing = false;

    [Space(16)]
    [Tooltip("Computed offset of the object relative to its local space.")]
    [SerializeField] public Vector3 Offset;

    [Tooltip("Computed bounding size of the object.")]
    [SerializeField] public Vector3 Size;

    [SerializeField] public Vector3 RotationOffset;

    /// <summary>
    /// World length of one scan step; with the defaults this is 2 / 200 = 0.01 units.
    /// </summary>
    public float scaling { get { return distance / steps; } }

    /// <summary>
    /// Filled from GetComponentsInChildren the first time a scan finds it null or empty. Only hits
    /// on these colliders count as part of the object.
    /// </summary>
    [SerializeField] private Collider[] colliders;
    /// <summary>
    /// Set by OnDestroy and by a caught MissingReferenceException. The async scan checks it before
    /// and after each await and stops once it is set.
    /// </summary>
    private bool isDestroyed = false;
    #region resizer for hitbox editing

    private void OnDestroy()
    {
        isDestroyed = true; // ← blockt alle weiteren Aufrufe
    }

    [ContextMenu("TEST: Sizing")]
    async void Resize()
    {
        await Sizing();
    }

    public async Task Sizing()
    {
        if (isDestroyed) return;

        sizing = true;

        int[] results = new int[6];
        // Slots are filled in the order forward, back, up, down, right, left. Each slab spans
        // distance on the two other axes and one step along the scan axis. The corrector moves it
        // half a step outward, so step i covers the range from i to i+1 steps from the root
        // position.
        results[0] = await Cast(Vector3.forward * scaling, Vector3.forward * scaling / 2, new Vector3(distance, distance, scaling));
        if (isDestroyed) { sizing = false; return; }

        results[1] = await Cast(Vector3.back * scaling, Vector3.back * scaling / 2, new Vector3(distance, distance, scaling));
        if (isDestroyed) { sizing = false; return; }

        results[2] = await Cast(Vector3.up * scaling, Vector3.up * scaling / 2, new Vector3(distance, scaling, distance));
        if (isDestroyed) { sizing = false; return; }

        results[3] = await Cast(Vector3.down * scaling, Vector3.down * scaling / 2, new Vector3(distance, scaling, distance));
        if (isDestroyed) { sizing = false; return; }

        results[4] = await Cast(Vector3.right * scaling, Vector3.right * scaling / 2, new Vector3(scaling, distance, distance));
        if (isDestroyed) { sizing = false; return; }

        results[5] = await Cast(Vector3.left * scaling, Vector3.left * scaling / 2, new Vector3(scaling, distance, distance));
        if (isDestroyed) { sizing = false; return; }

        // The first component combines the forward and back counts, the second up and down, and
        // the third right and left. Example with scaling 0.01: forward 30 and back 10 give Size.x
        // = 40 * 0.01 = 0.4 and Offset.x = 20 * 0.01 * -0.5 = -0.1. Equal counts give an offset of
        // 0.
        Offset = new Vector3(
            (results[0] - results[1]) * scaling * -0.5f,
            (results[2] - results[3]) * scaling * -0.5f,
            (results[4] - results[5]) * scaling * -0.5f
        );
        Size = new Vector3(
            (results[0] + results[1]) * scaling,
            (results[2] + results[3]) * scaling,
            (results[4] + results[5]) * scaling
        );

        sizing = false;
    }

    /// <summary>
    /// Repeats the inner scan, with each pass starting where the total so far ends, until a pass
    /// adds nothing. Example: passes returning 120, then 40, then 0 give 160.
    /// </summary>
    private async Task<int> Cast(Vector3 position, Vector3 corrector, Vector3 size)
    {
        if (isDestroyed) return 0;
        int counted = 0;
        int previous = 0;
        while(true)
        {
            if(isDestroyed) break;
            counted += await Cast(position, corrector, size, counted);
            if (isDestroyed) break;
            if (counted == previous)
            {
                break;
            }
            previous = counted;
        }

        return counted;
    }

    /// <summary>
    /// Estimates the extent with up to two probes before stepping, all measured from
    /// alreadyCounted. With steps 200, midStep is 100 and quarterStep is 50. A hit at 100 credits
    /// 100, and a further hit at 150 raises that to 150. A miss at 100 followed by a hit at 50
    /// credits 50. The step loop then starts after the credited count and adds one per hit.
    /// </summary>
    private async Task<int> Cast(Vector3 position, Vector3 corrector, Vector3 size, int alreadyCounted)
    {
        if (isDestroyed) return 0;
        int counter = 0;
        int fail = 0;

        int midStep = steps / 2;
        int quarterStep = steps / 4;

        if ((colliders == null || colliders.Length == 0) && !isDestroyed)
            colliders = GetComponentsInChildren<Collider>();
        if (isDestroyed) return 0;

        // Schutz: wenn Objekt schon zerstört wurde → sofort abbrechen
        if (isDestroyed) return counter;

        Vector3 rootPos;
        // The code treats MissingReferenceException on transform access as the object being gone:
        // it sets isDestroyed and returns the count so far.
        try { rootPos = transform.position; }
        catch (MissingReferenceException)
        {
            isDestroyed = true;
            return counter;
        }

        // Erste Prüfung bei midStep
        Vector3 midPos = rootPos + position * (midStep + alreadyCounted) + corrector;
        // The half extents divide by 2.001 instead of 2, so each box is slightly smaller than one
        // slab and neighbouring slabs do not overlap on their shared faces.
        bool midHit = Physics.OverlapBox(midPos, size / 2.001f).Any(IsOwnCollider);

        if (midHit)
        {
            counter += midStep;

            if (isDestroyed) return counter;
            try { rootPos = transform.position; }
            catch (MissingReferenceException)
            {
                isDestroyed = true;
                return counter;
            }

            Vector3 skipPos = rootPos + position * (midStep + quarterStep + alreadyCounted) + corrector;
            if (Physics.OverlapBox(skipPos, size / 2.001f).Any(IsOwnCollider))
                counter += quarterStep;
        }
        else
        {
            if (isDestroyed) return counter;
            try { rootPos = transform.position; }
            catch (MissingReferenceException)
            {
                isDestroyed = true;
                return counter;
            }

            Vector3 skipPos = rootPos + position * (quarterStep + alreadyCounted) + corrector;
            if (Physics.OverlapBox(skipPos, size / 2.001f).Any(IsOwnCollider))
                counter += quarterStep;
        }

        // Hauptiteration
        for (int i = counter + alreadyCounted; i < steps + alreadyCounted; i++)
        {
            if (isDestroyed) break;

            // Sichere Transform-Abfrage
            try
            {
                rootPos = transform.position;
            }
            catch (MissingReferenceException)
            {
                isDestroyed = true;
                break;
            }

            Vector3 castPos = rootPos + position * i + corrector;
            Collider[] hits = Physics.OverlapBox(castPos, size / 2.001f);

            // fail counts misses in a row and any hit resets it. A gap of up to two empty steps is
            // bridged, and a third miss in a row ends the pass.
            if (System.Array.Exists(hits, IsOwnCollider))
            {
                counter++;
                fail = 0;
            }
            else
            {
                fail++;
                if (fail > 2) break;
            }

            // Verzögert aus dem Physik-Step – verhindert Destroy-Zugriffsfehler
            await Task.Yield();

            // falls zwischendurch das Objekt gelöscht wurde → beenden
            if (isDestroyed) break;
        }

        return counter;
    }

    /// <summary>
    /// Synchronous variant with no destroy checks and no probe skipping. Each direction runs
    /// Cast_Editor once from step 0, and the results go into the same Size and Offset formulas as
    /// in Sizing.
    /// </summary>
    public void Sizing_Editor()
    {
        sizing = true;

        int[] results = new int[6];
        results[0] = Cast_Editor(Vector3.forward * scaling, Vector3.forward * scaling / 2, new Vector3(distance, distance, scaling));
        results[1] = Cast_Editor(Vector3.back * scaling, Vector3.back * scaling / 2, new Vector3(distance, distance, scaling));
        results[2] = Cast_Editor(Vector3.up * scaling, Vector3.up * scaling / 2, new Vector3(distance, scaling, distance));
        results[3] = Cast_Editor(Vector3.down * scaling, Vector3.down * scaling / 2, new Vector3(distance, scaling, distance));
        results[4] = Cast_Editor(Vector3.right * scaling, Vector3.right * scaling / 2, new Vector3(scaling, distance, distance));
        results[5] = Cast_Editor(Vector3.left * scaling, Vector3.left * scaling / 2, new Vector3(scaling, distance, distance));
        Offset = new Vector3((results[0] - results[1]) * scaling * -0.5f, (results[2] - results[3]) * scaling * -0.5f, (results[4] - results[5]) * scaling * -0.5f);
        Size = new Vector3((results[0] + results[1]) * scaling, (results[2] + results[3]) * scaling, (results[4] + results[5]) * scaling);

        sizing = false;
    }

    #region EditorFunctions

    /// <summary>
    /// Returns false for every hit once the object is destroyed or when no colliders are cached, so
    /// pending scans stop counting.
    /// </summary>
    private bool IsOwnCollider(Collider hit) => !isDestroyed && colliders != null && System.Array.Exists(colliders, c => c == hit);

    /// <summary>
    /// Has no destroy or null check; Cast_Editor fills colliders just before it is used.
    /// </summary>
    private bool IsOwnColliderEditor(Collider hit) => System.Array.Exists(colliders, c => c == hit);

    private int Cast_Editor(Vector3 position, Vector3 corrector, Vector3 size)
    {
        int counter = 0;
        int fail = 0;
        if (colliders == null || colliders.Length == 0) colliders = this.GetComponentsInChildren<Collider>();
        // Examines at most steps slabs, so an editor count never exceeds steps, unlike the
        // repeated passes of the async scan.
        for (int i = 0; i < steps; i++)
        {
            Vector3 castPos = transform.position + position * i + corrector;
            Collider[] hits = Physics.OverlapBox(castPos, size / 2.001f);

            if (System.Array.Exists(hits, IsOwnColliderEditor))
            {
                counter++;
                fail = 0;
            }
            else
            {
                fail++;
                if (fail > 2)
                {
                    break;
                }
            }
        }
        return counter;
    }

    #endregion
    #endregion
}
