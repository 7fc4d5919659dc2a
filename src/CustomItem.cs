/*
 * Configurable consumable item whose use heals the caster, restores its energy, or both, depending
 * on which toggles are set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCustomItem", menuName = "NameGameRPG/Items/Custom Item")]
public class CustomItem : Item
{
    [Header("Item Settings")]
    [Space]
    [Header("Heal Settings")]
    [SerializeField] bool _canHeal = false;
    /// <summary>
    /// Amounts pass through Character, so they are capped at the caster's base maximums.
    /// </summary>
    [SerializeField] int _healAmount = 0;

    [Space]
    [Header("Stamina Settings")]
    [SerializeField] bool _canRestoreStamina = false;
    [SerializeField] int _staminaRestoreAmount = 0;

    [Space]
    [Header("Effect Settings")]
    [SerializeField] bool _canApplyStatusEffect = false;

    /// <summary>
    /// Each effect runs only when its toggle is on and its amount is above zero, and healing is
    /// applied before energy.
    /// </summary>
    protected override void UseEffect(Character caster)
    {
        if (_canHeal && _healAmount > 0)
        {
            caster.Heal(_healAmount);
            Debug.Log($"[Item] '{CardName}' healed {caster.name} for {_healAmount} HP");
        }

        if (_canRestoreStamina && _staminaRestoreAmount > 0)
        {
            caster.AddEnergy(_staminaRestoreAmount);
            Debug.Log($"[Item] '{CardName}' restored {caster.name} {_staminaRestoreAmount} stamina");
        }
    }
}
