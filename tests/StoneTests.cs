/*
 * Checks that using a boss stone sets the guardian power and records it as unlocked for the
 * current world only. The record goes into the player's custom data under Key plus the world
 * number, holding the unlocked names joined by semicolons. Powers the wheel does not know are set
 * but never recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ForsakenPowerWheel.Tests;

public class StoneTests
{
    /// <summary>
    /// The world number is appended to this prefix, as in Key + "1".
    /// </summary>
    private const string Key = "caldevio.forsakenpowerwheel.selectedAtStone.v1.";

    [Fact]
    public void BossStonesGiveThePowerAndUnlockItInThisWorld()
    {
        using Session session = new Session();
        Assert.Contains("power: GP_Eikthyr", session.Play("stone GP_Eikthyr\nwait 2.5\nshow"));
        Assert.Contains("power: GP_Moder", session.Play("stone GP_Moder\nwait 2.5\nshow"));
        Assert.Equal("GP_Eikthyr;GP_Moder", Player.m_localPlayer.m_customData[Key + "1"]);
        // Slots marks the unlocked slots 0 (Eikthyr) and 3 (Moder) with I.
        Assert.Equal("I - - I - - -", Session.Slots(session.Play(Session.Hold + "\nshow")));
        // World 2 has no record of its own, so none of its slots is unlocked.
        Assert.Equal("- - - - - - -", Session.Slots(session.Play("press Escape\nrelease Escape\nconsole world 2\n" + Session.Hold + "\nshow")));
    }

    [Fact]
    public void UnlocksKeepCatalogOrderOneEntryPerWorldAndLeaveUnknownPowersOut()
    {
        using Session session = new Session();
        // Fader then TheElder are used in world 1, Queen in world 7.
        session.Play("stone GP_Fader\nstone GP_TheElder\nwait 2.5\nconsole world 7\nstone GP_Queen\nwait 2.5");
        // A stand outside the catalog still sets its power but adds no entry.
        ItemStand stand = new GameObject("OtherStone").AddComponent<ItemStand>();
        stand.m_guardianPower = new StatusEffect { name = "GP_Unknown" };
        stand.UseStone(Player.m_localPlayer);
        session.Play("wait 2.5");
        Assert.Equal("GP_Unknown", Player.m_localPlayer.GetGuardianPowerName());
        Assert.Equal(new[] { Key + "1", Key + "7" }, Player.m_localPlayer.m_customData.Keys.OrderBy(key => key));
        // TheElder is stored before Fader although Fader was used first, so entries follow catalog
        // order rather than use order.
        Assert.Equal("GP_TheElder;GP_Fader", Player.m_localPlayer.m_customData[Key + "1"]);
        Assert.Equal("GP_Queen", Player.m_localPlayer.m_customData[Key + "7"]);
    }
}
