using UnityEngine;

/// <summary>
/// Spielerdaten-Asset; wird vom Player an die PlayerControl weitergereicht.
/// </summary>
[CreateAssetMenu(fileName = "Player", menuName = "Player/Player_Obj")]
public class Player_Obj : ScriptableObject
{
}
