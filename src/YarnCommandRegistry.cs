/*
 * Tracks which provider owns each Yarn command on a DialogueRunner. RegisterProvider marks a
 * provider as current and calls its RegisterCommands, during which each TryRegisterCommand call
 * validates a name and adds the handler to the runner and both maps. If RegisterCommands throws,
 * every command added so far is removed. UnregisterProvider removes all of a provider's commands
 * from the runner and the maps. Names are compared ordinally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Yarn.Unity;

public class YarnCommandRegistry : MonoBehaviour, IYarnCommandRegistrar
{
    [SerializeField]
    private DialogueRunner runner;

    /// <summary>
    /// Kept in step with providerCommands: each name here appears in exactly one provider's set.
    /// </summary>
    private readonly Dictionary<string, IYarnCommandProvider> commandOwners = new(StringComparer.Ordinal);
    private readonly Dictionary<IYarnCommandProvider, HashSet<string>> providerCommands = new();

    /// <summary>
    /// Set only inside RegisterProvider. The previous values are saved and restored in finally, so
    /// a registration nested inside RegisterCommands returns the outer context afterward.
    /// </summary>
    private IYarnCommandProvider currentProvider;
    private HashSet<string> currentProviderCommands;

    public DialogueRunner Runner => runner;

    public void SetRunner(DialogueRunner dialogueRunner)
    {
        runner = dialogueRunner;
    }

    public bool RegisterProvider(IYarnCommandProvider provider)
    {
        if (provider == null)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Попытка зарегистрировать пустой провайдер.");
            return false;
        }

        if (runner == null)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Невозможно зарегистрировать команды из {DescribeProvider(provider)}: не назначен DialogueRunner.", this);
            return false;
        }

        // A provider already present returns true without calling RegisterCommands again.
        if (providerCommands.ContainsKey(provider))
        {
            return true;
        }

        var registeredCommands = new HashSet<string>(StringComparer.Ordinal);
        // Added before the callback, so a nested registration of the same provider returns early
        // instead of recursing.
        providerCommands.Add(provider, registeredCommands);

        var previousProvider = currentProvider;
        var previousProviderCommands = currentProviderCommands;

        currentProvider = provider;
        currentProviderCommands = registeredCommands;

        try
        {
            provider.RegisterCommands(this);
            return true;
        }
        catch (Exception exception)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Ошибка при регистрации команд из {DescribeProvider(provider)}: {exception}", GetContextObject(provider));

            // Rollback: commands added before the exception are removed from the runner and the
            // ownership map.
            providerCommands.Remove(provider);

            foreach (var commandName in registeredCommands)
            {
                if (runner != null)
                {
                    runner.RemoveCommandHandler(commandName);
                }

                commandOwners.Remove(commandName);
            }

            return false;
        }
        finally
        {
            currentProvider = previousProvider;
            currentProviderCommands = previousProviderCommands;
        }
    }

    public bool UnregisterProvider(IYarnCommandProvider provider)
    {
        if (provider == null)
        {
            return false;
        }

        if (!providerCommands.TryGetValue(provider, out var commands))
        {
            return false;
        }

        // Without a runner, only the maps are cleared.
        foreach (var commandName in commands)
        {
            if (runner != null)
            {
                runner.RemoveCommandHandler(commandName);
            }

            commandOwners.Remove(commandName);
        }

        providerCommands.Remove(provider);
        return true;
    }

    public bool TryRegisterCommand(string commandName, Delegate handler)
    {
        // Calls outside a RegisterProvider callback are rejected.
        if (currentProvider == null || currentProviderCommands == null)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Команды можно регистрировать только внутри RegisterProvider.", this);
            return false;
        }

        if (runner == null)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Невозможно зарегистрировать команду '{commandName}': не назначен DialogueRunner.", GetContextObject(currentProvider));
            return false;
        }

        if (string.IsNullOrWhiteSpace(commandName))
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] У {DescribeProvider(currentProvider)} пустое имя команды.", GetContextObject(currentProvider));
            return false;
        }

        if (handler == null)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] У команды '{commandName}' из {DescribeProvider(currentProvider)} отсутствует обработчик.", GetContextObject(currentProvider));
            return false;
        }

        // Only the space character is checked.
        if (commandName.Contains(' '))
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Команда '{commandName}' из {DescribeProvider(currentProvider)} не зарегистрирована: имя не должно содержать пробелы.", GetContextObject(currentProvider));
            return false;
        }

        // Rejects a name owned by any provider, including the current one registering it twice.
        if (commandOwners.TryGetValue(commandName, out var owner))
        {
            var ownerName = DescribeProvider(owner);
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Команда '{commandName}' из {DescribeProvider(currentProvider)} не зарегистрирована: имя уже занято провайдером {ownerName}.", GetContextObject(currentProvider));
            return false;
        }

        // Catches names added to the runner by means other than this registry.
        if (IsCommandAlreadyRegistered(commandName))
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Команда '{commandName}' из {DescribeProvider(currentProvider)} не зарегистрирована: такое имя уже существует в DialogueRunner.", GetContextObject(currentProvider));
            return false;
        }

        try
        {
            // The runner is updated first; if it throws, both maps stay untouched.
            runner.AddCommandHandler(commandName, handler);
            commandOwners.Add(commandName, currentProvider);
            currentProviderCommands.Add(commandName);
            return true;
        }
        catch (Exception exception)
        {
            Debug.LogError($"[{nameof(YarnCommandRegistry)}] Не удалось зарегистрировать команду '{commandName}' из {DescribeProvider(currentProvider)}: {exception}", GetContextObject(currentProvider));
            return false;
        }
    }

    private static string DescribeProvider(IYarnCommandProvider provider)
    {
        if (provider is Component component)
        {
            // An invalid scene, such as for an object outside any scene, is shown as "NoScene".
            var sceneName = component.gameObject.scene.IsValid() ? component.gameObject.scene.name : "NoScene";
            return $"{component.GetType().Name} ('{component.gameObject.name}', scene '{sceneName}')";
        }

        return provider.GetType().Name;
    }

    private static UnityEngine.Object GetContextObject(IYarnCommandProvider provider)
    {
        // Null for providers that are not Unity objects, so log entries get no context object.
        return provider as UnityEngine.Object;
    }

    private bool IsCommandAlreadyRegistered(string commandName)
    {
        if (runner == null)
        {
            return false;
        }

        // Uses reflection on DialogueRunner's non-public members: it first calls the dispatcher
        // setup method, then reads the dispatcher field and compares each entry's Name in its
        // Commands ordinally. If any of these members is absent, the name is treated as
        // unregistered.
        var ensureDispatcherMethod = typeof(DialogueRunner).GetMethod("EnsureCommandDispatcherReady", BindingFlags.Instance | BindingFlags.NonPublic);
        ensureDispatcherMethod?.Invoke(runner, null);

        var dispatcherField = typeof(DialogueRunner).GetField("_commandDispatcher", BindingFlags.Instance | BindingFlags.NonPublic);
        var dispatcher = dispatcherField?.GetValue(runner);
        if (dispatcher == null)
        {
            return false;
        }

        var commandsProperty = dispatcher.GetType().GetProperty("Commands", BindingFlags.Instance | BindingFlags.Public);
        if (!(commandsProperty?.GetValue(dispatcher) is System.Collections.IEnumerable commands))
        {
            return false;
        }

        foreach (var command in commands)
        {
            if (command == null)
            {
                continue;
            }

            var nameProperty = command.GetType().GetProperty("Name", BindingFlags.Instance | BindingFlags.Public);
            if (nameProperty?.GetValue(command) is string registeredName &&
                string.Equals(registeredName, commandName, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
