/*
 * A single die whose face count is the numeric value of its DiceType.
 */
using UnityEngine;

[System.Serializable]
public struct Dice
{
    [SerializeField] private DiceType _type;

    public DiceType Type => _type;

    public Dice(DiceType type)
    {
        _type = type;
    }

    public int Roll()
    {
        // The upper bound is exclusive, so a type valued 6 rolls 1 to 6 and GetRange returns
        // "1-6".
        return UnityEngine.Random.Range(1, (int)_type + 1);
    }

    public string GetRange()
    {
        return $"1-{(int)_type}";
    }

    public override string ToString()
    {
        return "1" + _type.ToString().ToLower();
    }
}
