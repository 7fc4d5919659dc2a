/*
 * Runs a turn-based battle between Characters in the scene. StartBattle collects the living ones,
 * sorts them by rolled initiative into _turnOrder and subscribes to their deaths. StartNextTurn
 * sets up the hand and button for the active character and starts its Brain's ExecuteTurn
 * coroutine. The brain calls EndTurn, which advances the index, wrapping and counting rounds, and
 * calls StartNextTurn again. HandleCharacterDeath removes the dead and keeps the index aligned,
 * and CheckBattleResults ends the battle once no PlayerBrain or no ZombieBrain character remains.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleManager : MonoBehaviour
{
    [Header("Участники боя")]
    [SerializeField] private List<Character> _allCharacters = new List<Character>();
    private List<Character> _turnOrder = new List<Character>();
    /// <summary>
    /// Index of the active character in _turnOrder. It can be -1 for a moment after the current
    /// character dies; EndTurn then moves it to 0.
    /// </summary>
    private int _currentIndex = 0;
    /// <summary>
    /// Round number shown in the info text, starting at 1; EndTurn increments it each time the
    /// index wraps.
    /// </summary>
    private int _roundCount = 1;

    [Header("UI элементы")]
    [SerializeField] private TextMeshProUGUI _battleInfoText;
    [SerializeField] private Button _endTurnButton;

    [Header("Экраны завершения игры")]
    [SerializeField] private GameObject _victoryPanel;
    [SerializeField] private GameObject _gameOverPanel;
    /// <summary>
    /// Seconds between the end of the battle and showing the victory or defeat panel.
    /// </summary>
    [SerializeField] private float _delayBeforeShow = 2.5f;

    [Header("UI блокировка")]
    [SerializeField] private CanvasGroup _playerHandGroup;
    [SerializeField] private float _fadeSpeed = 0.3f;
    private Coroutine _handFadeCoroutine;
    private Coroutine _endScreenRoutine;
    /// <summary>
    /// Set by FinalizeBattle and cleared by StartBattle. While it is true, CheckBattleResults
    /// returns true at once, so EndTurn and StartNextTurn stop there.
    /// </summary>
    private bool _battleEnded;

    [Header("Режим обучения")]
    [SerializeField] private bool _tutorialMode = false;
    /// <summary>
    /// PauseBattle sets this. While it is set, StartNextTurn sets _turnHeld instead of running, so
    /// ResumeBattle can start the skipped turn once.
    /// </summary>
    private bool _waitingForTutorial = false;
    private bool _turnHeld = false;

    public event Action BattleWon;
    public event Action BattleLost;

    // Свойства для доступа к событиям из других классов (например, UI кнопки)
    public Character CurrentActiveCharacter => _currentIndex >= 0 && _currentIndex < _turnOrder.Count ? _turnOrder[_currentIndex] : null;
    public bool UseDefaultVictoryFlow => useDefaultVictoryFlow;
    public bool UseDefaultDefeatFlow => useDefaultDefeatFlow;
    public bool IsBattleEnded => _battleEnded;
    public bool TutorialMode => _tutorialMode;
    public event Action OnPlayerTurnStart;
    public event Action OnEnemyTurnStart;
    public event Action OnTurnEnd;
    public event Action OnEndTurnButtonClicked;
    public event Action<Card> OnCardPlayed;

    /// <summary>
    /// When false, FinalizeBattle still raises the event but shows no panel, leaving the outcome to
    /// subscribers.
    /// </summary>
    [SerializeField] private bool useDefaultVictoryFlow = true;
    [SerializeField] private bool useDefaultDefeatFlow = true;

    public void PauseBattle()
    {
        _waitingForTutorial = true;
    }

    /// <summary>
    /// A turn restarts only if one was held. If no turn change happened during the pause, resuming
    /// just clears the flag.
    /// </summary>
    public void ResumeBattle()
    {
        _waitingForTutorial = false;
        if (_turnHeld)
        {
            _turnHeld = false;
            StartNextTurn();
        }
    }

    [SerializeField] private bool startOnSceneLoad;

    private void Start()
    {
        // The fade-in runs on every scene start, even when StartBattle is left to another caller.
        StartCoroutine(FadeScreen.Instance.FadeIn());
        if (startOnSceneLoad == false)
        {
            return;
        }

        StartBattle();
    }

    public void StartBattle()
    {
        // Unsubscribes from the old order before it is replaced, so a restarted battle doesn't
        // handle each death twice.
        ClearTurnOrderSubscriptions();
        RefreshCharactersFromScene();
        _battleEnded = false;
        _currentIndex = 0;
        _roundCount = 1;
        if (_playerHandGroup != null) _playerHandGroup.interactable = true;
        if (_endScreenRoutine != null)
        {
            StopCoroutine(_endScreenRoutine);
            _endScreenRoutine = null;
        }


        // Dead characters are left out. Ties in initiative keep the order the scene search
        // returned, which FindObjectsSortMode.None leaves unspecified.
        _turnOrder = _allCharacters
            .Where(c => c.Stats.IsAlive())
            .OrderByDescending(c => c.RollInitiative())
            .ToList();

        foreach (var participant in _turnOrder)
        {
            participant.OnDeath += HandleCharacterDeath;
        }

        // With no living characters, _turnOrder is empty, so CheckBattleResults returns true
        // without calling FinalizeBattle and no turn starts.
        StartNextTurn();
    }

    private void ClearTurnOrderSubscriptions()
    {
        foreach (var participant in _turnOrder)
        {
            if (participant != null)
            {
                participant.OnDeath -= HandleCharacterDeath;
            }
        }
    }

    private void RefreshCharactersFromScene()
    {
        // Overwrites the inspector list with the Characters found in the scene each time a battle
        // starts.
        _allCharacters = FindObjectsByType<Character>(FindObjectsSortMode.None).ToList();
    }

    private void StartNextTurn()
    {
        // While paused, the turn is held back until ResumeBattle starts it.
        if (_waitingForTutorial) { _turnHeld = true; return; } // Ждем закрытия ТВ анимации перед переходом хода

        // Runs before any indexing, so an empty _turnOrder never reaches the lookup below.
        if (CheckBattleResults()) return; // Если бой кончился - выходим

        // Гарантия цикла
        if (_currentIndex < 0 || _currentIndex >= _turnOrder.Count) _currentIndex = 0;

        Character currentChar = _turnOrder[_currentIndex];

        // 1. УПРАВЛЕНИЕ РУКОЙ
        if (_playerHandGroup != null)
        {
            bool isPlayerTurn = currentChar.Brain is PlayerBrain;

            // Мгновенно переключаем возможность нажатия
            _playerHandGroup.blocksRaycasts = isPlayerTurn;
            // On enemy turns the hand stays visible at half alpha, and clicks on it are blocked.
            _playerHandGroup.alpha = isPlayerTurn ? 1f : 0.5f;
        }

        // 2. УПРАВЛЕНИЕ КНОПКОЙ
        if (_endTurnButton != null)
        {
            bool isPlayerTurn = currentChar.Brain is PlayerBrain;
            _endTurnButton.gameObject.SetActive(isPlayerTurn);
        }

        // 3. ИНФОРМАЦИЯ В ЛОГ
        if (_battleInfoText != null)
        {
            string colorHex = currentChar.Brain is PlayerBrain ? "#5AC8FF" : "#FF5A5A";
            _battleInfoText.text = $"Ход {_roundCount}: <color={colorHex}>{currentChar.CharacterName}</color>";
        }

        // 4. ЗАПУСК МОЗГА
        currentChar.RestoreEnergy();
        // Energy is restored before the turn-start events fire and before the brain runs.
        if (currentChar.Brain is PlayerBrain) OnPlayerTurnStart?.Invoke();
        else OnEnemyTurnStart?.Invoke();
        if (currentChar.Brain != null)
        {
            // The brain drives the rest of the turn and must call EndTurn itself; both shown
            // brains do so after their waits.
            StartCoroutine(currentChar.Brain.ExecuteTurn(currentChar, this));
        }
        else
        {
            // A character without a brain passes its turn at once.
            EndTurn();
        }
    }

    private IEnumerator FadeHandRoutine(float targetAlpha, bool enableInteraction)
    {
        _playerHandGroup.blocksRaycasts = enableInteraction;

        float startAlpha = _playerHandGroup.alpha;
        float time = 0;

        while (time < _fadeSpeed)
        {
            time += Time.deltaTime;
            _playerHandGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / _fadeSpeed);
            yield return null;
        }

        _playerHandGroup.alpha = targetAlpha;
        _handFadeCoroutine = null;
    }

    public void EndTurn()
    {
        // Runs before OnTurnEnd, so no turn-end event fires once the battle is over.
        if (CheckBattleResults()) return; // Если кто-то умер - не передаем ход, просто выходим!

        OnTurnEnd?.Invoke();

        // Сдвигаем индекс
        _currentIndex++;

        // Если прошли круг всех участников, начинаем с начала
        if (_currentIndex >= _turnOrder.Count)
        {
            // Example: with 3 characters, index 2 becomes 3, wraps to 0, and the round goes from 1
            // to 2.
            _currentIndex = 0;
            _roundCount++; // Увеличиваем счетчик раундов на 1
        }

        // Запускаем следующий ход
        StartNextTurn();
    }

    private void HandleCharacterDeath(Character deadCharacter)
    {
        int deadIndex = _turnOrder.IndexOf(deadCharacter);
        if (deadIndex == -1) return; // Уже удален

        // Removing an entry at or before the current one moves the list left by one, so the index
        // moves back to keep pointing at the same character. For example, if the current index is
        // 2 and index 0 dies, it becomes 1; if the current character at 0 dies, it becomes -1,
        // so that EndTurn moves on to the character now at 0.
        if (deadIndex <= _currentIndex)
        {
            _currentIndex--;
        }

        _turnOrder.RemoveAt(deadIndex);
        deadCharacter.OnDeath -= HandleCharacterDeath;

        // The battle ends as soon as the last player or zombie dies, even mid-turn. The running
        // brain's later EndTurn then returns at its first check.
        CheckBattleResults();
    }

    private bool CheckBattleResults()
    {
        if (_battleEnded)
            return true;

        // Если на поле, где шел бой вообще нет никого - ничего не делаем
        if (_turnOrder.Count == 0) return true;

        // Проверка на игровой мир
        bool hasPlayer = _turnOrder.Any(c => c.Brain is PlayerBrain);
        // Characters with other brains, such as TempBrain, count for neither side. So a player
        // facing only TempBrain characters wins immediately.
        bool hasZombies = _turnOrder.Any(c => c.Brain is ZombieBrain);

        // Loss is checked before victory. If only characters of other brain types remain, the
        // result is a defeat.
        if (!hasPlayer) // Если игрок был убит - заканчиваем бой
        {
            FinalizeBattle(false);
            return true;
        }
        if (!hasZombies) // Игрок победил - все зомби убиты
        {
            FinalizeBattle(true);
            return true;
        }

        return false;
    }

    private void FinalizeBattle(bool playerWon)
    {
        if (_battleEnded) return;

        _battleEnded = true;

        if (_endTurnButton != null)
            _endTurnButton.gameObject.SetActive(false);

        if (_playerHandGroup != null)
        {
            _playerHandGroup.blocksRaycasts = false;
            _playerHandGroup.interactable = false;
        }

        if (_battleInfoText != null)
        {
            _battleInfoText.text = playerWon ? "<color=green>>> ПОБЕДА <<</color>" : "<color=red>>> ПОРАЖЕНИЕ <<</color>";
        }

        // Победа игрока
        if (playerWon)
        {
            // The event fires immediately, while the panel appears only after the delay.
            BattleWon?.Invoke();
            if (useDefaultVictoryFlow)
                _endScreenRoutine = StartCoroutine(ShowEndScreenRoutine(_victoryPanel));
        }
        else // Поражение игрока
        {
            BattleLost?.Invoke();
            if (useDefaultDefeatFlow)
                _endScreenRoutine = StartCoroutine(ShowEndScreenRoutine(_gameOverPanel));
        }
    }

    private IEnumerator ShowEndScreenRoutine(GameObject panelToShow)
    {
        Debug.Log($"Игра окончена. Ждем {_delayBeforeShow} сек. перед показом экрана...");
        // WaitForSeconds uses scaled time, so a time scale of zero holds the panel back.
        yield return new WaitForSeconds(_delayBeforeShow);

        if (panelToShow != null)
        {
            panelToShow.SetActive(true);
        }

        _endScreenRoutine = null;
    }

    public void OnClickEndTurn()
    {
        // Only a PlayerBrain turn reacts to the button. FinishTurn lets that brain's coroutine
        // call EndTurn on its next frame.
        if (CurrentActiveCharacter == null) return;

        // Уведомляем игрока что он закончил
        if (CurrentActiveCharacter.Brain is PlayerBrain playerBrain)
        {
            OnEndTurnButtonClicked?.Invoke();
            playerBrain.FinishTurn();
        }
    }

    public void OnCardUsed(Card card)
    {
        OnCardPlayed?.Invoke(card);
    }
}
