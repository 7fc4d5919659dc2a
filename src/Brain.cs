/*
 * Base for turn logic; BattleManager runs ExecuteTurn as a coroutine.
 */
using UnityEngine;

public abstract class Brain : MonoBehaviour
{
    public abstract System.Collections.IEnumerator ExecuteTurn(Character owner, BattleManager battle);
}
