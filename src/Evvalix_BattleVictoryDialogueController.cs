using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

// Организует outro-сцену победы:
// - скрывает HUD на время диалога;
// - ждёт готовность DialogueSystem/Runner;
// - стартует yarn-диалог после победы;
// - после onDialogueComplete открывает VictoryPanel.
public class Evvalix_BattleVictoryDialogueController : MonoBehaviour
{
    [Header("Battle References")]
    [SerializeField] private BattleManager battleManager;
    [SerializeField] private DialogueTrigger dialogueTrigger;
    [SerializeField] private GameObject victoryPanel;

    [Header("HUD")]
    [SerializeField] private List<GameObject> hudObjectsToHide = new List<GameObject>();

    private DialogueRunner boundRunner;
    private Coroutine victoryRoutine;
    private bool isWaitingForDialogueComplete;

    // Гарантированно подтягивает все зависимости до OnEnable.
    private void Awake()
    {
        // Resolving in Awake means references exist before the first OnEnable subscribes.
        TryResolveReferences();
    }

    // Подписка на победу и автопоиск оставшихся ссылок.
    private void OnEnable()
    {
        TryResolveReferences();
        SubscribeToBattle();
    }

    // Останавливает coroutine и снимает все подписки.
    private void OnDisable()
    {
        UnsubscribeFromBattle();
        StopVictoryRoutine();
        UnbindRunner();
    }

    // Подстраховка против поздних ссылок после разрушения объекта.
    private void OnDestroy()
    {
        UnsubscribeFromBattle();
        UnbindRunner();
    }

    // Подключается к событию победы боя.
    private void SubscribeToBattle()
    {
        if (battleManager == null)
        {
            return;
        }

        // Remove before add, so repeated enables never subscribe twice.
        battleManager.BattleWon -= HandleBattleWon;
        battleManager.BattleWon += HandleBattleWon;
    }

    // Отключается от BattleManager при выключении компонента.
    private void UnsubscribeFromBattle()
    {
        if (battleManager == null)
        {
            return;
        }

        battleManager.BattleWon -= HandleBattleWon;
    }

    // Точка входа: как только босс побеждён запускаем outro-сцену.
    private void HandleBattleWon()
    {
        // Ignores wins while disabled and repeated wins while the outro is running.
        if (!isActiveAndEnabled || victoryRoutine != null)
        {
            return;
        }

        victoryRoutine = StartCoroutine(RunVictorySequence());
    }

    // Пост-бой последовательность: скрыть HUD, дождаться диалога и только потом показать победный экран.
    private IEnumerator RunVictorySequence()
    {
        // HUD objects are only deactivated here; no previous state is recorded.
        HideHud();

        if (victoryPanel != null)
        {
            // Forced off so the panel cannot appear before the dialogue ends.
            victoryPanel.SetActive(false);
        }

        yield return null;

        DialogueRunner runner = ResolveRunner();
        // Any missing piece shows the panel at once instead of the dialogue.
        if (dialogueTrigger == null || runner == null)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleVictoryDialogueController)}] Не удалось подготовить запуск Yarn после победы. Показываем VictoryPanel.", this);
            ShowVictoryPanel();
            victoryRoutine = null;
            yield break;
        }

        if (runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleVictoryDialogueController)}] Диалог уже запущен во время пост-бой сцены. Показываем VictoryPanel без Yarn.", this);
            ShowVictoryPanel();
            victoryRoutine = null;
            yield break;
        }

        BindRunner(runner);
        // Set before triggering so a completion raised during start is still counted.
        isWaitingForDialogueComplete = true;
        dialogueTrigger.TriggerDialogue();

        // An idle runner after the trigger means the start was rejected.
        if (!runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleVictoryDialogueController)}] Yarn не стартовал после победы. Показываем VictoryPanel.", this);
            isWaitingForDialogueComplete = false;
            UnbindRunner();
            ShowVictoryPanel();
            victoryRoutine = null;
            yield break;
        }

        while (isWaitingForDialogueComplete && isActiveAndEnabled)
        {
            yield return null;
        }

        UnbindRunner();

        // Disabled mid-dialogue: the panel is not shown.
        if (!isActiveAndEnabled)
        {
            victoryRoutine = null;
            yield break;
        }

        ShowVictoryPanel();
        victoryRoutine = null;
    }

    // Скрывает HUD только на текущей Evvalix-сцене.
    private void HideHud()
    {
        foreach (GameObject hudObject in hudObjectsToHide)
        {
            if (hudObject != null)
            {
                hudObject.SetActive(false);
            }
        }
    }

    // Показывает VictoryPanel если панель назначена.
    private void ShowVictoryPanel()
    {
        if (victoryPanel != null)
        {
            victoryPanel.SetActive(true);
        }
    }

    // Берёт Runner только из persistent DialogueSystem.
    private DialogueRunner ResolveRunner()
    {
        // Uses only the persistent system's runner, never a scene-local one.
        return DialogueSystem.Instance != null ? DialogueSystem.Instance.Runner : null;
    }

    // Подписывается на onDialogueComplete только на выбранный Runner.
    private void BindRunner(DialogueRunner runner)
    {
        if (boundRunner == runner)
        {
            return;
        }

        UnbindRunner();
        boundRunner = runner;

        if (boundRunner != null)
        {
            boundRunner.onDialogueComplete?.AddListener(HandleDialogueComplete);
        }
    }

    // Снимает подписку с runner-а, используемого для текущего пост-боя.
    private void UnbindRunner()
    {
        if (boundRunner == null)
        {
            return;
        }

        boundRunner.onDialogueComplete?.RemoveListener(HandleDialogueComplete);
        boundRunner = null;
        isWaitingForDialogueComplete = false;
    }

    // Callback Yarn по завершению dialogue node.
    private void HandleDialogueComplete()
    {
        if (!isWaitingForDialogueComplete)
        {
            return;
        }

        isWaitingForDialogueComplete = false;
    }

    // Останавливает outro-секвенцию если компонент выключается посреди диалога.
    private void StopVictoryRoutine()
    {
        if (victoryRoutine == null)
        {
            return;
        }

        StopCoroutine(victoryRoutine);
        victoryRoutine = null;
        // Ends any wait so a later run starts from a clean state.
        isWaitingForDialogueComplete = false;
    }

    // Автопоиск ссылок на BattleManager и DialogueTrigger если они не назначены вручную.
    private void TryResolveReferences()
    {
        if (battleManager == null)
        {
            battleManager = GetComponent<BattleManager>();
        }

        if (dialogueTrigger == null)
        {
            dialogueTrigger = GetComponent<DialogueTrigger>();
        }
    }
}
