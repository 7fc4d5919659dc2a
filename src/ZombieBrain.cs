/*
 * Zombie turn: after a pause, it heals itself with a HealthItem when below 30% health. It then
 * attacks the first living PlayerBrain character with its first Weapon card while that card stays
 * playable, and ends the turn.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Random = UnityEngine.Random;

public class ZombieBrain : Brain
{
    public override IEnumerator ExecuteTurn(Character owner, BattleManager battle)
    {
        Debug.Log($"{owner.CharacterName} (Зомби) думает...");

        yield return new WaitForSeconds(1.5f);

        // Проверяем свое здоровье
        if (owner.Stats.CurrentHealth < owner.Stats.Health * 0.3f)
        {
            // Example: with Health 20 the threshold is 6, so healing is tried at 5 but not at 6.
            var healItem = owner.CombatDeck.Find(c => c is HealthItem);
            if (healItem != null && healItem.CanPlay(owner))
            {
                healItem.Play(owner, new Character[] { owner });
                yield return new WaitForSeconds(1f);
            }
        }

        // Ищем игрока и атакуем
        Character playerTarget = FindObjectsOfType<Character>()
            .FirstOrDefault(c => c.Brain is PlayerBrain && c.Stats.IsAlive());

        // Unity's bool conversion is false both for null and for a destroyed Character.
        if (playerTarget)
        {
            var attackCard = owner.CombatDeck.Find(c => c is Weapon);
            // The loop has no attack limit; it stops only when CanPlay fails or the target dies.
            while (attackCard != null && attackCard.CanPlay(owner))
            {
                Debug.Log($"Зомби атакует игрока: {playerTarget.CharacterName}!");
                attackCard.Play(owner, new Character[] { playerTarget });

                // Пауза между ударами, чтобы игрок видел анимацию крови/дмг
                yield return new WaitForSeconds(1f);

                // Если игрок умер от удара - прерываем цикл
                if (!playerTarget.Stats.IsAlive()) break;
            }
        }

        yield return new WaitForSeconds(0.5f);
        battle.EndTurn();
    }
}
