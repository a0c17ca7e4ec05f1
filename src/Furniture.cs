/*
 * Holds a build cost and a category set in the inspector and exposes both as read-only properties;
 * an Item component is required on the same GameObject.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Jobs;
using Unity.Entities;
using Unity.Burst;

[DisallowMultipleComponent]
[RequireComponent(typeof(Item))]
public class Furniture : MonoBehaviour {
    [Header("Build Cost")]
    [SerializeField] private ResourceBundle cost;

    [Header("Furniture Meta")]
    [SerializeField] private FurnitureCategory category = FurnitureCategory.Misc;
    public FurnitureCategory Category => category;
    public ResourceBundle Cost => cost;
}
