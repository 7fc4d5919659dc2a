/*
 * Item asset type that adds nothing to Item and is created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewEffectItem", menuName = "NameGameRPG/Items/Effect Item")]
public class EffectItem : Item
{

}
