/*
 * Consumable item that restores a fixed amount of the caster's energy, capped at its base maximum;
 * an amount of zero or less does nothing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewManaItem", menuName = "NameGameRPG/Items/Mana Item")]
public class ManaItem : Item
{
    [Header("Item Settings")]
    [SerializeField] int _staminaRestoreAmount = 0;

    protected override void UseEffect(Character caster)
    {
        if (_staminaRestoreAmount > 0)
        {
            caster.AddEnergy(_staminaRestoreAmount);
            Debug.Log($"[Item] '{CardName}' restored {caster.name} {_staminaRestoreAmount} stamina value");
        }
    }
}
