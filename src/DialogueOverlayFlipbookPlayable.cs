/*
 * Plays a timed sprite sequence on one UI Image as a dialogue overlay, optionally restarting an
 * Animator state alongside it. The Image's starting color and sprite are captured once and reused.
 * Preparation shows the time-zero sprite in that color, and the playback loop picks a sprite from
 * elapsed time each frame. Stop and cleanup both hide the image at zero alpha and disable the
 * Animator. Playback length is the largest of the fallback duration, the clip length and the last
 * keyframe time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Playable для flipbook overlay.
/// Воспроизводит sprite-кейфреймы на одном Image.
/// </summary>
[DisallowMultipleComponent]
public class DialogueOverlayFlipbookPlayable : DialogueOverlayPlayable
{
    /// <summary>
    /// Keys are read in array order and assumed to ascend in time; the last element also sets the
    /// minimum duration.
    /// </summary>
    [Serializable]
    private struct SpriteKeyframe
    {
        public float time;
        public Sprite sprite;
    }

    [SerializeField] private Image overlayImage;
    [SerializeField] private Animator overlayAnimator;
    [SerializeField] private AnimationClip animationClip;
    [SerializeField] private float fallbackDuration;
    [SerializeField] private string playbackStateName = "Playback";
    [SerializeField] private SpriteKeyframe[] spriteKeys = Array.Empty<SpriteKeyframe>();
    [SerializeField] private bool clearSpriteOnCleanup = true;

    private int playbackStateHash;
    /// <summary>
    /// Set after the first capture so later calls cannot overwrite the defaults. Without it, a
    /// capture after HideVisuals would record the zero-alpha color.
    /// </summary>
    private bool hasCapturedDefaults;
    private Color defaultColor;
    private Sprite defaultSprite;

    private void Awake()
    {
        SyncReferences();
        CaptureDefaults();
        // New instances start hidden until PrepareForPlayback shows them.
        HideVisuals();
    }

    private void OnValidate()
    {
        SyncReferences();
        CaptureDefaults();
    }

    protected override void PrepareForPlayback()
    {
        SyncReferences();
        CaptureDefaults();

        if (overlayImage == null)
        {
            return;
        }

        var activeColor = defaultColor;
        activeColor.a = defaultColor.a;
        overlayImage.color = activeColor;

        overlayImage.sprite = ResolveSpriteAtTime(0f);
        // With no sprite for time zero, the Image stays disabled.
        overlayImage.enabled = overlayImage.sprite != null;

        if (overlayAnimator == null)
        {
            return;
        }

        overlayAnimator.enabled = true;
        // Rebind resets the Animator, Play starts the state on layer 0 at normalized time 0, and
        // Update(0) applies that pose now instead of on the next frame.
        overlayAnimator.Rebind();
        overlayAnimator.Play(playbackStateHash, 0, 0f);
        overlayAnimator.Update(0f);
    }

    protected override IEnumerator RunPlayback()
    {
        if (overlayImage == null)
        {
            Debug.LogWarning($"[{nameof(DialogueOverlayFlipbookPlayable)}] Не назначен overlayImage на '{name}'.", this);
            yield break;
        }

        var duration = GetDuration();
        // A zero duration shows the first sprite and finishes in the same frame.
        if (duration <= 0f)
        {
            ApplySpriteAtTime(0f);
            yield break;
        }

        var elapsed = 0f;
        // The sprite is applied before elapsed advances. A stop request ends the loop at the next
        // frame.
        while (elapsed < duration && !IsStopRequested)
        {
            ApplySpriteAtTime(elapsed);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The final frame is skipped after a stop, so the image stays hidden by OnStopRequested.
        if (!IsStopRequested)
        {
            ApplySpriteAtTime(duration);
        }
    }

    protected override void OnStopRequested()
    {
        HideVisuals();
    }

    protected override void CleanupAfterPlayback()
    {
        HideVisuals();
    }

    private void ApplySpriteAtTime(float time)
    {
        if (overlayImage == null)
        {
            return;
        }

        var sprite = ResolveSpriteAtTime(time);
        overlayImage.sprite = sprite;
        overlayImage.enabled = sprite != null;
    }

    /// <summary>
    /// Example with keys (0,A), (0.5,B), (1,C): time 0.2 gives A, 0.7 gives B, 1.0 gives C. Key 0's
    /// sprite covers every time before key 1, even before key 0's own time.
    /// </summary>
    private Sprite ResolveSpriteAtTime(float time)
    {
        var resolvedSprite = defaultSprite;

        if (spriteKeys.Length == 0)
        {
            return resolvedSprite;
        }

        resolvedSprite = spriteKeys[0].sprite;

        for (var i = 1; i < spriteKeys.Length; i++)
        {
            if (time < spriteKeys[i].time)
            {
                break;
            }

            resolvedSprite = spriteKeys[i].sprite;
        }

        return resolvedSprite;
    }

    private float GetDuration()
    {
        // A negative fallback is clamped to zero before comparing.
        var duration = Mathf.Max(0f, fallbackDuration);

        if (animationClip != null)
        {
            duration = Mathf.Max(duration, animationClip.length);
        }

        if (spriteKeys.Length > 0)
        {
            duration = Mathf.Max(duration, spriteKeys[spriteKeys.Length - 1].time);
        }

        return duration;
    }

    private void HideVisuals()
    {
        if (overlayAnimator != null)
        {
            overlayAnimator.enabled = false;
        }

        if (overlayImage == null)
        {
            return;
        }

        CaptureDefaults();

        var hiddenColor = defaultColor;
        hiddenColor.a = 0f;
        overlayImage.color = hiddenColor;
        overlayImage.enabled = false;

        // Either leaves the Image empty or restores the sprite captured at startup.
        if (clearSpriteOnCleanup)
        {
            overlayImage.sprite = null;
        }
        else
        {
            overlayImage.sprite = defaultSprite;
        }
    }

    private void SyncReferences()
    {
        if (overlayImage == null)
        {
            overlayImage = GetComponent<Image>();
        }

        if (overlayAnimator == null)
        {
            overlayAnimator = GetComponent<Animator>();
        }

        // Recomputed on every sync so a renamed state takes effect.
        playbackStateHash = Animator.StringToHash(playbackStateName);
    }

    private void CaptureDefaults()
    {
        if (overlayImage == null || hasCapturedDefaults)
        {
            return;
        }

        defaultColor = overlayImage.color;
        defaultSprite = overlayImage.sprite;
        hasCapturedDefaults = true;
    }
}
