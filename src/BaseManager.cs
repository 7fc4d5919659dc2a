/*
 * Gives each manager subclass one instance that persists across scene loads. The first Init call
 * claims it and runs Setup once; any later instance destroys its own object.
 */
using UnityEngine;

public abstract class BaseManager<T> : MonoBehaviour where T : BaseManager<T>
{
    public static T Instance { get; private set; }

    private bool _isInit = false;

    public void Init()
    {
        if (_isInit)
            return;

        _isInit = true;

        if (Instance == null)
        {
            Instance = this as T;
            DontDestroyOnLoad(this.gameObject);

            Setup();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    protected virtual void Setup() { }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
