/*
 * Holds one global loss rate and converts ammunition one unit at a time against the economy's
 * current resources through ResourceConverter.
 */
using UnityEngine;

public class ConvertManager : MonoBehaviour
{
    public static ConvertManager Instance { get; private set; }

    [Header("Globale Verlustquote (0.25 = 25%)")]
    [Range(0f,1f)] public float globalLossRate = 0.25f;

    void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    public bool Convert(AmmoConversion type, int amount)
    {

        // Stops at the first failed unit, leaving earlier units converted; an amount of 0 or less
        // returns true.
        for (int i = 0; i < amount; i++)
        {
            if (!ResourceConverter.TryConvertAmmo(ref EconomyManager.Instance.current, type, globalLossRate))
                return false;
        }
        return true;
    }
    

    public void SetLossRate(float newRate)
    {
        globalLossRate = Mathf.Clamp01(newRate);
    }
}
