/*
 * Acts as a dialogue presenter that raises OnLineStarted for each line. It then calls the handlers
 * registered for each metadata tag, matching tags exactly against the dictionary keys. The start
 * and complete hooks do nothing, and every method finishes without waiting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Yarn.Unity;

public class YarnTagProcessor : DialoguePresenterBase
{
    private Dictionary<string, TagHandler> tagHandlers = new Dictionary<string, TagHandler>();

    public delegate void TagHandler(LocalizedLine line);

    public event System.Action OnLineStarted;

    public void RegisterTag(string tagName, TagHandler handler)
    {
        if (!tagHandlers.ContainsKey(tagName))
        {
            tagHandlers[tagName] = handler;
        }
        else
        {
            // Repeated registrations combine into one multicast delegate, so each added handler
            // runs once per matching tag.
            tagHandlers[tagName] += handler;
        }
    }

    public void UnregisterTag(string tagName, TagHandler handler)
    {
        if (tagHandlers.ContainsKey(tagName))
        {
            tagHandlers[tagName] -= handler;
            // Removing the last handler leaves null, so the key is dropped.
            if (tagHandlers[tagName] == null)
            {
                tagHandlers.Remove(tagName);
            }
        }
    }

    public override async YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
    {
        OnLineStarted?.Invoke();

        if (line.Metadata != null)
        {
            foreach (var tag in line.Metadata)
            {
                if (tagHandlers.TryGetValue(tag, out TagHandler handler))
                {
                    handler?.Invoke(line);
                }
            }
        }

        await Task.CompletedTask;
    }

    public override async YarnTask OnDialogueStartedAsync()
    {
        await Task.CompletedTask;
    }

    public override async YarnTask OnDialogueCompleteAsync()
    {
        await Task.CompletedTask;
    }
}
