/*
 * Asset type, created through the Interaction/ScriptObj menu, that stores an interaction's title,
 * info text, lock key, state flags, progression flags and duration as editable data, with the
 * progression fields grouped under their own header.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Interaction_ScriptObj", menuName = "Interaction/ScriptObj", order = 10)]
public class Interaction_ScriptObj : ScriptableObject
{
    [Tooltip("The title of the interaction.")]
    public string Title;

    [Tooltip("Structured information texts related to the interaction.")]
    public InteractionInfo info_text;

    [Tooltip("Unique ID for locked state identification.")]
    public int key_id;

    [Tooltip("Current state of the interaction, determining its accessibility."), SerializeField]
    public Inter_State state;

    [Space(20)]
    [Header("Progression Function"), Space(10)]
    [Tooltip("Flags determining the behavior of interaction progression.")]
    public Progress_Setting progress_set;

    [Tooltip("Time duration required for interaction completion.")]
    public float time;
}
