using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen fade over a CanvasGroup. Starts black; FadeIn clears it, FadeOut blackens it.
/// A newer fade takes over from one still running.
/// </summary>
public class FadeScreen : BaseManager<FadeScreen>
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _fadeDuration = 1f;

    private int _fadeVersion;

    protected override void Setup()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        // The screen starts black and blocks input until the first scene fades in.
        _canvasGroup.alpha = 1f;
        _canvasGroup.blocksRaycasts = true;
    }

    public IEnumerator FadeIn()
    {
        int version = ++_fadeVersion;

        yield return Fade(0f, version);

        if (version == _fadeVersion)
        {
            _canvasGroup.blocksRaycasts = false;
        }
    }

    public IEnumerator FadeOut()
    {
        int version = ++_fadeVersion;
        _canvasGroup.blocksRaycasts = true;

        yield return Fade(1f, version);
    }

    private IEnumerator Fade(float targetAlpha, int version)
    {
        float startAlpha = _canvasGroup.alpha;
        float time = 0f;

        while (time < _fadeDuration)
        {
            // Another fade has started since; it owns the alpha now.
            if (version != _fadeVersion)
                yield break;

            time += Time.deltaTime;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / _fadeDuration);
            yield return null;
        }

        if (version == _fadeVersion)
        {
            _canvasGroup.alpha = targetAlpha;
        }
    }
}
