/*
 * Runs a one-time intro before combat. OnEnable hides the boss art and the listed HUD objects,
 * then starts a coroutine. The coroutine waits for the shared runner, starts the scene's dialogue,
 * and polls a flag that the runner's completion event clears. If the trigger is missing, the
 * runner times out, a dialogue is already running or the node fails to start, the coroutine goes
 * to the same completion step, so the battle still begins. Only a missing BattleManager aborts the
 * intro and restores the HUD. introStarted and introCompleted control whether a new intro starts
 * when the component is disabled and enabled again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarn.Unity;

// Организует отдельный pre-battle диалог перед основным боем:
// - скрывает HUD до конца диалога;
// - ждёт готовность DialogueSystem/Runner;
// - стартует pre-battle диалог и позволяет Yarn показывать и скрывать арт босса командами;
// - после onDialogueComplete спавнит волну и стартует BattleManager.
public class Evvalix_BattleIntroDialogueController : YarnCommandProviderBehaviour
{
    // Сколько ждём готовность DialogueSystem и Runner.
    private const float DialogueSystemReadyTimeoutSeconds = 5f;

    /// <summary>
    /// Instantiated only when no DialogueSystem instance exists at that step. If the prefab carries
    /// a DialogueSystem, its Awake sets Instance for the wait loop that follows.
    /// </summary>
    [Header("Dialogue")]
    [SerializeField] private GameObject dialogueManagerPrefab;

    [Header("Battle References")]
    [SerializeField] private BattleManager battleManager;
    /// <summary>
    /// Optional. If it is neither assigned nor found in the scene, the completion step skips
    /// spawning and still starts the battle.
    /// </summary>
    [SerializeField] private EnemySpawner enemySpawner;
    [SerializeField] private DialogueTrigger dialogueTrigger;

    [Header("Scene Visuals")]
    [SerializeField] private Image bossImage;
    /// <summary>
    /// Fade length in scaled seconds. Zero or a negative value makes show and hide instant.
    /// </summary>
    [SerializeField] private float bossFadeDuration = 0.4f;

    [Header("HUD")]
    [SerializeField] private List<GameObject> hudObjectsToHide = new List<GameObject>();

    /// <summary>
    /// Matches hudObjectsToHide by index and is filled by HideHud. ShowHud restores states only
    /// when both counts are equal, so editing the list between hide and show leaves the HUD hidden.
    /// </summary>
    private readonly List<bool> hudActiveStates = new List<bool>();

    private DialogueRunner boundRunner;
    private Coroutine introRoutine;
    private Coroutine bossFadeRoutine;
    /// <summary>
    /// Full-visibility color, captured once from the Image. SetBossAlpha scales its alpha by a 0..1
    /// value: a captured alpha of 0.8 and a value of 0.5 give 0.4.
    /// </summary>
    private Color bossVisibleColor = Color.white;
    private bool bossDefaultsCaptured;
    /// <summary>
    /// Set just before the dialogue starts. It is cleared by the completion callback, by
    /// UnbindRunner or by StopIntroRoutine, and the intro coroutine polls it every frame.
    /// </summary>
    private bool isWaitingForDialogueComplete;
    /// <summary>
    /// Blocks a second coroutine while one is running. StopIntroRoutine clears it, so an
    /// interrupted intro starts over on the next enable.
    /// </summary>
    private bool introStarted;
    /// <summary>
    /// Once set, OnEnable no longer hides the boss art or the HUD and never restarts the intro.
    /// </summary>
    private bool introCompleted;

    protected override void OnEnable()
    {
        TryResolveReferences();
        CaptureBossDefaults();

        // Until the intro finishes, every enable re-hides the art and the HUD. A restarted intro
        // therefore begins from the same state.
        if (!introCompleted)
        {
            SetBossAlpha(0f);
            HideHud();
        }

        base.OnEnable();

        if (!introStarted && !introCompleted)
        {
            introStarted = true;
            introRoutine = StartCoroutine(RunIntroSequence());
        }
    }

    protected override void OnDisable()
    {
        StopIntroRoutine();
        StopBossFade();
        UnbindRunner();

        // An interrupted intro puts the HUD back to its saved states. After completion, the HUD
        // was already restored.
        if (!introCompleted)
        {
            ShowHud();
        }

        base.OnDisable();
    }

    // Регистрирует sc06-команды доступные в pre-battle диалоге.
    public override void RegisterCommands(IYarnCommandRegistrar registrar)
    {
        // Both commands only start a fade on bossImage and do nothing if it is unassigned.
        registrar.TryRegisterCommand("sc06_show_boss", ShowBoss);
        registrar.TryRegisterCommand("sc06_hide_boss", HideBoss);
    }

    // Главная последовательность входа в босс-бой.
    private IEnumerator RunIntroSequence()
    {
        if (battleManager == null)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleIntroDialogueController)}] Не удалось подготовить pre-battle диалог: не назначен BattleManager.", this);
            introStarted = false;
            introRoutine = null;
            ShowHud();
            yield break;
        }

        if (dialogueTrigger == null)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleIntroDialogueController)}] Не назначен DialogueTrigger. Запускаем бой без pre-battle сцены.", this);
            CompleteIntroAndStartBattle();
            introRoutine = null;
            yield break;
        }

        // Yields one frame, so the lookup happens after the current frame's start-up calls.
        yield return null;

        EnsureDialogueManagerPresent();

        float waitElapsed = 0f;
        // Uses unscaled time, so the timeout still expires when timeScale is 0. At 60 fps it gives
        // up after about 300 frames.
        while ((DialogueSystem.Instance == null || DialogueSystem.Instance.Runner == null) && waitElapsed < DialogueSystemReadyTimeoutSeconds)
        {
            waitElapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        if (DialogueSystem.Instance == null || DialogueSystem.Instance.Runner == null)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleIntroDialogueController)}] {nameof(DialogueSystem)} не стал доступен за {DialogueSystemReadyTimeoutSeconds:0.#} сек. Запускаем бой без pre-battle сцены.", this);
            CompleteIntroAndStartBattle();
            introRoutine = null;
            yield break;
        }

        yield return null;

        DialogueRunner runner = DialogueSystem.Instance.Runner;
        if (runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleIntroDialogueController)}] Диалог уже запущен. Pre-battle сцена пропущена.", this);
            CompleteIntroAndStartBattle();
            introRoutine = null;
            yield break;
        }

        // Binding and setting the flag before starting means a completion raised inside the start
        // call is still seen.
        BindRunner(runner);
        isWaitingForDialogueComplete = true;
        dialogueTrigger.TriggerDialogue();

        // TriggerDialogue only logs its own failures, so the runner's state is the only sign that
        // the node actually started.
        if (!runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[{nameof(Evvalix_BattleIntroDialogueController)}] Yarn не стартовал. Запускаем бой без pre-battle сцены.", this);
            isWaitingForDialogueComplete = false;
            UnbindRunner();
            CompleteIntroAndStartBattle();
            introRoutine = null;
            yield break;
        }

        // Exits when the callback clears the flag or the component stops being active and enabled.
        while (isWaitingForDialogueComplete && isActiveAndEnabled)
        {
            yield return null;
        }

        UnbindRunner();

        // Disabled mid-dialogue: the battle is not started, and OnDisable has already restored the
        // HUD.
        if (!isActiveAndEnabled)
        {
            introRoutine = null;
            yield break;
        }

        CompleteIntroAndStartBattle();
        introRoutine = null;
    }

    // Fallback для тестовых сцен на случай если DialogueSystem не был поднят рантаймом.
    private void EnsureDialogueManagerPresent()
    {
        if (DialogueSystem.Instance != null || dialogueManagerPrefab == null)
        {
            return;
        }

        Instantiate(dialogueManagerPrefab);
    }

    // После диалога прячем арт босса, показываем HUD и запускаем волну врагов + бой.
    private void CompleteIntroAndStartBattle()
    {
        // Stops any running fade first, otherwise it would keep writing alpha after the art is
        // hidden.
        StopBossFade();
        SetBossAlpha(0f);
        enemySpawner?.Spawn();
        ShowHud();
        battleManager.StartBattle();
        introCompleted = true;
    }

    // Включает арт босса и запускает плавное появление.
    private void ShowBoss()
    {
        StartBossFade(1f);
    }

    // Плавно скрывает арт босса и по завершении отключает Image.
    private void HideBoss()
    {
        StartBossFade(0f);
    }

    // Общий запуск анимации альфы для ShowBoss/HideBoss.
    private void StartBossFade(float targetAlpha)
    {
        if (bossImage == null)
        {
            return;
        }

        CaptureBossDefaults();

        if (bossFadeRoutine != null)
        {
            StopCoroutine(bossFadeRoutine);
        }

        bossFadeRoutine = StartCoroutine(FadeBossAlpha(targetAlpha));
    }

    private IEnumerator FadeBossAlpha(float targetAlpha)
    {
        if (bossImage == null)
        {
            bossFadeRoutine = null;
            yield break;
        }

        // Maps the Image's current alpha back to the 0..1 scale, so a fade started mid-way
        // continues from where it is. An Image alpha of 0.4 against a captured 0.8 starts at 0.5.
        float currentAlpha = bossVisibleColor.a <= 0f ? 0f : bossImage.color.a / bossVisibleColor.a;

        if (targetAlpha > 0f)
        {
            bossImage.enabled = true;
        }

        float duration = Mathf.Max(0f, bossFadeDuration);
        if (duration <= 0f)
        {
            SetBossAlpha(targetAlpha);
            bossFadeRoutine = null;
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Uses scaled time, so a timeScale of 0 freezes the fade. With 0.4 s and 0.1 s frames
            // the steps are 0.25, 0.5, 0.75 and 1.
            elapsed += Time.deltaTime;
            float normalizedTime = Mathf.Clamp01(elapsed / duration);
            float alpha = Mathf.Lerp(currentAlpha, targetAlpha, normalizedTime);
            // Passing false keeps the Image enabled even at zero alpha mid-fade. The final call
            // below disables it when the fade ends hidden.
            SetBossAlpha(alpha, false);
            yield return null;
        }

        SetBossAlpha(targetAlpha);
        bossFadeRoutine = null;
    }

    private void StopBossFade()
    {
        if (bossFadeRoutine == null)
        {
            return;
        }

        StopCoroutine(bossFadeRoutine);
        bossFadeRoutine = null;
    }

    // Применяет прозрачность к арту босса по нормализованному значению 0..1.
    private void SetBossAlpha(float alpha01, bool disableWhenHidden = true)
    {
        if (bossImage == null)
        {
            return;
        }

        CaptureBossDefaults();

        Color targetColor = bossVisibleColor;
        // The clamp keeps the result within the captured alpha, so an input of 1.5 gives full
        // alpha.
        targetColor.a = bossVisibleColor.a * Mathf.Clamp01(alpha01);
        bossImage.color = targetColor;
        // Alpha at or below 0.001 counts as hidden when disableWhenHidden is true.
        bossImage.enabled = !disableWhenHidden || targetColor.a > 0.001f;
    }

    // Запоминает исходный цвет Image, чтобы можно было потом полностью вернуть его обратно.
    private void CaptureBossDefaults()
    {
        if (bossImage == null || bossDefaultsCaptured)
        {
            return;
        }

        bossVisibleColor = bossImage.color;
        // A fully transparent source color would make every fade invisible, so its alpha is raised
        // to 1.
        if (bossVisibleColor.a <= 0f)
        {
            bossVisibleColor.a = 1f;
        }

        bossDefaultsCaptured = true;
    }

    // Скрывает HUD на время pre-battle диалога и запоминает предыдущее состояние.
    private void HideHud()
    {
        hudActiveStates.Clear();

        foreach (GameObject hudObject in hudObjectsToHide)
        {
            // Null entries still take a slot, recorded as inactive, so indices stay aligned with
            // hudObjectsToHide.
            bool wasActive = hudObject != null && hudObject.activeSelf;
            hudActiveStates.Add(wasActive);

            if (hudObject != null)
            {
                hudObject.SetActive(false);
            }
        }
    }

    // Возвращает HUD к тем же состояниям, которые были до старта pre-battle сцены.
    private void ShowHud()
    {
        // After a restore clears the states, further calls do nothing unless the list is empty.
        if (hudActiveStates.Count != hudObjectsToHide.Count)
        {
            return;
        }

        for (int i = 0; i < hudObjectsToHide.Count; i++)
        {
            GameObject hudObject = hudObjectsToHide[i];
            if (hudObject != null)
            {
                hudObject.SetActive(hudActiveStates[i]);
            }
        }

        hudActiveStates.Clear();
    }

    // Подписывается на onDialogueComplete только на один конкретный Runner.
    private void BindRunner(DialogueRunner runner)
    {
        // Skipping the same runner keeps the listener from being added twice.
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

    // Снимает подписку на onDialogueComplete если она была поставлена.
    private void UnbindRunner()
    {
        if (boundRunner == null)
        {
            return;
        }

        boundRunner.onDialogueComplete?.RemoveListener(HandleDialogueComplete);
        boundRunner = null;
        // Unbinding also ends any wait, so the coroutine's loop exits.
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

    // Останавливает ожидание диалога если компонент выключается посреди intro.
    private void StopIntroRoutine()
    {
        if (introRoutine == null)
        {
            return;
        }

        StopCoroutine(introRoutine);
        introRoutine = null;
        isWaitingForDialogueComplete = false;
        introStarted = false;
    }

    // Автопоиск ссылок.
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

        // Searches the loaded scenes, whereas the two lookups above only check this GameObject.
        if (enemySpawner == null)
        {
            enemySpawner = FindFirstObjectByType<EnemySpawner>();
        }
    }
}
