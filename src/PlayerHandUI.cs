using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one card view per card of the character's combat deck and rebuilds when the deck changes.
/// </summary>
public class PlayerHandUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Character _character;

    [Header("UI Elements")]
    [SerializeField] private CardUI _cardPrefab;
    [SerializeField] private Transform _container;

    private readonly List<CardUI> _cardViews = new List<CardUI>();

    private void Start()
    {
        if (_character == null || _cardPrefab == null)
        {
            Debug.LogError("[PlayerHandUI] Не назначен персонаж или префаб карты!");
            return;
        }

        _character.OnDeckChanged += Rebuild;
        Rebuild();
    }

    private void Rebuild()
    {
        foreach (CardUI view in _cardViews)
        {
            if (view != null)
            {
                // Hidden at once, since Destroy only takes effect at the end of the frame.
                view.gameObject.SetActive(false);
                Destroy(view.gameObject);
            }
        }
        _cardViews.Clear();

        foreach (PlayableCard card in _character.CombatDeck)
        {
            CardUI view = Instantiate(_cardPrefab, _container, false);
            view.Setup(card, _character);
            _cardViews.Add(view);
        }
    }

    private void OnDestroy()
    {
        if (_character != null)
        {
            _character.OnDeckChanged -= Rebuild;
        }
    }
}
