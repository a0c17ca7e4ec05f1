/*
 * Moves weapons between their holster anchors and the hand anchors in response to four use inputs,
 * a holster input or an inventory click, and keeps track of which item is in which hand. Each
 * request goes through HandleUseAsync or UseItemFromInventoryAsync to one of three use paths. A
 * primary from PrimaryA or PrimaryB is treated as two-handed and fills both hand records;
 * SecondaryA goes to the right hand and SecondaryB to the left. Every path first holsters whatever
 * conflicts with it, puts the item back if it is already held, and otherwise calls MoveItemAsync.
 * MoveItemAsync animates the transform over several frames, reparents it under the target anchor,
 * and switches rigs, hand constraints, the item's animator state and its Interactable. The records
 * use EquipmentSlot.Head to mean no slot, and per-item ItemState entries hold the cancellation
 * source that lets a new move of an item stop its previous one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;

/// <summary>
/// Handles holstering and equipping of the weapon in the two weapon slots.
/// </summary>
public class WeaponSlotUseController : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private PlayerInventory playerInventory;
    /// <summary>
    /// Supplies the holster anchors by slot, the HandSlotR/HandSlotL parents and the HandR/HandL
    /// constraint transforms; while it is null the use and holster paths return without doing
    /// anything, and SetAnchors can replace it at runtime.
    /// </summary>
    [SerializeField] private EquipmentAnchorSet anchors;

    [Header("Animation")]
    [SerializeField] private float drawDuration = 0.15f;
    /// <summary>
    /// Maps the normalized move time to an interpolation weight; if it is null, the weight is the
    /// raw time fraction.
    /// </summary>
    [SerializeField] private AnimationCurve drawCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Item Animator (optional)")]
    [Tooltip("Name des int-Parameters im Item-Animator, z.B. 'State'.")]
    [SerializeField] private string animatorStateParam = "State";
    [Tooltip("Wert für State, um Equip-Transition zu triggern (z.B. 1).")]
    [SerializeField] private int animatorValueEquip = 1;
    [Tooltip("Wert für State, um Holster/Idle-Transition zu triggern (z.B. 3).")]
    [SerializeField] private int animatorValueHolster = 3;

    [Header("Hand Rigs (optional)")]
    [Tooltip("Rig für die rechte Hand (kann automatisch aus anchors.HandR gefunden werden).")]
    [SerializeField] private Rig rightHandRig;
    [Tooltip("Rig für die linke Hand (kann automatisch aus anchors.HandL gefunden werden).")]
    [SerializeField] private Rig leftHandRig;
    [Tooltip("Wenn aktiv, wird bei Benutzung der Hand der zugehörige Rig auf Weight 1 gesetzt, sonst 0.")]
    [SerializeField] private bool useHandRigs = true;

    [Header("Hand Constraints (optional)")]
    [Tooltip("Wenn aktiv, werden Position-/RotationConstraints auf HandR/HandL mit Item-Targets als Source befüllt und aktiviert.")]
    [SerializeField] private bool useHandConstraints = true;

    [Header("Inventory Quick Use")]
    [SerializeField] private bool allowInventoryUse = true;

    [Header("Runtime State (Debug)")]
    [SerializeField] private Item primaryItem;
    [SerializeField] private EquipmentSlot primarySlot;
    [SerializeField] private Item rightHandItem;
    [SerializeField] private EquipmentSlot rightHandSlot;
    [SerializeField] private Item leftHandItem;
    [SerializeField] private EquipmentSlot leftHandSlot;

    /// <summary>
    /// Hash of animatorStateParam, set in Awake or lazily by SetAnimatorState while it is still 0.
    /// </summary>
    private int animatorStateParamHash;

    /// <summary>
    /// Per-item move bookkeeping: inHand is set only when a move completes, and cts is the
    /// cancellation source of the item's latest move, replaced on every move.
    /// </summary>
    private class ItemState
    {
        public bool inHand;
        public CancellationTokenSource cts;
    }

    /// <summary>
    /// Selects which hand rigs and constraints a move touches; Both covers right and left.
    /// </summary>
    private enum HandUsage
    {
        None,
        Right,
        Left,
        Both
    }

    /// <summary>
    /// Entries are created on first use by GetState and are removed only in OnDestroy, so an item
    /// keeps its state across repeated draws.
    /// </summary>
    private readonly Dictionary<Item, ItemState> itemStates = new Dictionary<Item, ItemState>();

    /// <summary>
    /// Hand IK targets found by name inside an item; either field may be null.
    /// </summary>
    private struct ItemHandTargets
    {
        public Transform right;
        public Transform left;
    }

    private Transform RightHandAnchor => anchors != null ? anchors.HandSlotR : null;
    private Transform LeftHandAnchor => anchors != null ? anchors.HandSlotL : null;

    private void Awake()
    {
        // The hash is computed only for a non-empty name; otherwise it stays 0, and
        // SetAnimatorState also bails out on the empty name.
        if (!string.IsNullOrEmpty(animatorStateParam))    animatorStateParamHash = Animator.StringToHash(animatorStateParam);
        AutoResolveHandRigs();
    }

    /// <summary>
    /// Falls Rigs nicht im Inspector verdrahtet sind, versucht das Script,
    /// die Rigs von den Anchor-Transforms zu ziehen.
    /// </summary>
    private void AutoResolveHandRigs()
    {
        // Fills only rigs that are still unset, so a rig assigned in the inspector wins, and a rig
        // resolved from earlier anchors is kept even after SetAnchors.
        if (anchors == null) return;

        if (!rightHandRig && anchors.HandR)
            rightHandRig = anchors.HandR.GetComponent<Rig>();

        if (!leftHandRig && anchors.HandL)
            leftHandRig = anchors.HandL.GetComponent<Rig>();
    }

    // === Input actions (Action events) ===

    // Mapping: 1/2 P_A/B 3/4 S_A/B
    public void OnUsePA(InputAction.CallbackContext context)
    {
        // The task is not awaited, so the input callback returns at once while the swap runs over
        // the following frames; HandleUseAsync maps the index to a slot.
        HandleUseAsync(1, context);
    }

    // Mapping: 1/2 P_A/B 3/4 S_A/B
    public void OnUsePB(InputAction.CallbackContext context)
    {
        HandleUseAsync(2, context);
    }

    // Mapping: 1/2 P_A/B 3/4 S_A/B
    public void OnUseSA(InputAction.CallbackContext context)
    {
        HandleUseAsync(3, context);
    }

    // Mapping: 1/2 P_A/B 3/4 S_A/B
    public void OnUseSB(InputAction.CallbackContext context)
    {
        HandleUseAsync(4, context);
    }

    public void OnHolster(InputAction.CallbackContext context)
    {
        // Only the performed phase triggers a holster, so the started and canceled callbacks of
        // the same press are ignored.
        if (!context.performed) return;
        HandleHolsterAsync();
    }
    
    /// <summary>
    /// Parameterless variant for callers without an input context; it has no phase check.
    /// </summary>
    public void OnHolster()
    {
        HandleHolsterAsync();
    }

    // === Core logic ===

    private async Task HandleUseAsync(int index, InputAction.CallbackContext context)
    {
        // All four OnUse handlers rely on this check; started and canceled phases fall through
        // without action.
        if (!context.performed) return;
        if (playerInventory == null || anchors == null) return;

        // 1 and 2 draw a two-handed primary, 3 draws SecondaryA into the right hand and 4 draws
        // SecondaryB into the left hand.
        switch (index)
        {
            case 1:
                await UsePrimaryAsync(EquipmentSlot.PrimaryA);
                break;
            case 2:
                await UsePrimaryAsync(EquipmentSlot.PrimaryB);
                break;
            case 3:
                await UseSecondaryRightAsync(EquipmentSlot.SecondaryA);
                break;
            case 4:
                await UseSecondaryLeftAsync(EquipmentSlot.SecondaryB);
                break;
            default:
                Debug.LogWarning($"WeaponSlotUseController.OnUse: Unsupported index {index}");
                break;
        }
    }

    /// <summary>
    /// Holster beider Hände zurück in ihre ursprünglichen Slots.
    /// </summary>
    private async Task HandleHolsterAsync()
    {
        if (playerInventory == null || anchors == null) return;
        
        // Set before any item is checked, so it is cleared even when both hands are empty.
        GameManager.instance.equipUI = false;

        // zuerst Primär
        if (primaryItem != null)
        {
            // A held primary occupies both hands, so holstering it clears all three records and
            // returns without looking at the hand records, which only mirror it. The move starts
            // from the right hand anchor because the primary is parented there.
            var holsterPrimary = anchors.GetAnchor(primarySlot);
            if (holsterPrimary && RightHandAnchor)
            {
                var state = GetState(primaryItem);
                await MoveItemAsync(primaryItem, RightHandAnchor, holsterPrimary, state, false, HandUsage.Both);
            }

            // Records are cleared even when the holster or hand anchor was missing and no move
            // happened, which leaves the item where it is.
            primaryItem = null;
            primarySlot = EquipmentSlot.Head;
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
            return;
        }

        // rechte Hand Secondary
        if (rightHandItem != null)
        {
            // Without a primary, the right and left secondaries are holstered one after the other;
            // the left move starts only once the right move has finished.
            var holsterR = anchors.GetAnchor(rightHandSlot);
            if (holsterR && RightHandAnchor)
            {
                var state = GetState(rightHandItem);
                await MoveItemAsync(rightHandItem, RightHandAnchor, holsterR, state, false, HandUsage.Right);
            }
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
        }

        // linke Hand Secondary
        if (leftHandItem != null)
        {
            var holsterL = anchors.GetAnchor(leftHandSlot);
            if (holsterL && LeftHandAnchor)
            {
                var state = GetState(leftHandItem);
                await MoveItemAsync(leftHandItem, LeftHandAnchor, holsterL, state, false, HandUsage.Left);
            }
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
        }
    }

    /// <summary>
    /// Benutzt ein Item aus dem Inventar (z.B. Klick auf einen Inventar-Slot),
    /// indem es in einen WeaponSlot ausgerüstet und ggf. in die Hand genommen wird.
    /// </summary>
    public void UseItemFromInventory(Item item)
    {
        // Inventory use can be switched off in the inspector; a null item is ignored.
        if (!allowInventoryUse || item == null) return;

        // Use async helper to resolve slot and equip via PlayerInventory
        UseItemFromInventoryAsync(item);
    }

    /// <summary>
    /// Async-Variant der Inventar-Nutzung, analog zu OnUse*,
    /// aber explizit vom Inventar ausgelöst.
    /// </summary>
    private async Task UseItemFromInventoryAsync(Item item)
    {
        if (item == null) return;
        if (playerInventory == null || anchors == null)
        {
            Debug.LogWarning("UseItemFromInventory: PlayerInventory oder Anchors fehlen.");
            return;
        }

        // Falls Item noch nicht in einem WeaponSlot ist,
        // apply Equip-Logik wie im PlayerInventory
        if (!TryFindWeaponSlot(item, out var slot))
        {
            // Equip chooses the target slot itself. The second lookup below is needed because the
            // item may land in a slot that is not one of the four weapon slots.
            bool equipped = playerInventory.Equip(item);
            if (!equipped)
            {
                Debug.LogWarning($"UseItemFromInventory: Item {item.name} konnte nicht ausgerüstet werden (kein passender Slot?).");
                return;
            }

            // Falls es ein Wearable war oder nicht als WeaponSlot gefunden wird,
            // greifen wir nicht in die Hand.
            if (!TryFindWeaponSlot(item, out slot))
            {
                // Kein Waffen-Slot -> keine Hand-Nutzung nötig
                Debug.Log($"UseItemFromInventory: Item {item.name} wurde als Wearable ausgerüstet, aber nicht in einem Waffen-Slot – kein Hand-Use.");
                return;
            }
        }

        // Jetzt auf Basis des Slots in die Hand ziehen
        if (slot == EquipmentSlot.PrimaryA || slot == EquipmentSlot.PrimaryB)
        {
            // Primary: immer beidhändig behandeln
            await UsePrimaryAsync(slot);
        }
        else if (slot == EquipmentSlot.SecondaryA)
        {
            // Unlike the input path, the slot here comes from where the item actually sits, so an
            // item in SecondaryA always goes to the right hand.
            await UseSecondaryRightAsync(slot);
        }
        else if (slot == EquipmentSlot.SecondaryB)
        {
            await UseSecondaryLeftAsync(slot);
        }
        else
        {
            Debug.LogWarning($"UseItemFromInventory: Slot {slot} wird für Hand-Use aktuell nicht unterstützt.");
        }
    }

    private bool TryFindWeaponSlot(Item item, out EquipmentSlot slot)
    {
        // Head is only a placeholder for the out value when false is returned.
        slot = EquipmentSlot.Head;
        if (item == null || playerInventory == null) return false;

        // The four weapon slots are checked in a fixed order, so if the same item were in two
        // slots, the earlier of PrimaryA, PrimaryB, SecondaryA, SecondaryB wins.
        if (playerInventory.Get(EquipmentSlot.PrimaryA) == item)
        {
            slot = EquipmentSlot.PrimaryA;
            return true;
        }
        if (playerInventory.Get(EquipmentSlot.PrimaryB) == item)
        {
            slot = EquipmentSlot.PrimaryB;
            return true;
        }
        if (playerInventory.Get(EquipmentSlot.SecondaryA) == item)
        {
            slot = EquipmentSlot.SecondaryA;
            return true;
        }
        if (playerInventory.Get(EquipmentSlot.SecondaryB) == item)
        {
            slot = EquipmentSlot.SecondaryB;
            return true;
        }

        return false;
    }

    // === Primary (beidhändig) ===

    private async Task UsePrimaryAsync(EquipmentSlot slot)
    {
        // The slot is read at call time, so an empty slot makes the input do nothing, including no
        // holstering of what is in hand.
        var item = playerInventory.Get(slot);
        if (item == null) return;

        var holsterAnchor = anchors.GetAnchor(slot);
        var handAnchor = RightHandAnchor;

        // Both anchors must exist; the primary always uses the right hand anchor as its parent in
        // hand.
        if (!holsterAnchor || !handAnchor) return;

        var state = GetState(item);

        // toggle auf gleiches Primary-Item
        if (primaryItem == item && primarySlot.Equals(slot))
        {
            // Pressing the key of the primary already held puts it back and empties both hands, so
            // the same input alternates between draw and holster.
            await MoveItemAsync(item, handAnchor, holsterAnchor, state, false, HandUsage.Both);
            primaryItem = null;
            primarySlot = EquipmentSlot.Head;
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
            return;
        }

        // andere Primary-Waffe -> alte wieder ins Holster
        if (primaryItem != null)
        {
            // Switching from one primary to the other holsters the old one first; that move is
            // awaited, so the new draw starts only after the old item is back.
            var oldHolster = anchors.GetAnchor(primarySlot);
            if (oldHolster && RightHandAnchor)
            {
                var oldState = GetState(primaryItem);
                await MoveItemAsync(primaryItem, RightHandAnchor, oldHolster, oldState, false, HandUsage.Both);
            }

            primaryItem = null;
            primarySlot = EquipmentSlot.Head;
        }

        // bei Primary-Use Secondary-Hände leeren (ins Holster)
        if (rightHandItem != null)
        {
            // Any one-handed secondaries are put away before the two-handed draw, each with its
            // own hand's rig and constraints.
            var secHolster = anchors.GetAnchor(rightHandSlot);
            if (secHolster && RightHandAnchor)
            {
                var secState = GetState(rightHandItem);
                await MoveItemAsync(rightHandItem, RightHandAnchor, secHolster, secState, false, HandUsage.Right);
            }
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
        }

        if (leftHandItem != null)
        {
            var secHolster = anchors.GetAnchor(leftHandSlot);
            if (secHolster && LeftHandAnchor)
            {
                var secState = GetState(leftHandItem);
                await MoveItemAsync(leftHandItem, LeftHandAnchor, secHolster, secState, false, HandUsage.Left);
            }
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
        }

        // Item rüberziehen (beidhändig: HandSlotR)
        await MoveItemAsync(item, holsterAnchor, handAnchor, state, true, HandUsage.Both);
        // Records are written only after the draw move finishes. Mirroring the primary into both
        // hand records keeps the three records consistent, and every path that clears the primary
        // clears all three.
        primaryItem = item;
        primarySlot = slot;

        // State für Hände spiegeln (beidhändig)
        rightHandItem = item;
        rightHandSlot = slot;
        leftHandItem = item;
        leftHandSlot = slot;
    }

    // === Secondary R / L ===

    private async Task UseSecondaryRightAsync(EquipmentSlot slot)
    {
        var item = playerInventory.Get(slot);
        if (item == null) return;

        var holsterAnchor = anchors.GetAnchor(slot);
        var handAnchor = RightHandAnchor; // HandSlotR

        if (!holsterAnchor || !handAnchor) return;

        var state = GetState(item);

        // wenn Primary aktiv ist -> primär komplett wegstecken
        if (primaryItem != null)
        {
            // Drawing a secondary while a primary is held first holsters the primary and clears
            // all records, then continues with empty hands.
            var primHolster = anchors.GetAnchor(primarySlot);
            if (primHolster && RightHandAnchor)
            {
                var primState = GetState(primaryItem);
                await MoveItemAsync(primaryItem, RightHandAnchor, primHolster, primState, false, HandUsage.Both);
            }
            primaryItem = null;
            primarySlot = EquipmentSlot.Head;
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
        }

        // toggle gleiches rechte Secondary-Item
        if (rightHandItem == item && rightHandSlot.Equals(slot))
        {
            // Pressing the same secondary key again returns the item to its holster and clears
            // only the right hand record; the left hand is untouched.
            await MoveItemAsync(item, handAnchor, holsterAnchor, state, false, HandUsage.Right);
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
            return;
        }

        // bestehende rechte Secondary ablösen (ins Holster)
        if (rightHandItem != null && rightHandItem != item)
        {
            // A different right-hand item is swapped out first; the left hand keeps its item, so a
            // right and a left secondary can be held at once.
            var oldHolster = anchors.GetAnchor(rightHandSlot);
            if (oldHolster && handAnchor)
            {
                var oldState = GetState(rightHandItem);
                await MoveItemAsync(rightHandItem, handAnchor, oldHolster, oldState, false, HandUsage.Right);
            }
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
        }

        await MoveItemAsync(item, holsterAnchor, handAnchor, state, true, HandUsage.Right);
        rightHandItem = item;
        rightHandSlot = slot;
    }

    private async Task UseSecondaryLeftAsync(EquipmentSlot slot)
    {
        // Mirrors UseSecondaryRightAsync, using the left hand anchor and HandUsage.Left.
        var item = playerInventory.Get(slot);
        if (item == null) return;

        var holsterAnchor = anchors.GetAnchor(slot);
        var handAnchor = LeftHandAnchor; // HandSlotL

        if (!holsterAnchor || !handAnchor) return;

        var state = GetState(item);

        // wenn Primary aktiv ist -> primär komplett wegstecken
        if (primaryItem != null)
        {
            // The primary is holstered from the right hand anchor, where it was parented, even
            // though this path otherwise works on the left hand.
            var primHolster = anchors.GetAnchor(primarySlot);
            if (primHolster && RightHandAnchor)
            {
                var primState = GetState(primaryItem);
                await MoveItemAsync(primaryItem, RightHandAnchor, primHolster, primState, false, HandUsage.Both);
            }
            primaryItem = null;
            primarySlot = EquipmentSlot.Head;
            rightHandItem = null;
            rightHandSlot = EquipmentSlot.Head;
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
        }
        
        // toggle gleiches linke Secondary-Item
        if (leftHandItem == item && leftHandSlot.Equals(slot))
        {
            await MoveItemAsync(item, handAnchor, holsterAnchor, state, false, HandUsage.Left);
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
            return;
        }

        // bestehende linke Secondary ablösen (ins Holster)
        if (leftHandItem != null && leftHandItem != item)
        {
            var oldHolster = anchors.GetAnchor(leftHandSlot);
            if (oldHolster && handAnchor)
            {
                var oldState = GetState(leftHandItem);
                await MoveItemAsync(leftHandItem, handAnchor, oldHolster, oldState, false, HandUsage.Left);
            }
            leftHandItem = null;
            leftHandSlot = EquipmentSlot.Head;
        }

        // Worked case: with SecondaryA in the right hand, pressing the fourth input skips both
        // holster branches above and draws SecondaryB here, leaving the right hand as it was.
        await MoveItemAsync(item, holsterAnchor, handAnchor, state, true, HandUsage.Left);
        leftHandItem = item;
        leftHandSlot = slot;
    }

    // === Move-Helper ===

    private ItemState GetState(Item item)
    {
        // Creates the state lazily, so every item passed to MoveItemAsync has a non-null ItemState
        // to hold its cancellation source.
        if (!itemStates.TryGetValue(item, out var state))
        {
            state = new ItemState();
            itemStates[item] = state;
        }
        return state;
    }

    private async Task MoveItemAsync(
        Item item,
        Transform fromAnchor,
        Transform toAnchor,
        ItemState state,
        bool toHand,
        HandUsage handUsage)
    {
        // A null fromAnchor is allowed and makes the move start at the item's current pose; a null
        // target aborts before the previous move is cancelled.
        if (item == null || toAnchor == null) return;

        var t = item.transform;

        // alten Task abbrechen
        if (state.cts != null)
        {
            // Cancelling the item's previous move makes that loop return at its next check without
            // reparenting or touching rigs. Only moves of this same item are cancelled; moves of
            // other items keep running.
            state.cts.Cancel();
            state.cts.Dispose();
        }

        state.cts = new CancellationTokenSource();
        var token = state.cts.Token;

        // alte Constraints entfernen, bevor Anchor / Hände bewegt werden
        ReleaseHandConstraints(handUsage);

        // The start pose is taken from fromAnchor, not from where the item currently is, so an
        // item sitting elsewhere jumps to fromAnchor's pose on the first frame.
        var startPos = fromAnchor ? fromAnchor.position : t.position;
        var startRot = fromAnchor ? fromAnchor.rotation : t.rotation;

        var targetPos = toAnchor.position;
        var targetRot = toAnchor.rotation;

        // Worked example: drawDuration 0.15 with 0.05-second frames runs the loop at times 0, 0.05
        // and 0.10, with fractions 0, 0.33 and 0.67. At 0.15 the loop exits, and the parenting
        // below snaps the item the rest of the way. A drawDuration of 0 becomes 0.01, giving one
        // frame at fraction 0.
        var duration = Mathf.Max(0.01f, drawDuration);
        var time = 0f;

        // optional: Equip-Animation triggern (z.B. via Animator)
        if (toHand)
        {
            // The equip state is set at the start of the draw, while the holster state is set only
            // after arrival.
            SetAnimatorState(item, animatorValueEquip);
        }

        // einfache Lerp-Animation im Weltspace
        while (time < duration)
        {
            if (token.IsCancellationRequested) return;

            var t01 = time / duration;
            var w = drawCurve != null ? drawCurve.Evaluate(t01) : t01;

            // Positions are set in world space while the item keeps its old parent; the parent
            // changes only at the end.
            t.position = Vector3.Lerp(startPos, targetPos, w);
            t.rotation = Quaternion.Slerp(startRot, targetRot, w);

            time += Time.deltaTime;
            // Yielding lets the frame continue; with Unity's synchronization context the loop
            // resumes on the main thread, and Time.deltaTime advances time by the previous frame's
            // length.
            await Task.Yield();
        }

        // Checked again because a newer move may have started during the last yield.
        if (token.IsCancellationRequested) return;

        // Item sauber unter dem Ziel-Anchor platzieren
        t.SetParent(toAnchor, false);
        // SetParent with worldPositionStays false, plus zeroed local position and rotation, places
        // the item exactly on the anchor whatever pose the last lerp step left.
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;

        // inHand is written only here, so a cancelled move leaves the previous value.
        state.inHand = toHand;

        // Hand-Rig entsprechend an / aus schalten
        SetHandRig(handUsage, toHand);

        // Hand-Constraints auf HandR/HandL setzen, damit sie die Items verfolgen
        if (toHand)
        {
            // Constraints are applied only after the item is parented to the hand, so the hands
            // follow the item's targets in their final place.
            ApplyHandConstraints(item, handUsage);
        }
        else
        {
            // Holstern: Item in Idle-Pose über Animator
            SetAnimatorState(item, animatorValueHolster);
        }

        // In der Hand ist das Item nicht interagierbar, im Holster wieder schon
        SetItemInteractable(item, !toHand);
    }

    /// <summary>
    /// Interactable am Item (oder in dessen Children) aktivieren/deaktivieren.
    /// </summary>
    private void SetItemInteractable(Item item, bool enabled)
    {
        if (item == null) return;

        // The item root is checked before its children, and only the first Interactable found is
        // changed.
        var interactable = item.GetComponent<Interactable>();
        if (!interactable)
            interactable = item.GetComponentInChildren<Interactable>();

        if (interactable)
            interactable.enabled = enabled;
    }

    private void SetAnimatorState(Item item, int value)
    {
        // Returns silently when the name is empty, the item has no Animator on itself or its
        // children, the Animator has no controller, or the controller lacks an int parameter with
        // that name.
        if (string.IsNullOrEmpty(animatorStateParam)) return;

        // Covers a hash that is still 0 when this runs.
        if (animatorStateParamHash == 0)
            animatorStateParamHash = Animator.StringToHash(animatorStateParam);

        var animator = GetItemAnimator(item);
        if (!animator) return;
        if (!animator.runtimeAnimatorController) return;

        // Prüfen, ob der Parameter existiert und vom Typ Int ist
        bool hasIntParam = false;
        // The parameter list is scanned so that SetInteger is never called with a missing or
        // non-int parameter.
        var parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            var p = parameters[i];
            if (p.nameHash == animatorStateParamHash &&
                p.type == AnimatorControllerParameterType.Int)
            {
                hasIntParam = true;
                break;
            }
        }

        if (!hasIntParam)
        {
            return;
        }

        animator.SetInteger(animatorStateParamHash, value);
    }

    private Animator GetItemAnimator(Item item)
    {
        if (item == null) return null;
        // GetComponentInChildren also checks the item itself and returns the first Animator it
        // finds.
        return item.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Optional: Rig-Weight je nach Hand setzen, wenn ein rightHandRig/leftHandRig konfiguriert ist.
    /// </summary>
    private void SetHandRig(HandUsage usage, bool active)
    {
        // When rigs are disabled, their weights stay as they are.
        if (!useHandRigs) return;

        // Weight is 1 after a draw and 0 after a holster; Both sets the two rigs to the same
        // value.
        float weight = active ? 1f : 0f;

        if (usage == HandUsage.Right || usage == HandUsage.Both)
        {
            if (rightHandRig) rightHandRig.weight = weight;
        }

        if (usage == HandUsage.Left || usage == HandUsage.Both)
        {
            if (leftHandRig) leftHandRig.weight = weight;
        }
    }

    /// <summary>
    /// Constraints auf HandR/HandL temporär entfernen,
    /// bevor Hände oder Anchors verschoben werden.
    /// </summary>
    private void ReleaseHandConstraints(HandUsage usage)
    {
        // Only deactivates the constraints; their sources stay set until ConfigureHandConstraint
        // replaces them.
        if (!useHandConstraints || anchors == null) return;

        if (usage == HandUsage.Right || usage == HandUsage.Both)
            DisableConstraintsOnTransform(anchors.HandR);

        if (usage == HandUsage.Left || usage == HandUsage.Both)
            DisableConstraintsOnTransform(anchors.HandL);
    }

    /// <summary>
    /// Optional: Position-/Rotation-Constraints auf HandR/HandL auf das Item setzen,
    /// so dass die Hände diesem Item folgen.
    /// </summary>
    private void ApplyHandConstraints(Item item, HandUsage usage)
    {
        if (!useHandConstraints || anchors == null || item == null)
            return;

        // If the item has only one of the two targets, both hands of a Both draw bind to that
        // single target; with neither target, they bind to the item root.
        var targets = GetItemHandTargets(item);

        if (usage == HandUsage.Right || usage == HandUsage.Both)
        {
            // Rechte Hand: rechtes HandIK-Target bevorzugen, sonst linkes, sonst Item-Root
            Transform source =
                targets.right != null ? targets.right :
                targets.left  != null ? targets.left  :
                item.transform;

            ConfigureHandConstraint(anchors.HandR, source);
        }

        if (usage == HandUsage.Left || usage == HandUsage.Both)
        {
            // Linke Hand: linkes HandIK-Target bevorzugen, sonst rechtes, sonst Item-Root
            Transform source =
                targets.left  != null ? targets.left  :
                targets.right != null ? targets.right :
                item.transform;

            ConfigureHandConstraint(anchors.HandL, source);
        }
    }

    /// <summary>
    /// Existierende Position-/RotationConstraints auf einem Transform deaktivieren.
    /// </summary>
    private void DisableConstraintsOnTransform(Transform t)
    {
        // Position and rotation constraints are handled separately, so a hand that has only one of
        // them still works.
        if (!t) return;

        var pos = t.GetComponent<PositionConstraint>();
        if (pos) pos.constraintActive = false;

        var rot = t.GetComponent<RotationConstraint>();
        if (rot) rot.constraintActive = false;
    }

    /// <summary>
    /// Setzt am Hand-Transform die PositionConstraint/RotationConstraint so,
    /// dass sie an das sourceTransform (z.B. HandIK-Target) gebunden wird.
    /// </summary>
    private void ConfigureHandConstraint(Transform handTransform, Transform sourceTransform)
    {
        if (!handTransform || !sourceTransform) return;

        var posConstraint = handTransform.GetComponent<PositionConstraint>();
        var rotConstraint = handTransform.GetComponent<RotationConstraint>();

        // A hand with neither constraint is left untouched.
        if (!posConstraint && !rotConstraint) return;

        var source = new ConstraintSource
        {
            sourceTransform = sourceTransform,
            weight = 1f
        };

        // Position
        if (posConstraint)
        {
            // The constraint is switched off and unlocked while its sources are replaced, then
            // locked and switched on again. SetSources replaces the whole list, so the hand ends
            // with exactly this one source at weight 1.
            posConstraint.constraintActive = false;
            posConstraint.locked = false;

            var sources = new List<ConstraintSource> { source };
            posConstraint.SetSources(sources);

            posConstraint.locked = true;
            posConstraint.constraintActive = true;
        }

        // Rotation
        if (rotConstraint)
        {
            // Same sequence for rotation, with its own list because each constraint gets its own
            // sources.
            rotConstraint.constraintActive = false;
            rotConstraint.locked = false;

            var sources = new List<ConstraintSource> { source };
            rotConstraint.SetSources(sources);

            rotConstraint.locked = true;
            rotConstraint.constraintActive = true;
        }
    }

    /// <summary>
    /// Sucht im Item nach den HandIK-Targets "HandR" und "HandL".
    /// Unterstützt Targets an Root oder in Child-GameObjects.
    /// </summary>
    private ItemHandTargets GetItemHandTargets(Item item)
    {
        var result = new ItemHandTargets();

        if (item == null) return result;

        // GetComponentsInChildren includes the item root and, by default, only active objects.
        // Names are compared exactly, and if several transforms share a name, the last one found
        // wins.
        var transforms = item.GetComponentsInChildren<Transform>();

        for (int i = 0; i < transforms.Length; i++)
        {
            var t = transforms[i];
            if (t.name == "HandR")
            {
                result.right = t;
            }
            else if (t.name == "HandL")
            {
                result.left = t;
            }
        }

        return result;
    }

    private void OnDestroy()
    {
        // Cancels every move still running, so their loops stop at their next check instead of
        // moving a transform after the controller is gone; the states are then dropped.
        foreach (var kvp in itemStates)
        {
            var state = kvp.Value;
            if (state.cts != null)
            {
                state.cts.Cancel();
                state.cts.Dispose();
            }
        }
        itemStates.Clear();
    }

    public void SetAnchors(EquipmentAnchorSet set)
    {
        // Replacing the anchors does not move held items or clear the hand records, and
        // AutoResolveHandRigs fills only rigs that are still unset.
        anchors = set;
        AutoResolveHandRigs();
    }
}
