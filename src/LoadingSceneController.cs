/*
 * Runs the loading screen. It stops the music, fades in and starts loading the next scene in the
 * background with activation held back. A slider fills over a fixed time regardless of real load
 * progress. Once the slider is full it waits until the load reaches the held state, pauses half a
 * second and fades out; only then does it let the new scene activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneController : MonoBehaviour
{
    private FadeScreen _fadeScreen;
    [SerializeField] private string _nextSceneName;
    [SerializeField] private Slider _loadingSlider;
    [SerializeField] private float _loadingTime = 2f;

    private AudioManager _audioManager;

    private void Awake()
    {
        _fadeScreen = FadeScreen.Instance;
        _audioManager = AudioManager.Instance;
    }

    private void Start()
    {
        _audioManager.StopMusic();
        _loadingSlider.value = 0;
        StartCoroutine(LoadingScene());
    }

    /// <summary>
    /// Корутина управляет анимацией загрузки: fade in, плавное заполнение слайдера, ожидание полной загрузки сцены и плавное затемнение перед активацией следующей сцены.
    /// </summary>
    private IEnumerator LoadingScene()
    {
        yield return _fadeScreen.FadeIn();

        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(_nextSceneName);
        asyncOperation.allowSceneActivation = false;

        float timer = 0f;
        while (timer < _loadingTime)
        {
            timer += Time.deltaTime;
            _loadingSlider.value = Mathf.Clamp01(timer / _loadingTime);
            yield return null;
        }

        // While activation is disabled, Unity stops progress at 0.9 and isDone stays false, so 0.9
        // marks the scene as ready.
        while (!asyncOperation.isDone && asyncOperation.progress < 0.9f)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);
        yield return _fadeScreen.FadeOut();
        asyncOperation.allowSceneActivation = true;
    }
}
