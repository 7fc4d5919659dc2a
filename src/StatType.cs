/// <summary>
/// Six stats a character value can be keyed by, from Health to MagicResist.
/// </summary>
public enum StatType
{
    Health,
    Energy,
    Strength,
    Dexterity,
    PhysicalResist,
    MagicResist
}
