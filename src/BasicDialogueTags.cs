/*
 * Connects Yarn dialogue to the scene's UI and audio. It registers commands for auto mode,
 * backgrounds, sound effects and music, and it handles the per-line continue and hold tags through
 * the tag processor of the DialogueSystem singleton. Binding happens on enable, either at once or
 * when the singleton raises InstanceReady, and it is undone on disable. The inspector values of
 * the line presenter, continue button and line advancer are captured once as defaults. Every later
 * change rebuilds the presentation from those defaults plus three flags (auto mode, continue,
 * hold), and the flags reset at each line start and at dialogue start and completion.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

public class BasicDialogueTags : YarnCommandProviderBehaviour
{
    [SerializeField]
    private LinePresenter linePresenter;

    [SerializeField]
    private Button continueButton;

    [SerializeField]
    private LineAdvancer lineAdvancer;

    /// <summary>
    /// The processor and runner currently subscribed to. Unbinding removes handlers from exactly
    /// these objects, and binding the same pair again is skipped.
    /// </summary>
    private YarnTagProcessor boundTagProcessor;
    private DialogueRunner boundRunner;
    /// <summary>
    /// True while subscribed to the static InstanceReady event. It prevents double subscription and
    /// tells OnDisable whether to unsubscribe.
    /// </summary>
    private bool isWaitingForDialogueSystemBindings;
    /// <summary>
    /// Once true, CaptureDefaults does nothing. Values written later by ApplyPresentationState are
    /// therefore never mistaken for inspector defaults.
    /// </summary>
    private bool defaultsCaptured;
    private bool defaultAutoAdvance;
    private float defaultAutoAdvanceDelay;
    /// <summary>
    /// These initial values stay in effect when the matching serialized reference is unassigned.
    /// </summary>
    private bool defaultContinueButtonInteractable = true;
    private Color defaultContinueButtonColor = Color.white;
    private bool defaultLineAdvancerEnabled = true;

    /// <summary>
    /// Auto mode lasts until the endauto command or a dialogue reset. The continue and hold flags
    /// last for one line.
    /// </summary>
    private bool isAutoModeActive;
    private float currentAutoAdvanceDelay;
    private bool isCurrentLineContinue;
    private bool isCurrentLineHold;
    private Graphic continueButtonGraphic;
    private bool continueButtonGraphicWarningLogged;

    private DialogueBackgroundController backgroundController;

    protected override void OnEnable()
    {
        // Defaults are captured before anything writes to the presenter, button or advancer, so
        // they reflect the configured values.
        CaptureDefaults();
        base.OnEnable();
        TryBindDialogueSystem();
        ApplyPresentationState();
    }

    protected override void OnDisable()
    {
        // The static event is dropped first, so a disabled component is not bound by a late
        // InstanceReady.
        StopWaitingForDialogueSystemBindings();
        UnbindDialogueSystem();
        base.OnDisable();
    }

    public override void RegisterCommands(IYarnCommandRegistrar registrar)
    {
        // The auto command takes the delay in seconds that the line presenter waits before
        // advancing on its own.
        registrar.TryRegisterCommand("auto", new Action<float>(EnableAutoMode));
        registrar.TryRegisterCommand("endauto", new Action(DisableAutoMode));
        registrar.TryRegisterCommand("bg", new Action<string>(SetBackground));
        registrar.TryRegisterCommand("sfx", new Action<string>(PlaySfx));
        registrar.TryRegisterCommand("music_start", new Action<string>(StartMusic));
        registrar.TryRegisterCommand("music_stop", new Action(StopMusic));
    }

    private void TryBindDialogueSystem()
    {
        if (DialogueSystem.Instance != null)
        {
            BindDialogueSystem(DialogueSystem.Instance);
            return;
        }

        StartWaitingForDialogueSystemBindings();
    }

    private void BindDialogueSystem(DialogueSystem dialogueSystem)
    {
        StopWaitingForDialogueSystemBindings();

        if (dialogueSystem == null)
        {
            return;
        }

        // If the same processor and runner are already bound, nothing happens, which avoids
        // registering the tag handlers and listeners twice.
        if (boundTagProcessor == dialogueSystem.TagProcessor && boundRunner == dialogueSystem.Runner)
        {
            return;
        }

        // Handlers on a previously bound system are removed before switching to another one.
        UnbindDialogueSystem();

        boundTagProcessor = dialogueSystem.TagProcessor;
        boundRunner = dialogueSystem.Runner;

        if (boundTagProcessor != null)
        {
            boundTagProcessor.RegisterTag("continue", HandleContinue);
            boundTagProcessor.RegisterTag("hold", HandleHold);
            boundTagProcessor.OnLineStarted += HandleLineStarted;
        }
        else
        {
            Debug.LogWarning("[BasicDialogueTags] Не назначен YarnTagProcessor.", this);
        }

        if (boundRunner != null)
        {
            // The null-conditional calls skip listener setup when a runner's event object is null.
            boundRunner.onDialogueStart?.AddListener(HandleDialogueStarted);
            boundRunner.onDialogueComplete?.AddListener(HandleDialogueComplete);
        }
        else
        {
            Debug.LogWarning("[BasicDialogueTags] Не назначен DialogueRunner.", this);
        }
    }

    private void UnbindDialogueSystem()
    {
        if (boundTagProcessor != null)
        {
            boundTagProcessor.UnregisterTag("continue", HandleContinue);
            boundTagProcessor.UnregisterTag("hold", HandleHold);
            boundTagProcessor.OnLineStarted -= HandleLineStarted;
            boundTagProcessor = null;
        }

        if (boundRunner != null)
        {
            boundRunner.onDialogueStart?.RemoveListener(HandleDialogueStarted);
            boundRunner.onDialogueComplete?.RemoveListener(HandleDialogueComplete);
            boundRunner = null;
        }
    }

    private void StartWaitingForDialogueSystemBindings()
    {
        if (isWaitingForDialogueSystemBindings)
        {
            return;
        }

        DialogueSystem.InstanceReady += HandleDialogueSystemReady;
        isWaitingForDialogueSystemBindings = true;
    }

    private void StopWaitingForDialogueSystemBindings()
    {
        if (!isWaitingForDialogueSystemBindings)
        {
            return;
        }

        DialogueSystem.InstanceReady -= HandleDialogueSystemReady;
        isWaitingForDialogueSystemBindings = false;
    }

    private void HandleDialogueSystemReady(DialogueSystem dialogueSystem)
    {
        // A notification that arrives while the component is inactive or disabled creates no
        // bindings.
        if (!isActiveAndEnabled)
        {
            return;
        }

        BindDialogueSystem(dialogueSystem);
    }

    private void HandleDialogueStarted()
    {
        ResetDialogueState();
    }

    private void HandleDialogueComplete()
    {
        ResetDialogueState();
        // A missing background controller is not logged here, because clearing the background at
        // dialogue end is optional.
        DialogueBackgroundController controller = GetBackgroundController(false);
        if (controller != null)
        {
            controller.ClearBackground();
        }
    }

    private void HandleLineStarted()
    {
        // Both tags belong to a single line, so they are cleared at each line start and do not
        // carry over from the previous line.
        isCurrentLineContinue = false;
        isCurrentLineHold = false;
        ApplyPresentationState();
    }

    private void HandleContinue(LocalizedLine line)
    {
        isCurrentLineContinue = true;
        ApplyPresentationState();
    }

    private void HandleHold(LocalizedLine line)
    {
        isCurrentLineHold = true;
        ApplyPresentationState();
    }

    /// <summary>
    /// Non-finite and negative delays are forced to 0 with a warning. For example, `&lt;&lt;auto
    /// -2&gt;&gt;` enables auto mode with delay 0.
    /// </summary>
    private void EnableAutoMode(float delay)
    {
        if (float.IsNaN(delay) || float.IsInfinity(delay))
        {
            Debug.LogWarning("[BasicDialogueTags] Получена некорректная задержка auto. Использую 0.", this);
            delay = 0f;
        }

        if (delay < 0f)
        {
            Debug.LogWarning("[BasicDialogueTags] Отрицательная задержка auto приведена к 0.", this);
            delay = 0f;
        }

        isAutoModeActive = true;
        currentAutoAdvanceDelay = delay;
        ApplyPresentationState();
    }

    private void DisableAutoMode()
    {
        isAutoModeActive = false;
        // The captured default delay is restored, so a later continue tag uses the configured
        // delay, not the last auto delay.
        currentAutoAdvanceDelay = defaultAutoAdvanceDelay;
        ApplyPresentationState();
    }

    private void SetBackground(string backgroundKey)
    {
        if (string.IsNullOrWhiteSpace(backgroundKey))
        {
            Debug.LogWarning("[BasicDialogueTags] Получен пустой ключ фона.", this);
            return;
        }

        // The background controller is looked up on this same GameObject.
        DialogueBackgroundController controller = GetBackgroundController(true);
        if (controller == null)
        {
            return;
        }

        controller.SetBackground(backgroundKey);
    }

    private void PlaySfx(string soundKey)
    {
        if (string.IsNullOrWhiteSpace(soundKey))
        {
            Debug.LogWarning("[BasicDialogueTags] Получен пустой ключ звукового эффекта.", this);
            return;
        }

        AudioManager audioManager = GetAudioManager(true);
        if (audioManager == null)
        {
            return;
        }

        audioManager.PlaySFX(soundKey);
    }

    private void StartMusic(string musicKey)
    {
        if (string.IsNullOrWhiteSpace(musicKey))
        {
            Debug.LogWarning("[BasicDialogueTags] Получен пустой ключ музыки.", this);
            return;
        }

        AudioManager audioManager = GetAudioManager(true);
        if (audioManager == null)
        {
            return;
        }

        audioManager.PlayMusic(musicKey);
    }

    private void StopMusic()
    {
        AudioManager audioManager = GetAudioManager(true);
        if (audioManager == null)
        {
            return;
        }

        audioManager.StopMusic();
    }

    private void ResetDialogueState()
    {
        // Defaults are captured first so the reset restores configured values even if OnEnable has
        // not yet captured them.
        CaptureDefaults();
        isAutoModeActive = false;
        currentAutoAdvanceDelay = defaultAutoAdvanceDelay;
        isCurrentLineContinue = false;
        isCurrentLineHold = false;
        ApplyPresentationState();
    }

    /// <summary>
    /// Starts from the captured defaults and applies the flags in this order. Auto mode forces
    /// auto-advance at its own delay and blocks manual advance. A continue tag turns on
    /// auto-advance at the default delay. A hold tag blocks the button and the line advancer. Auto
    /// mode overrides both tags. For example, continue plus hold without auto gives auto-advance at
    /// the default delay with no manual advance.
    /// </summary>
    private void ApplyPresentationState()
    {
        CaptureDefaults();

        bool desiredAutoAdvance = defaultAutoAdvance;
        float desiredAutoAdvanceDelay = defaultAutoAdvanceDelay;
        bool desiredContinueButtonInteractable = defaultContinueButtonInteractable;
        bool desiredLineAdvancerEnabled = defaultLineAdvancerEnabled;

        if (isAutoModeActive)
        {
            desiredAutoAdvance = true;
            desiredAutoAdvanceDelay = currentAutoAdvanceDelay;
            desiredContinueButtonInteractable = false;
            desiredLineAdvancerEnabled = false;
        }

        if (isCurrentLineContinue && !isAutoModeActive)
        {
            desiredAutoAdvance = true;
            desiredAutoAdvanceDelay = defaultAutoAdvanceDelay;
        }

        if (isCurrentLineHold && !isAutoModeActive)
        {
            desiredContinueButtonInteractable = false;
            desiredLineAdvancerEnabled = false;
        }

        if (linePresenter != null)
        {
            linePresenter.autoAdvance = desiredAutoAdvance;
            linePresenter.autoAdvanceDelay = desiredAutoAdvanceDelay;
        }

        if (continueButton != null)
        {
            continueButton.interactable = desiredContinueButtonInteractable;
        }

        // The button is hidden only in auto mode. A hold tag only makes it non-interactable and
        // leaves it visible.
        ApplyContinueButtonVisibility(!isAutoModeActive);

        if (lineAdvancer != null)
        {
            lineAdvancer.enabled = desiredLineAdvancerEnabled;
        }
    }

    /// <summary>
    /// Hiding sets only alpha to 0 and keeps the default RGB. Showing restores the full captured
    /// default color.
    /// </summary>
    private void ApplyContinueButtonVisibility(bool visible)
    {
        if (continueButtonGraphic == null)
        {
            LogMissingContinueButtonGraphicWarning();
            return;
        }

        Color color = defaultContinueButtonColor;
        if (!visible)
        {
            color.a = 0f;
        }

        continueButtonGraphic.color = color;
    }

    /// <summary>
    /// Runs once. The button graphic falls back from targetGraphic to a Graphic on the button's own
    /// GameObject. The current auto delay is seeded with the default so DisableAutoMode and resets
    /// start from a consistent value.
    /// </summary>
    private void CaptureDefaults()
    {
        if (defaultsCaptured)
        {
            return;
        }

        if (linePresenter != null)
        {
            defaultAutoAdvance = linePresenter.autoAdvance;
            defaultAutoAdvanceDelay = linePresenter.autoAdvanceDelay;
            currentAutoAdvanceDelay = defaultAutoAdvanceDelay;
        }

        if (continueButton != null)
        {
            defaultContinueButtonInteractable = continueButton.interactable;
            continueButtonGraphic = continueButton.targetGraphic != null
                ? continueButton.targetGraphic
                : continueButton.GetComponent<Graphic>();

            if (continueButtonGraphic != null)
            {
                defaultContinueButtonColor = continueButtonGraphic.color;
            }
            else
            {
                LogMissingContinueButtonGraphicWarning();
            }
        }

        if (lineAdvancer != null)
        {
            defaultLineAdvancerEnabled = lineAdvancer.enabled;
        }

        defaultsCaptured = true;
    }

    /// <summary>
    /// The warning is logged at most once per component instance, and only when a continue button
    /// is assigned.
    /// </summary>
    private void LogMissingContinueButtonGraphicWarning()
    {
        if (continueButton == null || continueButtonGraphicWarningLogged)
        {
            return;
        }

        Debug.LogWarning(
            "[BasicDialogueTags] Не удалось найти Graphic для continueButton. " +
            "Скрытие кнопки в auto-режиме будет пропущено.",
            this
        );
        continueButtonGraphicWarningLogged = true;
    }

    /// <summary>
    /// The lookup result is cached once found. While it is still null, each call repeats
    /// GetComponent.
    /// </summary>
    private DialogueBackgroundController GetBackgroundController(bool logIfMissing)
    {
        if (backgroundController == null)
        {
            backgroundController = GetComponent<DialogueBackgroundController>();
        }

        if (backgroundController == null && logIfMissing)
        {
            Debug.LogWarning(
                $"[BasicDialogueTags] Не найден DialogueBackgroundController на объекте '{name}'.",
                this
            );
        }

        return backgroundController;
    }

    /// <summary>
    /// AudioManager.Instance is read on every call and is not cached.
    /// </summary>
    private AudioManager GetAudioManager(bool logIfMissing)
    {
        AudioManager audioManager = AudioManager.Instance;
        if (audioManager == null && logIfMissing)
        {
            Debug.LogWarning(
                $"[BasicDialogueTags] Не найден AudioManager для аудиокоманды на объекте '{name}'.",
                this
            );
        }

        return audioManager;
    }
}
