/*
 * Runs prefab-based overlay effects from Yarn commands, with at most one live overlay per named
 * channel, parented under a host RectTransform. Starting an overlay looks the key up in the
 * catalog, stops whatever holds the resolved channel, instantiates the prefab under the host and
 * drives its PlayInstance coroutine. The activeOverlays map from channel to instance is the state
 * every cleanup path goes through, and each instance's IsFinished flag ensures that only the first
 * of completion or stopping destroys it. Overlays are cleared on enable, disable, active-scene
 * change, and at the start and end of each dialogue on the bound runner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

/// <summary>
/// Общий Yarn-контроллер для одноразовых full-screen overlay-эффектов.
/// Самостоятельно отслеживает жизненный цикл диалога, чтобы не зависеть от DialogueSystem.
/// </summary>
[DisallowMultipleComponent]
public class DialogueOverlayController : MonoBehaviour
{
    private const string DefaultChannelName = "default";
    private const string OverlayHostObjectName = "Cinematic Overlay";
    /// <summary>
    /// Keyed by resolved channel with ordinal comparison, so channels differing only in case are
    /// separate; the remove paths keep it to entries that are still live.
    /// </summary>
    private readonly Dictionary<string, ActiveOverlayInstance> activeOverlays = new(System.StringComparer.Ordinal);
    /// <summary>
    /// Scratch list that ClearAllOverlays copies into, because StopAndCleanup removes entries from
    /// activeOverlays and the dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private readonly List<ActiveOverlayInstance> overlayBuffer = new();

    [SerializeField] private RectTransform overlayHost;
    [SerializeField] private DialogueOverlayCatalog catalog;

    private DialogueRunner boundRunner;
    /// <summary>
    /// True while subscribed to DialogueSystem.InstanceReady; it prevents a second subscription and
    /// tells StopWaitingForDialogueSystem whether there is anything to remove.
    /// </summary>
    private bool isWaitingForDialogueSystem;

    private void Awake()
    {
        SyncReferences();
        ClearAllOverlays();
    }

    private void OnEnable()
    {
        SyncReferences();
        // The scene hook and dialogue binding are set up before the clear, so overlays from before
        // the enable are removed and later resets are caught.
        SceneManager.activeSceneChanged += HandleActiveSceneChanged;
        TryBindDialogueSystem();
        ClearAllOverlays();
    }

    private void OnDisable()
    {
        SceneManager.activeSceneChanged -= HandleActiveSceneChanged;
        // Overlays are destroyed before the runner and the ready event are released, leaving no
        // playable objects or listeners behind after disable.
        ClearAllOverlays();
        UnbindDialogueSystem();
        StopWaitingForDialogueSystem();
    }

    private void OnValidate()
    {
        SyncReferences();
    }

    /// <summary>
    /// Локальный запуск overlay для внутренней отладки по ключу из каталога.
    /// </summary>
    public IEnumerator Play(string overlayKey, string channel = null)
    {
        // A failed start ends this coroutine in the same frame, so a caller yielding on Play does
        // not wait.
        if (!TryStartOverlay(overlayKey, channel, out var instance))
        {
            yield break;
        }

        // Ends when the overlay completes or is stopped or replaced (each sets IsFinished), or
        // when this component is no longer active and enabled.
        while (!instance.IsFinished && isActiveAndEnabled)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Yarn-команда, которая запускает overlay и не блокирует текущий диалог.
    /// </summary>
    public void StartOverlay(string overlayKey, string channel = null)
    {
        // Does not wait: the overlay runs on this component's coroutine, so the Yarn command
        // returns and the dialogue continues.
        TryStartOverlay(overlayKey, channel, out _);
    }

    /// <summary>
    /// Кооперативно останавливает overlay активного канала, чтобы Yarn-команда могла его снять раньше времени.
    /// </summary>
    public void StopChannel(string channel)
    {
        // Null or whitespace-only channels normalize to empty and are rejected here. Starting an
        // overlay instead falls back to a default channel. Stopping a channel that has nothing
        // playing does nothing.
        var resolvedChannel = NormalizeChannel(channel);
        if (string.IsNullOrEmpty(resolvedChannel))
        {
            Debug.LogWarning("[DialogueOverlayController] Получен пустой канал overlay для остановки.", this);
            return;
        }

        if (activeOverlays.TryGetValue(resolvedChannel, out var instance))
        {
            StopAndCleanup(instance);
        }
    }

    private bool TryStartOverlay(string overlayKey, string channelOverride, out ActiveOverlayInstance instance)
    {
        instance = null;

        // The host is looked up again in case it was not found earlier; if the host or catalog is
        // still unset, ValidateConfiguration rejects the call.
        SyncReferences();

        if (string.IsNullOrWhiteSpace(overlayKey))
        {
            Debug.LogWarning("[DialogueOverlayController] Получен пустой ключ overlay.", this);
            return false;
        }

        if (!ValidateConfiguration())
        {
            return false;
        }

        if (!catalog.TryGetOverlay(overlayKey, out var prefab, out var defaultChannel))
        {
            Debug.LogWarning($"[DialogueOverlayController] Overlay с ключом '{overlayKey}' не найден в каталоге.", this);
            return false;
        }

        if (prefab == null)
        {
            Debug.LogWarning($"[DialogueOverlayController] Для overlay '{overlayKey}' не назначен prefab.", this);
            return false;
        }

        // Example: override " ui " becomes "ui"; a null override with a blank catalog channel
        // becomes "default".
        var resolvedChannel = ResolveChannel(channelOverride, defaultChannel);
        // A new overlay on a busy channel stops and destroys the previous one first.
        if (activeOverlays.TryGetValue(resolvedChannel, out var existingInstance))
        {
            StopAndCleanup(existingInstance);
        }

        // Placed under the host without keeping world position so it takes the host's layout.
        // SetAsLastSibling draws it above overlays started earlier.
        var playable = Instantiate(prefab, overlayHost, false);
        playable.InitializeInstance(overlayKey, resolvedChannel);
        playable.transform.SetAsLastSibling();

        instance = new ActiveOverlayInstance(overlayKey, resolvedChannel, playable);
        // Stored before StartCoroutine because Unity runs the routine synchronously up to its
        // first yield. A playable that finishes at once reaches CompleteAndCleanup, which needs
        // this entry to remove it.
        activeOverlays[resolvedChannel] = instance;
        instance.Routine = StartCoroutine(RunOverlayInstance(instance));
        return true;
    }

    private IEnumerator RunOverlayInstance(ActiveOverlayInstance instance)
    {
        if (instance == null || instance.Playable == null)
        {
            yield break;
        }

        // Yielding the nested enumerator waits until the playable's whole PlayInstance sequence
        // finishes.
        yield return instance.Playable.PlayInstance();

        // If the overlay was stopped meanwhile, StopAndCleanup has already set IsFinished, and it
        // is not cleaned up a second time.
        if (!instance.IsFinished)
        {
            CompleteAndCleanup(instance);
        }
    }

    /// <summary>
    /// Marks the instance finished before anything else so re-entrant calls return early. The
    /// playable gets StopInstance and then CleanupInstance before its GameObject is destroyed.
    /// </summary>
    private void StopAndCleanup(ActiveOverlayInstance instance)
    {
        if (instance == null || instance.IsFinished)
        {
            return;
        }

        instance.IsFinished = true;

        if (instance.Routine != null)
        {
            StopCoroutine(instance.Routine);
            instance.Routine = null;
        }

        if (instance.Playable != null)
        {
            instance.Playable.StopInstance();
            instance.Playable.CleanupInstance();
            Destroy(instance.Playable.gameObject);
        }

        RemoveInstance(instance);
    }

    /// <summary>
    /// Handles natural completion, so StopInstance is skipped. Routine is only cleared, because the
    /// coroutine calling this is already ending.
    /// </summary>
    private void CompleteAndCleanup(ActiveOverlayInstance instance)
    {
        if (instance == null || instance.IsFinished)
        {
            return;
        }

        instance.IsFinished = true;
        instance.Routine = null;

        if (instance.Playable != null)
        {
            instance.Playable.CleanupInstance();
            Destroy(instance.Playable.gameObject);
        }

        RemoveInstance(instance);
    }

    private void RemoveInstance(ActiveOverlayInstance instance)
    {
        if (instance == null)
        {
            return;
        }

        // Removes the entry only if it still refers to this instance, so cleaning up a replaced
        // overlay cannot evict the one that took its channel.
        if (activeOverlays.TryGetValue(instance.Channel, out var current) && ReferenceEquals(current, instance))
        {
            activeOverlays.Remove(instance.Channel);
        }
    }

    private void ClearAllOverlays()
    {
        if (activeOverlays.Count == 0)
        {
            return;
        }

        overlayBuffer.Clear();

        // Snapshot first; StopAndCleanup mutates activeOverlays during the loop.
        foreach (var instance in activeOverlays.Values)
        {
            overlayBuffer.Add(instance);
        }

        for (var i = 0; i < overlayBuffer.Count; i++)
        {
            StopAndCleanup(overlayBuffer[i]);
        }

        overlayBuffer.Clear();
        // Also drops any entries whose instances were already finished, which StopAndCleanup
        // skips.
        activeOverlays.Clear();
    }

    private bool ValidateConfiguration()
    {
        if (overlayHost == null)
        {
            Debug.LogWarning("[DialogueOverlayController] Не найден host для overlay-инстансов.", this);
            return false;
        }

        if (catalog == null)
        {
            Debug.LogWarning("[DialogueOverlayController] Не назначен catalog.", this);
            return false;
        }

        return true;
    }

    private void SyncReferences()
    {
        if (overlayHost != null)
        {
            return;
        }

        // Includes inactive children. The first RectTransform named "Cinematic Overlay" in
        // traversal order is used; if none matches, the host stays null and overlays cannot start.
        var rectTransforms = GetComponentsInChildren<RectTransform>(true);
        for (var i = 0; i < rectTransforms.Length; i++)
        {
            var candidate = rectTransforms[i];
            if (candidate != null && candidate.gameObject.name == OverlayHostObjectName)
            {
                overlayHost = candidate;
                return;
            }
        }
    }

    private static string ResolveChannel(string channelOverride, string defaultChannel)
    {
        var normalizedOverride = NormalizeChannel(channelOverride);
        if (!string.IsNullOrEmpty(normalizedOverride))
        {
            return normalizedOverride;
        }

        var normalizedDefaultChannel = NormalizeChannel(defaultChannel);
        if (!string.IsNullOrEmpty(normalizedDefaultChannel))
        {
            return normalizedDefaultChannel;
        }

        return DefaultChannelName;
    }

    private static string NormalizeChannel(string channel)
    {
        // Null, empty or whitespace-only input yields an empty string; anything else is trimmed.
        return string.IsNullOrWhiteSpace(channel) ? string.Empty : channel.Trim();
    }

    private void TryBindDialogueSystem()
    {
        if (DialogueSystem.Instance != null)
        {
            BindDialogueRunner(DialogueSystem.Instance.Runner);
            return;
        }

        StartWaitingForDialogueSystem();
    }

    private void BindDialogueRunner(DialogueRunner runner)
    {
        // Rebinding the same runner is a no-op, which keeps listeners from being added twice.
        if (ReferenceEquals(boundRunner, runner))
        {
            return;
        }

        UnbindDialogueSystem();
        StopWaitingForDialogueSystem();

        boundRunner = runner;
        if (boundRunner == null)
        {
            return;
        }

        // Both start and completion of a dialogue clear every overlay, so no overlay carries over
        // between dialogues.
        boundRunner.onDialogueStart?.AddListener(HandleDialogueLifecycleReset);
        boundRunner.onDialogueComplete?.AddListener(HandleDialogueLifecycleReset);
    }

    private void UnbindDialogueSystem()
    {
        if (boundRunner == null)
        {
            return;
        }

        boundRunner.onDialogueStart?.RemoveListener(HandleDialogueLifecycleReset);
        boundRunner.onDialogueComplete?.RemoveListener(HandleDialogueLifecycleReset);
        boundRunner = null;
    }

    private void StartWaitingForDialogueSystem()
    {
        if (isWaitingForDialogueSystem)
        {
            return;
        }

        DialogueSystem.InstanceReady += HandleDialogueSystemReady;
        isWaitingForDialogueSystem = true;
    }

    private void StopWaitingForDialogueSystem()
    {
        if (!isWaitingForDialogueSystem)
        {
            return;
        }

        DialogueSystem.InstanceReady -= HandleDialogueSystemReady;
        isWaitingForDialogueSystem = false;
    }

    private void HandleDialogueSystemReady(DialogueSystem dialogueSystem)
    {
        // Ready events that arrive while this component is inactive or disabled are ignored.
        if (!isActiveAndEnabled)
        {
            return;
        }

        BindDialogueRunner(dialogueSystem != null ? dialogueSystem.Runner : null);
    }

    private void HandleDialogueLifecycleReset()
    {
        ClearAllOverlays();
    }

    private void HandleActiveSceneChanged(Scene previousScene, Scene nextScene)
    {
        ClearAllOverlays();
    }

    /// <summary>
    /// Per-playback record shared between the dictionary, the running coroutine and the cleanup
    /// paths.
    /// </summary>
    private sealed class ActiveOverlayInstance
    {
        public ActiveOverlayInstance(string key, string channel, DialogueOverlayPlayable playable)
        {
            Key = key;
            Channel = channel;
            Playable = playable;
        }

        public string Key { get; }
        public string Channel { get; }
        public DialogueOverlayPlayable Playable { get; }
        public Coroutine Routine { get; set; }
        public bool IsFinished { get; set; }
    }
}
