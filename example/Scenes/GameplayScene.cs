/// <summary>The Gameplay scene (composed by its own issue).</summary>
public static class GameplayScene
{
    public static void Build()
    {
    }
}
