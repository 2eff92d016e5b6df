/*
 * Holds the fixed list of seven boss powers the wheel can offer and tracks which ones the local
 * player has taken from a boss stone in each world. That record lives in the player's custom data
 * under a key ending in the world UID, as a semicolon-separated list of ids. StonePowerPatch adds
 * to it, and PowerSelection checks it before any change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;

namespace ForsakenPowerWheel;

internal static class PowerCatalog
{
    private static readonly PowerDefinition[] _powers =
    [
        new("GP_Eikthyr"),
        new("GP_TheElder"),
        new("GP_Bonemass"),
        new("GP_Moder"),
        new("GP_Yagluth"),
        new("GP_Queen"),
        new("GP_Fader")
    ];
    private const string _discoveryPrefix = "caldevio.forsakenpowerwheel.selectedAtStone.v1.";
    internal static IReadOnlyList<PowerDefinition> Powers => _powers;

    internal static PowerDefinition GetPower(string powerId)
    {
        // Returns null for an id that is not in the catalog.
        return _powers.FirstOrDefault(power => power.Id == powerId);
    }

    internal static bool IsUnlocked(Player player, string powerId)
    {
        return GetDiscoveredPowers(player).Contains(powerId);
    }

    internal static bool ContainsPower(string powerId)
    {
        return _powers.Any(power => power.Id == powerId);
    }

    internal static void RememberPower(Player player, string powerId)
    {
        HashSet<string> discovered = GetDiscoveredPowers(player);
        // Rewriting only when Add succeeds skips duplicates. Rebuilding from _powers keeps catalog
        // order whatever the discovery order: taking Moder and then Eikthyr stores
        // GP_Eikthyr;GP_Moder.
        if (discovered.Add(powerId))
        {
            player.m_customData[DiscoveryKey] = string.Join(
                ";",
                _powers.Where(power => discovered.Contains(power.Id)).Select(power => power.Id));
        }
    }

    /// <summary>
    /// Needs ZNet.instance; StonePowerPatch and PowerSelection.Begin check it before reaching this.
    /// </summary>
    private static string DiscoveryKey =>
        _discoveryPrefix + ZNet.instance.GetWorldUID().ToString(CultureInfo.InvariantCulture);

    private static HashSet<string> GetDiscoveredPowers(Player player)
    {
        // A new set is built on every call, so RememberPower can add to it without touching the
        // stored string.
        return player.m_customData.TryGetValue(DiscoveryKey, out string value)
            ? new HashSet<string>(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);
    }
}

/// <summary>
/// A boss stone gives the local player its power in DelayedPowerActivation. A power in the catalog
/// is then unlocked in this world, and an open wheel shows it.
/// </summary>
[HarmonyPatch(typeof(ItemStand), "DelayedPowerActivation")]
internal static class StonePowerPatch
{
    private static void Postfix(ItemStand __instance)
    {
        Player player = Player.m_localPlayer;
        string powerId = __instance.m_guardianPower ? __instance.m_guardianPower.name : null;
        // ContainsPower also rejects the null id of a stand without a power.
        if (!player || !ZNet.instance || !PowerCatalog.ContainsPower(powerId))
            return;
        PowerCatalog.RememberPower(player, powerId);
        Plugin.Runtime?.Controller.RefreshUnlockedPowers();
    }
}
