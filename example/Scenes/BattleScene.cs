/// <summary>The Battle scene (composed by its own issue).</summary>
public static class BattleScene
{
    public static void Build()
    {
    }
}
