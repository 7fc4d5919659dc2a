/*
 * Attack card that rolls damage against each target and spends the caster's stamina.
 */
using UnityEngine;

public class Weapon : PlayableCard
{
    [Header("Weapon Settings")]
    [SerializeField] protected DamageType _damageType;
    [SerializeField] protected Dice _damageDice;
    [SerializeField] protected StatType _damageModifier;

    public DamageType DamageType => _damageType;
    public Dice DamageDice => _damageDice;
    public StatType DamageModifier => _damageModifier;

    public override void Play(Character caster, Character[] targets)
    {
        if (CanPlay(caster))
        {
            foreach (Character target in targets)
            {
                Damage(caster, target);
            }
        }
        caster.SpendEnergy(StaminaCost);
    }

    public virtual void Damage(Character caster, Character target)
    {
        // Damage is the dice roll plus the caster's chosen stat; for a roll of 4 and a stat of 2,
        // TakeDamage receives 6 with the weapon's damage type.
        int damage = DamageDice.Roll() + caster.Stats.GetStat(DamageModifier);
        target.TakeDamage(damage, DamageType);
    }
}
