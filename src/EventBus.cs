/*
 * Type-keyed publish/subscribe. Each signal type maps to one combined delegate, and Invoke calls
 * each of its subscribers in turn.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class EventBus
{
    private readonly Dictionary<Type, Delegate> _events = new();

    public void Subscribe<T>(Action<T> callback)
    {
        Type type = typeof(T);

        if (_events.ContainsKey(type))
            _events[type] = Delegate.Combine(_events[type], callback);
        else
            _events[type] = callback;
    }

    public void Unsubscribe<T>(Action<T> callback)
    {
        Type type = typeof(T);

        if (_events.ContainsKey(type))
            _events[type] = Delegate.Remove(_events[type], callback);
    }

    public void Invoke<T>(T signal)
    {
        Type type = typeof(T);

        if (_events.ContainsKey(type))
        {
            // The key is the compile-time T, so a signal passed as a base type reaches only that
            // base type's subscribers.
            if (_events[type] is Action<T> actions)
            {
                foreach (Action<T> action in actions.GetInvocationList())
                {
                    MonoBehaviour target = action.Target as MonoBehaviour;
                    // Catches a destroyed Unity object: the C# reference exists but Unity equality
                    // reports null. Each subscriber is checked, and only a destroyed one is skipped.
                    if (target is not null && target == null)
                    {
                        continue;
                    }

                    action.Invoke(signal);
                }
            }
        }
    }
}
