/*
 * Starts a fade-in from the shared FadeScreen instance when the scene starts.
 */
using UnityEngine;

public class GameplaySceneController : MonoBehaviour
{
    private FadeScreen _fadeScreen;

    private void Start()
    {
        _fadeScreen = FadeScreen.Instance;

        StartCoroutine(_fadeScreen.FadeIn());
    }
}
