/*
 * Initialises the assigned global managers in a fixed order on Awake. In the bootstrap scene it
 * then loads the next scene in the background, holding activation until loading reaches 0.9
 * progress and a set delay has passed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    [Space]
    [SerializeField] private bool _isBootstrapScene = true;
    [SerializeField] private float _delayAtMaxProgress = 1.0f;
    [SerializeField] private SaveSettingsManager _saveSettingsManager;
    [SerializeField] private GameManager _gameManager;
    [SerializeField] private FadeScreen _fadeScreen;
    [SerializeField] private AudioManager _audioManager;
    [SerializeField] private LanguageManager _languageManager;

    [SerializeField] private string _nextSceneName;

    private const float _maxProgress = 0.9f;

    private void Awake()
    {
        // Settings are initialised first; AudioManager's Setup reads SaveSettingsManager.Instance
        // for saved volumes.
        if (_saveSettingsManager != null)
        {
            _saveSettingsManager.Init();
        }

        if (_gameManager != null)
        {
            _gameManager.Init();
        }

        if (_fadeScreen != null)
        {
            _fadeScreen.Init();
        }

        if (_audioManager != null)
        {
            _audioManager.Init();
        }

        if (_languageManager != null)
        {
            _languageManager.Init();
        }
    }

    private void Start()
    {
        if (_isBootstrapScene)
            StartCoroutine(LoadingScene());
    }

    private IEnumerator LoadingScene()
    {
        yield return new WaitForSeconds(0.5f);

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(_nextSceneName);
        // With activation off, Unity stops progress at 0.9 and isDone stays false. The first loop
        // therefore exits on the progress check, and the scene switches only after the delay.
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone && asyncLoad.progress < _maxProgress)
        {
            yield return null;
        }

        yield return new WaitForSeconds(_delayAtMaxProgress);

        asyncLoad.allowSceneActivation = true;

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

}
