/*
 * Runs a step-by-step tutorial over a paused battle when the BattleManager has TutorialMode on,
 * and disables itself otherwise. Each step shows a message and advances in one of three ways: when
 * a matching battle event arrives, after an automatic delay, or when the Next button is pressed.
 * Passing the last step hides the panel, resumes the battle and disables this component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;


public class TutorialManager : MonoBehaviour
{
    [Header("Ссылки на компоненты")]
    [SerializeField] BattleManager _battleManager;
    [SerializeField] GameObject _tutorialPanel;
    [SerializeField] TextMeshProUGUI _tutorialText;
    [SerializeField] Button _nextButton;

    [Header("Шаги обучения")]
    [SerializeField] List<TutorialStep> _steps = new List<TutorialStep>();

    /// <summary>
    /// -1 means no step has been shown yet; NextStep increments before reading, so the first call
    /// shows step 0.
    /// </summary>
    int _currentStepIndex = -1;
    /// <summary>
    /// While true, the Next button is ignored and only the battle event named by the current step
    /// can advance.
    /// </summary>
    bool _waitingForPlayerAction = false;

    void Start()
    {
        if (_battleManager == null) _battleManager = FindObjectOfType<BattleManager>();

        if (_battleManager == null || !_battleManager.TutorialMode)
        {
            this.enabled = false;
            return;
        }

        _battleManager.OnPlayerTurnStart += OnPlayerTurnStart;
        _battleManager.OnEnemyTurnStart += OnEnemyTurnStart;
        _battleManager.OnTurnEnd += OnTurnEnd;
        _battleManager.OnEndTurnButtonClicked += OnEndTurnButtonClicked;
        _battleManager.OnCardPlayed += OnCardPlayed;

        StartCoroutine(StartTutorial());
    }

    IEnumerator StartTutorial()
    {
        _battleManager.PauseBattle();

        yield return new WaitForSeconds(0.5f);

        NextStep();
    }

    void NextStep()
    {
        _currentStepIndex++;

        if (_currentStepIndex >= _steps.Count)
        {
            EndTutorial();
            return;
        }

        var step = _steps[_currentStepIndex];

        _tutorialText.text = step.message;

        // A step waiting for an action ignores its autoAdvanceDelay, and a step with neither an
        // action nor a positive delay waits for the Next button.
        if (step.waitForAction != TutorialAction.None)
        {
            _waitingForPlayerAction = true;
        }
        else if (step.autoAdvanceDelay > 0)
        {
            StartCoroutine(AutoAdvanceAfterDelay(step.autoAdvanceDelay));
        }

        _tutorialPanel.SetActive(true);
    }

    IEnumerator AutoAdvanceAfterDelay(float delay)
    {
        // A step already left through the Next button is not advanced a second time.
        int stepIndex = _currentStepIndex;
        yield return new WaitForSeconds(delay);
        if (_currentStepIndex == stepIndex) NextStep();
    }

    void OnActionPerformed(TutorialAction action)
    {
        if (!_waitingForPlayerAction) return;

        // Events other than the one the current step expects, such as a card played while waiting
        // for a turn end, are ignored.
        if (_steps[_currentStepIndex].waitForAction != action) return;

        _waitingForPlayerAction = false;
        _tutorialPanel.SetActive(false);
        NextStep();
    }

    void OnPlayerTurnStart() => OnActionPerformed(TutorialAction.PlayerTurnStart);
    void OnEnemyTurnStart() => OnActionPerformed(TutorialAction.EnemyTurnStart);
    void OnTurnEnd() => OnActionPerformed(TutorialAction.TurnEnd);
    void OnEndTurnButtonClicked() => OnActionPerformed(TutorialAction.EndTurnButton);
    void OnCardPlayed(Card card) => OnActionPerformed(TutorialAction.CardPlayed);

    void EndTutorial()
    {
        _tutorialPanel.SetActive(false);

        _battleManager.ResumeBattle();
        this.enabled = false;
    }

    public void OnNextButtonClick()
    {
        // Ignored while an action is awaited or after the last step has been passed.
        if (!_waitingForPlayerAction && _currentStepIndex < _steps.Count)
        {
            NextStep();
        }
    }
}

[System.Serializable]
public class TutorialStep
{
    [TextArea(3, 5)]
    public string message;
    public TutorialAction waitForAction;
    /// <summary>
    /// Seconds before the step advances by itself; used only when waitForAction is None.
    /// </summary>
    public float autoAdvanceDelay;
}
