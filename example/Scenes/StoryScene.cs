/// <summary>The Story scene (composed by its own issue).</summary>
public static class StoryScene
{
    public static void Build()
    {
    }
}
