using UnityEngine;

public class PlayerBrain : Brain
{
    private bool _isWaiting = false;

    /// <summary>
    /// The loop runs until BattleManager.OnClickEndTurn calls FinishTurn.
    /// </summary>
    public override System.Collections.IEnumerator ExecuteTurn(Character owner, BattleManager battle)
    {
        _isWaiting = true; // Начинаем ждать инпута игрока
        Debug.Log($"[PlayerBrain] Начался ход {owner.CharacterName}. Ждем ввода...");

        while (_isWaiting)
        {
            yield return null; // мозг замирает
        }

        // цикл разорван с помощью кнопки, можем возвращяться в UI
        Debug.Log("[PlayerBrain] Ввод получен, завершаем ход.");
        battle.EndTurn();
    }

    public void FinishTurn()
    {
        _isWaiting = false;
    }
}
