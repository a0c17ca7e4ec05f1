/*
 * Component whose OnEnable is empty, so enabling it has no effect.
 */
using UnityEngine;

public class UI_UIControl : MonoBehaviour
{
    private void OnEnable()
    {
        
    }
}
