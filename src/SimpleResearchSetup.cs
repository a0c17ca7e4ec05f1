/*
 * Public handler that asks the UI manager singleton to open the research view.
 */
using UnityEngine;

public class SimpleResearchSetup : MonoBehaviour
{
    public void OnResearch()
    {
        UIManager.instance.OpenResearch();
    }
}
