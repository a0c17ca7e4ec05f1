/*
 * Attaches an array of ResearchRequirement entries to a GameObject component.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemResearch : MonoBehaviour
{
    public ResearchRequirement[] requirements;
}
