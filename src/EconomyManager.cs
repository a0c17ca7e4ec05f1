/*
 * Holds the current resource bundle as a shared instance, seeds it from a start preset, and adds
 * base plus extra production each time the time manager reports a new day. Other callers adjust
 * extra production, and spending checks the current bundle before subtracting.
 */
using UnityEngine;

public class EconomyManager : MonoBehaviour
{
    public static EconomyManager Instance { get; private set; }

    [Header("Aktuelle Ressourcen")]
    public ResourceBundle current;

    [Header("Basisproduktion pro Tag")]
    public ResourceBundle baseProduction;

    [Header("Zusätzliche Produktion durch Gebäude etc.")]
    public ResourceBundle extraProduction;
    public ResourcePreset startPreset;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        current += startPreset.resources;
    }

    private void OnEnable()
    {
        // Subscribes only if the time manager instance exists when this component is enabled;
        // OnEnable runs before Start, so that instance must already be set by then.
        if (TimeManager.instance != null)
            TimeManager.instance.OnNewDay += RecalculateResources;
    }

    private void OnDisable()
    {
        if (TimeManager.instance != null)
            TimeManager.instance.OnNewDay -= RecalculateResources;
    }

    private void RecalculateResources()
    {
        current += baseProduction;
        current += extraProduction;
    }

    public void AddProduction(ResourceBundle bundle)
    {
        extraProduction += bundle;
    }

    public void RemoveProduction(ResourceBundle bundle)
    {
        extraProduction -= bundle;
    }

    public bool TrySpend(ResourceBundle cost)
    {
        if (!current.HasEnough(cost)) return false;
        current -= cost;
        return true;
    }

    public bool CanSpend(ResourceBundle cost)
    {
        return current.HasEnough(cost);
    }
}
