/*
 * Card with a stamina cost. CanPlay checks the caster's energy against that cost, and Play does
 * nothing unless overridden.
 */
using UnityEngine;

public abstract class PlayableCard : Card
{
    [Header("PlayableCard Settings")]
    [SerializeField] protected int _staminaCost;

    public int StaminaCost => _staminaCost;
    public virtual void Play(Character caster, Character[] targets) { }

    public virtual bool CanPlay(Character caster)
    {
        return caster.Stats.HasEnoughEnergy(_staminaCost);
    }
}
