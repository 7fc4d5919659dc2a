/*
 * Simple enemy turn: after a pause, it finds a living PlayerBrain character and plays its own
 * first deck card against it if affordable. Then it ends the turn.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class TempBrain : Brain
{
    public override IEnumerator ExecuteTurn(Character owner, BattleManager battle)
    {
        Debug.Log($"{owner.CharacterName} (Кукла) думает...");

        yield return new WaitForSeconds(1.5f);

        Character target = FindObjectsOfType<Character>()
            .FirstOrDefault(c => c.Brain is PlayerBrain && c.Stats.IsAlive());

        if (target != null)
        {
            // Only the first card is tried, whatever its kind; if it can't be played, the turn
            // just passes.
            var card = owner.CombatDeck.FirstOrDefault();
            if (card != null && card.CanPlay(owner))
            {
                Debug.Log($"{owner.CharacterName} использует {card.name} против {target.CharacterName}!");
                card.Play(owner, new Character[] { target });
                yield return new WaitForSeconds(1.0f);
            }
        }

        yield return new WaitForSeconds(0.5f);
        battle.EndTurn();
    }
}
