/*
 * Runs a story scene through to the handoff. Start sets a background, fades in, waits with no time
 * limit for the shared runner, binds to its completion event and starts the dialogue once. When
 * that event fires while the flag is set, a coroutine loads the next scene asynchronously with
 * activation held back. It fades out, waits the delay, then activates the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

// Сводный контроллер pre-battle сцены:
// - выбирает scene-specific стартовый фон;
// - запускает intro-диалог с фейд-ином;
// - после onDialogueComplete переходит на следующую сцену.
public class StorySceneController : MonoBehaviour
{
    [SerializeField] private DialogueTrigger trigger;
    /// <summary>
    /// An empty or whitespace key skips setting a start background.
    /// </summary>
    [SerializeField] private string _initialBackgroundKey;

    [SerializeField] private string _nextSceneName;
    /// <summary>
    /// Seconds of scaled time added after loading reaches the ready point and before activation.
    /// Zero or less skips the wait.
    /// </summary>
    [SerializeField] private float _delay = 2f;

    private DialogueRunner _boundRunner;
    private Coroutine _nextSceneCoroutine;
    private bool _isWaitingForDialogueComplete;

    // Снимает подписку с Runner на случай выключения/выгрузки сцены.
    private void OnDisable()
    {
        UnbindRunner();
    }

    // Подстраховка против висячей подписки если сцена выгружается не через OnDisable.
    private void OnDestroy()
    {
        UnbindRunner();
    }

    // Основная последовательность входа:
    // 1. стартовый фон
    // 2. фейд-ин
    // 3. ожидание DialogueSystem
    // 4. запуск диалога один раз
    private IEnumerator Start()
    {

        ApplyInitialBackground();

        if (trigger == null)
        {
            Debug.LogError($"[{nameof(StorySceneController)}] Не назначен DialogueTrigger на объекте '{name}'.", this);
            yield break;
        }

        yield return null;

        if (FadeScreen.Instance != null)
        {
            yield return FadeScreen.Instance.FadeIn();
        }

        // No timeout: if no DialogueSystem with a Runner ever appears, the dialogue never starts.
        yield return new WaitUntil(() => DialogueSystem.Instance != null && DialogueSystem.Instance.Runner != null);

        var runner = DialogueSystem.Instance.Runner;
        // When skipped, nothing is bound, so this scene does not move on by itself.
        if (runner.IsDialogueRunning)
        {
            Debug.LogWarning($"[{nameof(StorySceneController)}] Диалог уже запущен, повторный старт на сцене '{gameObject.scene.name}' пропущен.", this);
            yield break;
        }

        // Bound and flagged before starting, so a completion raised during the start call still
        // triggers the scene change.
        BindRunner(runner);
        _isWaitingForDialogueComplete = true;
        trigger.TriggerDialogue();
    }

    // Применяет первый scene-background из Inspector.
    private void ApplyInitialBackground()
    {
        if (string.IsNullOrWhiteSpace(_initialBackgroundKey))
        {
            return;
        }

        DialogueBackgroundController backgroundController = FindObjectOfType<DialogueBackgroundController>();
        if (backgroundController == null)
        {
            Debug.LogWarning($"[{nameof(StorySceneController)}] Не найден {nameof(DialogueBackgroundController)} для стартового фона сцены.", this);
            return;
        }

        backgroundController.SetBackground(_initialBackgroundKey);
    }

    // Подписывается на onDialogueComplete только один раз на текущий Runner.
    private void BindRunner(DialogueRunner runner)
    {
        // The equality check keeps the listener from being added twice to one runner.
        if (_boundRunner == runner)
        {
            return;
        }

        UnbindRunner();
        _boundRunner = runner;
        _boundRunner.onDialogueComplete?.AddListener(HandleDialogueComplete);
    }

    // Снимает подписку если она была поставлена.
    private void UnbindRunner()
    {
        if (_boundRunner == null)
        {
            return;
        }

        _boundRunner.onDialogueComplete?.RemoveListener(HandleDialogueComplete);
        _boundRunner = null;
    }

    // Callback Yarn по завершению dialogue node.
    private void HandleDialogueComplete()
    {
        // Ensures one load: completions while not waiting, or while a load is already running, are
        // ignored.
        if (!_isWaitingForDialogueComplete || _nextSceneCoroutine != null)
        {
            return;
        }

        _isWaitingForDialogueComplete = false;
        _nextSceneCoroutine = StartCoroutine(LoadNextSceneAsync());
    }

    // Загружает следующую сцену асинхронно и делает fade-out перед её активацией.
    private IEnumerator LoadNextSceneAsync()
    {
        if (string.IsNullOrWhiteSpace(_nextSceneName))
        {
            Debug.LogError($"[{nameof(StorySceneController)}] Не задано имя следующей сцены.", this);
            _nextSceneCoroutine = null;
            yield break;
        }

        var asyncLoad = SceneManager.LoadSceneAsync(_nextSceneName);

        if (asyncLoad == null)
        {
            Debug.LogError($"[{nameof(StorySceneController)}] Не удалось начать загрузку сцены '{_nextSceneName}'.", this);
            _nextSceneCoroutine = null;
            yield break;
        }

        // Holding activation lets the fade-out finish over the current scene.
        asyncLoad.allowSceneActivation = false;

        if (FadeScreen.Instance != null)
        {
            yield return FadeScreen.Instance.FadeOut();
        }

        // With activation disabled, Unity's load progress stops at 0.9, so this loop waits for
        // that ready point rather than 1.
        while (asyncLoad.progress < 0.9f)
        {
            yield return null;
        }

        if (_delay > 0f)
        {
            yield return new WaitForSeconds(_delay);
        }

        asyncLoad.allowSceneActivation = true;

        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        _nextSceneCoroutine = null;
    }
}
