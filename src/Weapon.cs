/*
 * Component exposing a read-only hand type, defaulting to one-handed.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    [SerializeField] private WeaponHandType handType = WeaponHandType.OneHand;

    public WeaponHandType HandType => handType;
}
