/*
 * One catalog power, resolved lazily against the game's loaded data. It exposes its status effect
 * by hashed id and the item stand that grants it, which is cached once found. Its icon comes from
 * that stand's first trophy, or else from the status effect.
 */
using System.Linq;
using UnityEngine;

namespace ForsakenPowerWheel;

internal sealed class PowerDefinition
{
    private ItemStand _itemStand;

    internal PowerDefinition(string id)
    {
        Id = id;
    }

    internal string Id { get; }

    internal StatusEffect StatusEffect => ObjectDB.instance.GetStatusEffect(Id.GetStableHashCode());

    internal ItemStand ItemStand
    {
        get
        {
            if (!_itemStand)
            {
                // FindObjectsOfTypeAll also returns inactive objects and loaded prefabs. A failed
                // search is not cached, so it repeats on the next access.
                _itemStand = Resources.FindObjectsOfTypeAll<ItemStand>()
                    .FirstOrDefault(stand => stand.m_guardianPower && stand.m_guardianPower.name == Id);
            }
            return _itemStand;
        }
    }

    internal Sprite TrophyIcon
    {
        get
        {
            ItemStand itemStand = ItemStand;
            ItemDrop trophy = itemStand ? itemStand.m_supportedItems.FirstOrDefault(item => item) : null;
            if (trophy)
                return trophy.m_itemData.GetIcon();
            return StatusEffect?.m_icon;
        }
    }
}
