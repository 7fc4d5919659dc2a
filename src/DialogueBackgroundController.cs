/*
 * Shows dialogue backgrounds by key on two Image layers that swap roles. The active layer holds
 * the current sprite, and the inactive layer receives the next sprite and fades in while the
 * active layer fades out. Keys map to sprites through an inspector array and are matched
 * case-insensitively. SetBackground starts a crossfade coroutine, and FinalizeTransition swaps the
 * layers and records the key. A new request during a fade first freezes whichever layer is more
 * visible, so the next fade starts from it. ClearBackground stops any fade and hides both layers.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class DialogueBackgroundController : MonoBehaviour
{
    [Serializable]
    private struct BackgroundEntry
    {
        public string key;
        public Sprite sprite;
    }

    [SerializeField]
    private Image primaryBackgroundImage;

    [SerializeField]
    private Image secondaryBackgroundImage;

    /// <summary>
    /// Duration in seconds. Zero or negative switches instantly.
    /// </summary>
    [SerializeField]
    private float crossfadeDuration = 0.35f;

    [SerializeField]
    private BackgroundEntry[] backgrounds = Array.Empty<BackgroundEntry>();

    private Coroutine backgroundTransitionCoroutine;
    private Image activeImage;
    private Image inactiveImage;
    /// <summary>
    /// currentBackgroundKey is the key fully shown, and pendingBackgroundKey is the key being faded
    /// in. During a fade the current key still names the outgoing background.
    /// </summary>
    private string currentBackgroundKey;
    private string pendingBackgroundKey;

    private void Awake()
    {
        activeImage = primaryBackgroundImage;
        inactiveImage = secondaryBackgroundImage;
        HideAllBackgrounds();
    }

    /// <summary>
    /// Меняет фон на сцене по зараннее указанному ключу.
    /// </summary>
    public void SetBackground(string key)
    {
        if (!ValidateImages())
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(key))
        {
            Debug.LogWarning("[DialogueBackgroundController] Получен пустой ключ фона.", this);
            return;
        }

        // The same key is skipped only when no fade is running. During a fade, requesting the
        // outgoing key starts a fade back to it.
        if (string.Equals(key, currentBackgroundKey, StringComparison.OrdinalIgnoreCase) && backgroundTransitionCoroutine == null)
        {
            return;
        }

        // Repeating the key that is already fading in would restart the fade, so it is ignored.
        if (string.Equals(key, pendingBackgroundKey, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (!TryGetBackgroundSprite(key, out Sprite sprite))
        {
            Debug.LogWarning($"[DialogueBackgroundController] Фон с ключом '{key}' не найден.", this);
            return;
        }

        // Stopping must come before setting the pending key, because stopping clears it.
        StopTransitionPreservingVisibleLayer();
        pendingBackgroundKey = key;
        backgroundTransitionCoroutine = StartCoroutine(CrossfadeBackground(key, sprite));
    }

    /// <summary>
    /// Слоты дял изображений фоновых слоёв скрываются, чтобы на сцене был только задний план.
    /// </summary>
    public void ClearBackground()
    {
        pendingBackgroundKey = null;
        currentBackgroundKey = null;

        if (backgroundTransitionCoroutine != null)
        {
            StopCoroutine(backgroundTransitionCoroutine);
            backgroundTransitionCoroutine = null;
        }

        HideAllBackgrounds();
    }

    /// <summary>
    /// Медленно плавно сменяет один фон другим плавно сменяя их alpha
    /// </summary>
    private IEnumerator CrossfadeBackground(string key, Sprite sprite)
    {
        Image fromImage = activeImage;
        Image toImage = inactiveImage;

        ApplyLayerState(toImage, sprite, 0f);
        // If the outgoing layer shows nothing, as after Awake or ClearBackground, the new sprite
        // appears at full alpha with no fade.
        if (!HasVisibleSprite(fromImage))
        {
            ApplyLayerState(toImage, sprite, 1f);
            HideLayer(fromImage);
            FinalizeTransition(toImage, fromImage, key);
            yield break;
        }

        float duration = Mathf.Max(0f, crossfadeDuration);
        if (duration <= 0f)
        {
            ApplyLayerState(toImage, sprite, 1f);
            HideLayer(fromImage);
            FinalizeTransition(toImage, fromImage, key);
            yield break;
        }

        float elapsed = 0f; //alpha оупациая локального времени между фонами
        // With duration 0.35 and 0.1 s frames, progress runs 0.29, 0.57, 0.86 and then clamps to
        // 1.0. The loop exits after the frame that reaches elapsed 0.4.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);

            SetLayerAlpha(fromImage, 1f - progress);
            SetLayerAlpha(toImage, progress);
            yield return null;
        }

        // The final state is set explicitly, so the new layer ends at exactly alpha 1 and the old
        // layer holds no sprite.
        ApplyLayerState(toImage, sprite, 1f);
        HideLayer(fromImage);
        FinalizeTransition(toImage, fromImage, key);
    }

    private void FinalizeTransition(Image newActiveImage, Image newInactiveImage, string key)
    {
        activeImage = newActiveImage;
        inactiveImage = newInactiveImage;
        currentBackgroundKey = key;
        pendingBackgroundKey = null;
        backgroundTransitionCoroutine = null;
    }

    /// <summary>
    /// Keeps the layer with the higher alpha, and ties go to the primary layer. For example, a fade
    /// stopped at progress 0.6 keeps the incoming layer (0.6 against 0.4). That layer becomes fully
    /// opaque, and its key is recovered by sprite lookup. The key is null if no entry uses that
    /// sprite.
    /// </summary>
    private void StopTransitionPreservingVisibleLayer()
    {
        if (backgroundTransitionCoroutine == null)
        {
            return;
        }

        StopCoroutine(backgroundTransitionCoroutine);
        backgroundTransitionCoroutine = null;

        Image visibleImage = GetMoreVisibleImage();
        Image hiddenImage = visibleImage == primaryBackgroundImage
            ? secondaryBackgroundImage
            : primaryBackgroundImage;

        // If neither layer shows a sprite, both are hidden and both keys reset.
        if (visibleImage == null || !HasVisibleSprite(visibleImage))
        {
            HideAllBackgrounds();
            currentBackgroundKey = null;
            pendingBackgroundKey = null;
            return;
        }

        ApplyLayerState(visibleImage, visibleImage.sprite, 1f);
        HideLayer(hiddenImage);
        activeImage = visibleImage;
        inactiveImage = hiddenImage;
        currentBackgroundKey = FindKeyForSprite(visibleImage.sprite);
        pendingBackgroundKey = null;
    }

    private bool ValidateImages()
    {
        if (primaryBackgroundImage != null && secondaryBackgroundImage != null)
        {
            return true;
        }

        Debug.LogWarning(
            $"[DialogueBackgroundController] Не назначены слои фоновых изображений на '{name}'.",
            this
        );
        return false;
    }

    /// <summary>
    /// The first entry whose key matches decides. If its sprite is null, the lookup fails even when
    /// a later entry has the same key.
    /// </summary>
    private bool TryGetBackgroundSprite(string key, out Sprite sprite)
    {
        foreach (BackgroundEntry entry in backgrounds)
        {
            if (string.Equals(entry.key, key, StringComparison.OrdinalIgnoreCase))
            {
                sprite = entry.sprite;
                return sprite != null;
            }
        }

        sprite = null;
        return false;
    }

    /// <summary>
    /// When several entries share a sprite, the first entry's key is returned.
    /// </summary>
    private string FindKeyForSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            return null;
        }

        foreach (BackgroundEntry entry in backgrounds)
        {
            if (entry.sprite == sprite)
            {
                return entry.key;
            }
        }

        return null;
    }

    private Image GetMoreVisibleImage()
    {
        float primaryAlpha = GetLayerAlpha(primaryBackgroundImage);
        float secondaryAlpha = GetLayerAlpha(secondaryBackgroundImage);

        return primaryAlpha >= secondaryAlpha
            ? primaryBackgroundImage
            : secondaryBackgroundImage;
    }

    /// <summary>
    /// Roles are reset so the primary layer is always the one faded out of after clearing.
    /// </summary>
    private void HideAllBackgrounds()
    {
        HideLayer(primaryBackgroundImage);
        HideLayer(secondaryBackgroundImage);
        activeImage = primaryBackgroundImage;
        inactiveImage = secondaryBackgroundImage;
    }

    private static bool HasVisibleSprite(Image image)
    {
        return image != null &&
               image.enabled &&
               image.sprite != null &&
               GetLayerAlpha(image) > 0f;
    }

    private static float GetLayerAlpha(Image image)
    {
        if (image == null)
        {
            return 0f;
        }

        return image.color.a;
    }

    private static void HideLayer(Image image)
    {
        if (image == null)
        {
            return;
        }

        ApplyLayerState(image, null, 0f);
    }

    /// <summary>
    /// RGB is reset to white. A null sprite disables the image and forces alpha 0 whatever alpha is
    /// passed.
    /// </summary>
    private static void ApplyLayerState(Image image, Sprite sprite, float alpha)
    {
        if (image == null)
        {
            return;
        }

        image.sprite = sprite;
        image.enabled = sprite != null;

        Color color = image.color;
        color.r = 1f;
        color.g = 1f;
        color.b = 1f;
        color.a = sprite != null ? Mathf.Clamp01(alpha) : 0f;
        image.color = color;
    }

    /// <summary>
    /// Layers without a sprite are left alone. A layer at alpha 0 is disabled so it is not drawn.
    /// </summary>
    private static void SetLayerAlpha(Image image, float alpha)
    {
        if (image == null || image.sprite == null)
        {
            return;
        }

        Color color = image.color;
        color.a = Mathf.Clamp01(alpha);
        image.color = color;
        image.enabled = color.a > 0f;
    }
}
