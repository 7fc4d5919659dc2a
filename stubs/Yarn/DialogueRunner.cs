// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// DialogueRunner runs a node of its YarnProject from a coroutine: lines go to every presenter
// and the next statement waits for all of them; commands go to their registered handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    public class DialogueRunner : MonoBehaviour
    {
        [SerializeField]
        private YarnProject yarnProject;

        /// <summary>Presenters in the order each line is handed to them.</summary>
        [SerializeField]
        private List<DialoguePresenterBase> dialoguePresenters = new List<DialoguePresenterBase>();

        /// <summary>When unset, Awake uses a LineProviderBehaviour on this object, adding one if needed.</summary>
        [SerializeField]
        private LineProviderBehaviour lineProvider;

        public UnityEvent onDialogueStart = new UnityEvent();
        public UnityEvent onDialogueComplete = new UnityEvent();

        private CommandDispatcher _commandDispatcher;
        private LineState currentLine;

        public YarnProject YarnProject
        {
            get => yarnProject;
            set => yarnProject = value;
        }

        public List<DialoguePresenterBase> DialoguePresenters
        {
            get => dialoguePresenters ??= new List<DialoguePresenterBase>();
            set => dialoguePresenters = value;
        }

        public LineProviderBehaviour LineProvider
        {
            get => lineProvider;
            set => lineProvider = value;
        }

        public bool IsDialogueRunning { get; private set; }

        /// <summary>A runner on the component's object or its parents, else any runner in the scene.</summary>
        public static DialogueRunner FindRunner(Component component)
        {
            if (component != null)
            {
                for (Transform t = component.transform; t != null; t = t.parent)
                {
                    var runner = t.GetComponent<DialogueRunner>();
                    if (runner != null)
                    {
                        return runner;
                    }
                }
            }

            return FindFirstObjectByType<DialogueRunner>();
        }

        private void Awake()
        {
            EnsureCommandDispatcherReady();
            if (lineProvider == null)
            {
                lineProvider = GetComponent<LineProviderBehaviour>();
                if (lineProvider == null)
                {
                    lineProvider = gameObject.AddComponent<LineProviderBehaviour>();
                }
            }
        }

        private void OnDisable()
        {
            // The coroutine ends with the object; the dialogue is dropped without events.
            if (IsDialogueRunning)
            {
                IsDialogueRunning = false;
                currentLine = null;
            }
        }

        /// <summary>Handlers get the command's words converted to their parameter types.</summary>
        public void AddCommandHandler(string commandName, Delegate handler)
        {
            EnsureCommandDispatcherReady();
            if (string.IsNullOrEmpty(commandName) || handler == null)
            {
                Debug.LogError("[DialogueRunner] A command needs a name and a handler.", this);
                return;
            }

            if (_commandDispatcher.Find(commandName) != null)
            {
                Debug.LogError($"[DialogueRunner] A command named '{commandName}' is already registered.", this);
                return;
            }

            _commandDispatcher.Add(new CommandRegistration(commandName, handler));
        }

        public void RemoveCommandHandler(string commandName)
        {
            EnsureCommandDispatcherReady();
            _commandDispatcher.Remove(commandName);
        }

        /// <summary>Ends the current line on every presenter (the continue button and LineAdvancer call this).</summary>
        public void RequestNextLine()
        {
            if (currentLine != null)
            {
                currentLine.NextLineRequested = true;
            }
        }

        public void StartDialogue(string nodeName)
        {
            if (yarnProject == null)
            {
                Debug.LogError($"[DialogueRunner] Cannot start '{nodeName}': no Yarn Project is set.", this);
                return;
            }

            YarnNode node = yarnProject.GetNode(nodeName);
            if (node == null)
            {
                Debug.LogError($"[DialogueRunner] No node named '{nodeName}'.", this);
                return;
            }

            if (IsDialogueRunning)
            {
                Debug.LogError($"[DialogueRunner] Cannot start '{nodeName}': a dialogue is already running.", this);
                return;
            }

            if (!isActiveAndEnabled)
            {
                Debug.LogError($"[DialogueRunner] Cannot start '{nodeName}': the runner is not active.", this);
                return;
            }

            IsDialogueRunning = true;
            onDialogueStart?.Invoke();
            // The listeners may have stopped the runner.
            if (IsDialogueRunning && isActiveAndEnabled)
            {
                StartCoroutine(RunDialogue(node));
            }
        }

        private IEnumerator RunDialogue(YarnNode node)
        {
            yield return WaitForPresenters(p => p.OnDialogueStartedAsync());

            foreach (var statement in node.Statements)
            {
                // Every statement between << and >> goes to a registered handler in this stub,
                // including jump, stop, set, if and wait, which Yarn Spinner carries out itself;
                // with no handler of that name, the statement only logs an error and the dialogue
                // goes on.
                if (statement.IsCommand)
                {
                    yield return RunCommand(statement);
                    continue;
                }

                var provider = lineProvider != null ? lineProvider : GetComponent<LineProviderBehaviour>();
                LocalizedLine line = provider != null
                    ? provider.GetLocalizedLine(statement.Text, statement.Tags)
                    : new LocalizedLine { Text = statement.Text, Metadata = statement.Tags };
                currentLine = new LineState();
                var token = new LineCancellationToken(currentLine);
                yield return WaitForPresenters(p => p.RunLineAsync(line, token));
                currentLine = null;
            }

            yield return WaitForPresenters(p => p.OnDialogueCompleteAsync());

            IsDialogueRunning = false;
            onDialogueComplete?.Invoke();
        }

        // Calls each active presenter in order, then waits until every task has completed (or its
        // presenter has gone away).
        private IEnumerator WaitForPresenters(Func<DialoguePresenterBase, YarnTask> call)
        {
            var running = new List<(DialoguePresenterBase presenter, YarnTask task)>();
            foreach (var presenter in DialoguePresenters.ToArray())
            {
                if (presenter == null || !presenter.isActiveAndEnabled)
                {
                    continue;
                }

                try
                {
                    running.Add((presenter, call(presenter) ?? YarnTask.CompletedTask));
                }
                catch (Exception exception)
                {
                    Debug.LogError($"[DialogueRunner] Presenter {presenter.GetType().Name} failed: {exception}", presenter);
                }
            }

            while (running.Count > 0)
            {
                for (int i = running.Count - 1; i >= 0; i--)
                {
                    var (presenter, task) = running[i];
                    if (task.IsCompleted || presenter == null || !presenter.isActiveAndEnabled)
                    {
                        if (task.IsFaulted)
                        {
                            Debug.LogError($"[DialogueRunner] Presenter {presenter.GetType().Name} failed: {task.Exception}", presenter);
                        }

                        running.RemoveAt(i);
                    }
                }

                if (running.Count > 0)
                {
                    yield return null;
                }
            }
        }

        private IEnumerator RunCommand(YarnStatement statement)
        {
            EnsureCommandDispatcherReady();
            var registration = _commandDispatcher.Find(statement.CommandName);
            if (registration == null)
            {
                Debug.LogError($"[DialogueRunner] No command handler for <<{statement.CommandName}>>.", this);
                yield break;
            }

            if (!TryConvertArguments(registration.Handler, statement, out object[] arguments))
            {
                yield break;
            }

            object result;
            try
            {
                result = registration.Handler.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError($"[DialogueRunner] Command <<{statement.CommandName}>> failed: {exception.InnerException}", this);
                yield break;
            }

            switch (result)
            {
                case IEnumerator routine:
                    yield return StartCoroutine(routine);
                    break;
                case Coroutine coroutine:
                    yield return coroutine;
                    break;
                case YarnTask task:
                    while (!task.IsCompleted)
                    {
                        yield return null;
                    }

                    break;
            }
        }

        private bool TryConvertArguments(Delegate handler, YarnStatement statement, out object[] arguments)
        {
            // The delegate's Invoke gives the types; the target method gives the default values.
            ParameterInfo[] parameters = handler.GetType().GetMethod("Invoke").GetParameters();
            ParameterInfo[] methodParameters = handler.Method.GetParameters();
            bool sameShape = methodParameters.Length == parameters.Length;
            string[] words = statement.Arguments ?? Array.Empty<string>();
            arguments = new object[parameters.Length];

            if (words.Length > parameters.Length)
            {
                Debug.LogError($"[DialogueRunner] <<{statement.CommandName}>> takes {parameters.Length} argument(s) but got {words.Length}.", this);
                return false;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (i >= words.Length)
                {
                    ParameterInfo withDefault = sameShape ? methodParameters[i] : parameters[i];
                    if (!withDefault.HasDefaultValue)
                    {
                        Debug.LogError($"[DialogueRunner] <<{statement.CommandName}>> is missing argument '{withDefault.Name}'.", this);
                        return false;
                    }

                    arguments[i] = withDefault.DefaultValue;
                    continue;
                }

                try
                {
                    arguments[i] = ConvertArgument(words[i], type);
                }
                catch (Exception)
                {
                    Debug.LogError($"[DialogueRunner] <<{statement.CommandName}>>: cannot read '{words[i]}' as {type.Name}.", this);
                    return false;
                }
            }

            return true;
        }

        private static object ConvertArgument(string word, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return word;
            }

            if (type == typeof(bool))
            {
                return bool.Parse(word);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, word, true);
            }

            // Types other than string, object, bool and enums go through Convert.ChangeType, so a
            // GameObject or Component parameter fails here and the command is skipped, whereas
            // Yarn Spinner finds the object by its name.
            return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        private void EnsureCommandDispatcherReady()
        {
            _commandDispatcher ??= new CommandDispatcher();
        }
    }

    /// <summary>The runner's registered commands (looked at by reflection from the game's registry).</summary>
    internal sealed class CommandDispatcher
    {
        private readonly List<CommandRegistration> commands = new List<CommandRegistration>();

        public IEnumerable<CommandRegistration> Commands => commands;

        public CommandRegistration Find(string name) => commands.Find(c => string.Equals(c.Name, name, StringComparison.Ordinal));

        public void Add(CommandRegistration registration) => commands.Add(registration);

        public void Remove(string name) => commands.RemoveAll(c => string.Equals(c.Name, name, StringComparison.Ordinal));
    }

    internal sealed class CommandRegistration
    {
        public CommandRegistration(string name, Delegate handler)
        {
            Name = name;
            Handler = handler;
        }

        public string Name { get; }
        public Delegate Handler { get; }
    }
}
