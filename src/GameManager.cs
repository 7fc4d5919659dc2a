using UnityEngine;

/// <summary>
/// Persistent game manager; owns the EventBus that carries game-wide signals.
/// </summary>
public class GameManager : BaseManager<GameManager>
{
    public EventBus EventBus { get; private set; }

    protected override void Setup()
    {
        EventBus = new EventBus();
    }
}
