/*
 * Base for components that add Yarn commands. Enabling registers with the CommandRegistry of
 * DialogueSystem.Instance, or, if no instance exists yet, subscribes to InstanceReady and
 * registers when it fires. Disabling drops that subscription and removes the commands. Subclasses
 * implement RegisterCommands, which the registry calls with itself as registrar.
 */
using UnityEngine;

public abstract class YarnCommandProviderBehaviour : MonoBehaviour, IYarnCommandProvider
{
    private YarnCommandRegistry activeRegistry;
    private bool isWaitingForDialogueSystem;

    public abstract void RegisterCommands(IYarnCommandRegistrar registrar);

    /// <summary>
    /// Overrides of OnEnable or OnDisable must call the base version, or registration and cleanup
    /// do not happen.
    /// </summary>
    protected virtual void OnEnable()
    {
        TryRegister();
    }

    protected virtual void OnDisable()
    {
        StopWaitingForDialogueSystem();
        UnregisterFromRegistry();
    }

    private void TryRegister()
    {
        // Already registered; a second registration is not attempted.
        if (activeRegistry != null)
        {
            return;
        }

        var commandRegistry = DialogueSystem.Instance != null ? DialogueSystem.Instance.CommandRegistry : null;
        if (commandRegistry != null)
        {
            RegisterWithRegistry(commandRegistry);
            return;
        }

        // An instance without a registry is logged as an error, and no wait is started.
        if (DialogueSystem.Instance != null)
        {
            Debug.LogError($"[{GetType().Name}] У DialogueSystem отсутствует CommandRegistry.", this);
            return;
        }

        StartWaitingForDialogueSystem();
    }

    private void RegisterWithRegistry(YarnCommandRegistry registry)
    {
        if (registry == null)
        {
            Debug.LogError($"[{GetType().Name}] Не удалось зарегистрировать команды: отсутствует YarnCommandRegistry.", this);
            return;
        }

        StopWaitingForDialogueSystem();

        // activeRegistry is set only on success, so a failed registration is attempted again on
        // the next enable.
        if (registry.RegisterProvider(this))
        {
            activeRegistry = registry;
        }
    }

    private void UnregisterFromRegistry()
    {
        if (activeRegistry == null)
        {
            return;
        }

        activeRegistry.UnregisterProvider(this);
        activeRegistry = null;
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
        if (!isActiveAndEnabled)
        {
            return;
        }

        var commandRegistry = dialogueSystem != null ? dialogueSystem.CommandRegistry : null;
        if (commandRegistry == null)
        {
            Debug.LogError($"[{GetType().Name}] DialogueSystem инициализирован без YarnCommandRegistry.", this);
            return;
        }

        RegisterWithRegistry(commandRegistry);
    }
}
