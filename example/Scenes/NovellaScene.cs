/// <summary>The Novella scene (composed by its own issue).</summary>
public static class NovellaScene
{
    public static void Build()
    {
    }
}
