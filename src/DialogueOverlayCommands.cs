/*
 * Provides three Yarn commands that forward to a DialogueOverlayController on the same GameObject.
 * overlay_play returns an IEnumerator, so the dialogue runner waits for the controller's Play
 * coroutine to finish. overlay_start starts an overlay without waiting, and overlay_stop stops a
 * channel by name. Each command logs a warning and does nothing when no controller is found.
 */
using System.Collections;
using UnityEngine;

public class DialogueOverlayCommands : YarnCommandProviderBehaviour
{
    private DialogueOverlayController overlayController;

    public override void RegisterCommands(IYarnCommandRegistrar registrar)
    {
        registrar.TryRegisterCommand("overlay_play", new System.Func<string, string, IEnumerator>(PlayOverlay));
        registrar.TryRegisterCommand("overlay_start", new System.Action<string, string>(StartOverlay));
        registrar.TryRegisterCommand("overlay_stop", new System.Action<string>(StopOverlay));
    }

    private IEnumerator PlayOverlay(string overlayKey, string channel = null)
    {
        DialogueOverlayController controller = GetOverlayController(true);
        if (controller == null)
        {
            yield break;
        }

        // Yielding the nested enumerator keeps this command running until the controller's Play
        // sequence completes.
        yield return controller.Play(overlayKey, channel);
    }

    private void StartOverlay(string overlayKey, string channel = null)
    {
        DialogueOverlayController controller = GetOverlayController(true);
        if (controller == null)
        {
            return;
        }

        controller.StartOverlay(overlayKey, channel);
    }

    private void StopOverlay(string channel)
    {
        DialogueOverlayController controller = GetOverlayController(true);
        if (controller == null)
        {
            return;
        }

        controller.StopChannel(channel);
    }

    /// <summary>
    /// The controller is cached once found. While it is still null, each call repeats GetComponent
    /// and logs again when asked.
    /// </summary>
    private DialogueOverlayController GetOverlayController(bool logIfMissing)
    {
        if (overlayController == null)
        {
            overlayController = GetComponent<DialogueOverlayController>();
        }

        if (overlayController == null && logIfMissing)
        {
            Debug.LogWarning(
                $"[DialogueOverlayCommands] Не найден DialogueOverlayController на объекте '{name}'.",
                this
            );
        }

        return overlayController;
    }
}
