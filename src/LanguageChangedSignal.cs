/// <summary>
/// Immutable message carrying one language value, set only by its constructor.
/// </summary>
public class LanguageChangedSignal
{
    public string Language { get; }

    public LanguageChangedSignal(string language)
    {
        Language = language;
    }
}
