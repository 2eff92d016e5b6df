/*
 * Drives a Session through newline-separated script commands (point, stick, press, release, wait,
 * show, console) and checks the text that Play returns, to test how the wheel turns a pointed slot
 * into the guardian power. Each test builds a fresh Session with Open and disposes it through
 * using, so no state carries into the next test. Confirming a slot first plays the stone effects
 * and only sets the power once they end. That is why the tests check the state right after the
 * click and again after "wait 2.5".
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ForsakenPowerWheel.Tests;

public class ChoiceTests
{
    /// <summary>Eikthyr and Moder unlocked, Moder current, the stones' effects over, the wheel open
    /// with the trophy icons. On screen slot 0 sits at 26°, slot 1 at 77° and slot 3 at 180°.</summary>
    private static Session Open()
    {
        // The Original icon pack makes slots report trophy names such as TrophyEikthyr rather than
        // the generic "icon" that the Rendered pack shows.
        Session session = new Session("[Appearance]\nIconPack = Original");
        // The "wait 2" lets the stone effects of the unlock script finish before Hold opens the
        // wheel, so every test starts with "effects: 0".
        session.Play(Session.Unlocked + "\nwait 2\n" + Session.Hold);
        return session;
    }

    /// <summary>
    /// A full left-button click, joined to other scripts with a newline on either side.
    /// </summary>
    private const string Click = "press Mouse0\nrelease Mouse0";

    [Fact]
    public void ConfirmingAPointedPowerPlaysTheStoneEffectsThenMakesItThePower()
    {
        using Session session = Open();
        // Point (80, 170) lies about 25° clockwise from straight up (atan 80/170), inside slot 0
        // at 26°, so Eikthyr is hovered and also shown large in the centre.
        string pointed = session.Play("point 80 170\nshow");
        Assert.Contains("slot 0: TrophyEikthyr 64x64, hovered", pointed);
        Assert.Contains("centre: TrophyEikthyr 96x96", pointed);
        // Right after the click the wheel is closed and two effects run, but the power is still
        // GP_Moder; the change is only reported after 2.5 s.
        string chosen = session.Play(Click + "\nshow");
        Assert.Contains("wheel: closed", chosen);
        Assert.Contains("effects: 2", chosen);
        Assert.Contains("power: GP_Moder", chosen);
        Assert.Contains("Guardian power set to GP_Eikthyr.", session.Play("wait 2.5"));
        // On reopening, slot 0 is highlighted as the current power instead of slot 3.
        Assert.Contains("slot 0: TrophyEikthyr 64x64, highlighted", session.Play(Session.Hold + "\nshow"));
    }

    [Fact]
    public void ALockedSlotIsNeverHoveredAndTheCentreClosesKeepingThePower()
    {
        using Session session = Open();
        // Point (195, 45) is about 77° from straight up, slot 1, which is locked, so nothing is
        // hovered and the click changes nothing.
        string locked = session.Play("point 195 45\n" + Click + "\nshow");
        Assert.Contains("hovered: none", locked);
        Assert.Contains("wheel: open", locked);
        Assert.Contains("effects: 0", locked);
        // Point (5, 5) is inside the centre, so the click closes the wheel with no effects and no
        // power change.
        string centre = session.Play("point 5 5\n" + Click + "\nwait 2.5\nshow");
        Assert.Contains("wheel: closed", centre);
        Assert.Contains("effects: 0", centre);
        Assert.Contains("power: GP_Moder", centre);
    }

    [Fact]
    public void TheGamepadStickHoversAndItsConfirmButtonChooses()
    {
        using Session session = Open();
        // Stick (0.4, 0.9) points about 24° clockwise from up, the same slot 0 as the mouse test.
        Assert.Contains("slot 0: TrophyEikthyr 64x64, hovered", session.Play("stick 0.4 0.9\nshow"));
        Assert.Contains("Guardian power set to GP_Eikthyr.", session.Play("press JoyButtonA\nrelease JoyButtonA\nwait 2.5"));
    }

    [Fact]
    public void PicksQueueUpBlockTheShortPressAndDieWithThePlayer()
    {
        using (Session session = Open())
        {
            // Eikthyr is picked, a short GP press during its effects must not use a power, then
            // the wheel reopens and (0, -200), 180° for slot 3 (Moder), is picked behind it.
            string queued = session.Play("point 80 170\n" + Click + "\nwait 0.3\npress GP\nwait 0.1\nrelease GP\nwait 0.3\n" +
                                         Session.Hold + "\nshow\npoint 0 -200\n" + Click + "\nwait 2.5\nshow");
            Assert.Contains("slot 0: TrophyEikthyr 64x64, highlighted", queued);
            Assert.DoesNotContain("Used", queued);
            // Queued picks apply in order: Eikthyr's message comes before Moder's.
            Assert.True(queued.IndexOf("set to GP_Eikthyr") < queued.IndexOf("set to GP_Moder"));
            // Carriage returns are stripped so EndsWith sees the last show line whatever the line
            // ending.
            Assert.EndsWith("power: GP_Moder\n", queued.Replace("\r", ""));
        }
        using (Session session = Open())
        {
            // Dying while the effects play cancels the pending pick, so the power never changes.
            string died = session.Play("point 80 170\n" + Click + "\nconsole die\nwait 2.5\nshow");
            Assert.DoesNotContain("set to GP_Eikthyr", died);
            Assert.Contains("effects: 0", died);
        }
    }

    [Fact]
    public void TheTopFoldsToTheFirstSlotTheCurrentPowerClosesAndFailedEffectsChooseNothing()
    {
        using (Session session = Open())
        {
            // Point (17, 200) is about 5° right of straight up and still selects slot 0.
            Assert.Contains("slot 0: TrophyEikthyr 64x64, hovered", session.Play("point 17 200\nshow"));
            Assert.Contains("set to GP_Eikthyr", session.Play(Click + "\nwait 2.5"));
        }
        using (Session session = Open())
        {
            // Slot 3 at 180° is already the current power, so confirming it just closes the wheel.
            string current = session.Play("point 0 -200\n" + Click + "\nwait 2.5\nshow");
            Assert.Contains("wheel: closed", current);
            Assert.Contains("effects: 0", current);
            Assert.DoesNotContain("set to", current);
        }
        using (Session session = Open())
        {
            // Single throws unless exactly one stand carries GP_Eikthyr; nulling its first effect
            // prefab makes the effects fail to start.
            ItemStand stone = Resources.FindObjectsOfTypeAll<ItemStand>().Single(stand => stand.m_guardianPower.name == "GP_Eikthyr");
            stone.m_activatePowerEffectsPlayer.m_effectPrefabs[0].m_prefab = null;
            string failed = session.Play("point 80 170\n" + Click + "\nwait 2.5\nshow");
            // On failure the wheel stays open, no effects run and the power is kept.
            Assert.Contains("Could not start power selection", failed);
            Assert.Contains("wheel: open", failed);
            Assert.Contains("effects: 0", failed);
            Assert.Contains("power: GP_Moder", failed);
        }
    }
}
