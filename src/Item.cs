/*
 * Consumable card: playing it spends its stamina cost, runs the overridable effect, then removes
 * it from the caster. Targets are ignored.
 */
using UnityEngine;

public class Item : PlayableCard
{

    public override void Play(Character caster, Character[] targets)
    {
        Use(caster);
        Consume(caster);
    }

    private void Use(Character caster)
    {
        caster.SpendEnergy(StaminaCost);
        UseEffect(caster);
    }

    protected virtual void UseEffect(Character caster) { }

    protected virtual void Consume(Character caster)
    {
        if (caster != null)
        {
            caster.RemoveItem(this);
        }
    }
}
