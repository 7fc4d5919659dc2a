/*
 * Consumable item that heals its caster by a fixed amount when used; an amount of zero or less
 * does nothing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewHealthItem", menuName = "NameGameRPG/Items/Health Item")]
public class HealthItem : Item
{
    [Header("Item Settings")]
    [SerializeField] int _healAmount = 0;
    protected override void UseEffect(Character caster)
    {
        if (_healAmount > 0)
        {
            caster.Heal(_healAmount);
            Debug.Log($"[Item] '{CardName}' healed {caster.name} for {_healAmount} HP value");
        }
    }
}
