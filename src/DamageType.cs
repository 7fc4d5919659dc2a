/// <summary>
/// Three kinds of damage: Physical, Magic and Pure.
/// </summary>
public enum DamageType
{
    Physical,
    Magic,
    Pure
}
