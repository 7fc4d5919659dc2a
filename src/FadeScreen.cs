using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen fade over a CanvasGroup. Starts black; FadeIn clears it, FadeOut blackens it.
/// </summary>
public class FadeScreen : BaseManager<FadeScreen>
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _fadeDuration = 1f;

    protected override void Setup()
    {
        // The screen starts black and blocks input until the first scene fades in.
        _canvasGroup.alpha = 1f;
        _canvasGroup.blocksRaycasts = true;
    }

    public IEnumerator FadeIn()
    {
        yield return Fade(0f);
        _canvasGroup.blocksRaycasts = false;
    }

    public IEnumerator FadeOut()
    {
        _canvasGroup.blocksRaycasts = true;
        yield return Fade(1f);
    }

    private IEnumerator Fade(float targetAlpha)
    {
        float startAlpha = _canvasGroup.alpha;
        float time = 0f;

        while (time < _fadeDuration)
        {
            time += Time.deltaTime;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / _fadeDuration);
            yield return null;
        }

        _canvasGroup.alpha = targetAlpha;
    }
}
