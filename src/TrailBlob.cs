/*
 * Blob-asset trail settings: a material name as a BlobString, a sampling interval and distance
 * threshold, lifetime, width, global fade-out and a sample cap.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.VFX;

public struct TrailBlob
{
    public BlobString materialName;

    public float sampleInterval;   // Sekunden zwischen zwei erlaubten Samples
    public float minDistance;      // Bewegungs-Schwelle (Welt-Einheiten)
    public float lifetime;
    public float width;
    public float globalFadeOut;
    public int maxSamples;
}
