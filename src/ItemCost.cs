/*
 * Attaches a ResourceBundle cost to a GameObject as a component.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;

[Serializable]
public class ItemCost : MonoBehaviour
{
    public ResourceBundle cost;
}
