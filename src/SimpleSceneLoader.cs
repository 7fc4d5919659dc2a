/*
 * Starts an asynchronous load of the named scene, replacing the currently loaded scenes.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class SimpleSceneLoader : MonoBehaviour
{
    public void LoadSceneAsync(string sceneName)
    {
        SceneManager.LoadSceneAsync(sceneName);
    }
}
