/*
 * Empty MonoBehaviour component that declares no fields, methods or behaviour.
 */
using UnityEngine;

public class ClosureManager : MonoBehaviour
{
}
