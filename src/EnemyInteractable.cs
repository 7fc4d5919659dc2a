using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Sits on an enemy; a left click makes it the target for the player's cards.
/// </summary>
public class EnemyInteractable : MonoBehaviour, IPointerClickHandler
{
    public static EnemyInteractable CurrentSelected { get; private set; }

    public Character CharacterData { get; private set; }

    private void Awake()
    {
        CharacterData = GetComponent<Character>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        CurrentSelected = this;

        string enemyName = CharacterData != null ? CharacterData.CharacterName : name;
        Debug.Log($"[EnemyInteractable] Выбран враг: {enemyName}");
    }

    private void OnDestroy()
    {
        if (CurrentSelected == this)
            CurrentSelected = null;
    }
}
