/*
 * Quits the application when Escape is pressed; the flag blocks repeated quit calls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loss : MonoBehaviour
{
    private bool _isQuit;

    void Update()
    {
        if (_isQuit) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            _isQuit = true;
            Application.Quit();
        }
    }
}
