/// <summary>
/// Game events a tutorial action can name; None is the first and default value.
/// </summary>
public enum TutorialAction
{
    None,
    PlayerTurnStart,
    EnemyTurnStart,
    TurnEnd,
    EndTurnButton,
    CardPlayed
}
