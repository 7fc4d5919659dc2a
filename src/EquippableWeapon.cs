using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon asset; its granted cards come first in the wielder's deck.
/// </summary>
[CreateAssetMenu(fileName = "NewWeapon", menuName = "NameGameRPG/Weapons/Weapon")]
public class EquippableWeapon : ScriptableObject
{
    [Header("Weapon Cards")]
    [SerializeField] private List<PlayableCard> _grantedCards = new List<PlayableCard>();

    public IReadOnlyList<PlayableCard> GrantedCards => _grantedCards;
}
