/*
 * Base lifecycle for overlay prefabs. The controller names an instance, runs PlayInstance as a
 * coroutine, and may call StopInstance before CleanupInstance; subclasses supply preparation, the
 * playback coroutine and the stop and cleanup hooks.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Базовый abstract-класс для overlay-playable'ов.
/// </summary>
public abstract class DialogueOverlayPlayable : MonoBehaviour
{
    public string OverlayKey { get; private set; } = string.Empty;
    public string Channel { get; private set; } = string.Empty;

    protected bool IsStopRequested { get; private set; }

    internal void InitializeInstance(string overlayKey, string channel)
    {
        OverlayKey = overlayKey ?? string.Empty;
        Channel = channel ?? string.Empty;
    }

    internal IEnumerator PlayInstance()
    {
        // Reset per playback so a stop from an earlier run does not end this one.
        IsStopRequested = false;
        PrepareForPlayback();
        yield return RunPlayback();
    }

    internal void StopInstance()
    {
        // OnStopRequested runs at most once per playback.
        if (IsStopRequested)
        {
            return;
        }

        IsStopRequested = true;
        OnStopRequested();
    }

    internal void CleanupInstance()
    {
        CleanupAfterPlayback();
    }

    protected virtual void PrepareForPlayback()
    {
    }

    protected abstract IEnumerator RunPlayback();

    protected virtual void OnStopRequested()
    {
    }

    protected virtual void CleanupAfterPlayback()
    {
    }
}
