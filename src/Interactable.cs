/*
 * Holds the Interaction entries for one object and loads each entry's preset data when the object
 * is enabled. It exposes the first entry as quickInteract and raises OnSelected or OnDeselected
 * when Select is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    [Header("Interactions")]
    [SerializeField] public List<Interaction> Interactions;

    [Header("Title Override")]
    [SerializeField] private Item titleItem;
    [SerializeField] private string titleOverride;
    public Item TitleItem => titleItem;
    public string TitleOverride => titleOverride;

    [HideInInspector] public Interaction quickInteract = null;

    #region  Functions

    public UnityEvent OnSelected;
    public UnityEvent OnDeselected;

    async void OnEnable()
    {
        // Entries load one after another, each awaited before the next starts. OnEnable is async
        // void, so enabling does not wait for them to finish.
        if (Interactions.Count > 0)
        {
            foreach (var interaction in Interactions)
                await interaction.SetDataAsync();
        }
    }

    void Update()
    {
        if (Interactions != null && Interactions.Count > 0)
        {
            // Recomputed every frame, so changes to the list show up in quickInteract on the next
            // Update.
            quickInteract = Interactions[0];
        }
        else
        {
            quickInteract = null;
        }
    }

    public void Select(bool state)
    {
        if (state)
        {
            OnSelected?.Invoke();
        }
        else
        {
            OnDeselected?.Invoke();
        }
    }
    #endregion #Functions
}
