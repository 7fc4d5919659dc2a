/// <summary>The Loading scene (composed by its own issue).</summary>
public static class LoadingScene
{
    public static void Build()
    {
    }
}
