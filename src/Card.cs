/*
 * Base ScriptableObject for cards, holding a name, description and icon set in the inspector and
 * exposed read-only.
 */
using UnityEngine;

public abstract class Card : ScriptableObject
{
    [Header("Card Settings")]
    [SerializeField] protected string _cardName;
    [SerializeField][TextArea(3, 5)] protected string _cardDescription;
    [SerializeField] protected Sprite _cardIcon;

    public string CardName => _cardName;
    public string CardDescription => _cardDescription;
    public Sprite CardIcon => _cardIcon;
}
