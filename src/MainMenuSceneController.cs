/*
 * Starts the main menu music and a fade-in when the scene starts, using the shared audio and fade
 * managers.
 */
using UnityEngine;

public class MainMenuSceneController : MonoBehaviour
{
    private FadeScreen _fadeScreen;

    private AudioManager _audioManager;

    private void Awake()
    {
        _fadeScreen = FadeScreen.Instance;
        _audioManager = AudioManager.Instance;
    }

    private void Start()
    {
        _audioManager.PlayMusic("music_MainMenuTheme_2");
        StartCoroutine(_fadeScreen.FadeIn());
    }
}
