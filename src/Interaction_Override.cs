/*
 * Holds a title string on an object that also requires an Interaction component.
 */
using UnityEngine;

[RequireComponent(typeof(Interaction))]
public class Interaction_Override : MonoBehaviour
{
    public string title;

 
}
