/*
 * Checks when the wheel opens and closes. Holding the power key longer than PowerHoldSeconds opens
 * it, while a short press uses the power. The tests also cover the SeparateKey and Both modes,
 * closing on leaving or dying, and dropping a hold on a world change. They check that icon pack
 * changes wait for the next opening, that teardown restores the radial, and that the game's own
 * radial keeps its behaviour.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Valheim.UI;
using Xunit;

namespace ForsakenPowerWheel.Tests;

public class WheelTests
{
    /// <summary>
    /// Counts literal matches; Regex.Escape keeps characters such as "." from acting as patterns.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void HoldingThePowerKeyOpensTheWheelAndAShortPressUsesThePower()
    {
        using Session session = new Session();
        session.Play(Session.Unlocked);
        // A 0.1 s press is under the 0.33 s default, so the power is used exactly once and the
        // wheel stays shut.
        string shortPress = session.Play("press GP\nwait 0.1\nrelease GP\nwait 0.5\nshow");
        Assert.Equal(1, Count(shortPress, "Used guardian power GP_Moder."));
        Assert.Contains("wheel: closed", shortPress);
        // A 0.4 s hold passes 0.33 s and opens the wheel, which stays open after release.
        Assert.Contains("wheel: open", session.Play("press GP\nwait 0.4\nshow\nrelease GP\nwait 1\nshow"));
        // With the wheel open, a short press closes it and uses no power.
        string closing = session.Play("press GP\nwait 0.1\nrelease GP\nwait 1\nshow");
        Assert.Contains("wheel: closed", closing);
        Assert.DoesNotContain("guardian power", closing);
    }

    [Fact]
    public void TheOpenWheelShowsTheUnlockedPowersAndHidesItsHints()
    {
        using Session session = new Session();
        session.Play(Session.Unlocked);
        string shown = session.Play(Session.Hold + "\nshow");
        Assert.Equal("I - - I - - -", Session.Slots(shown));
        Assert.Contains("slot 3: icon 64x64, highlighted", shown);
        // The trailing newline proves slot 0 has no hovered or highlighted suffix.
        Assert.Contains("slot 0: icon 64x64\n", shown);
        Assert.Contains("centre: icon 96x96", shown);
        Assert.Contains("hints: none", shown);
        // Escape closes the wheel and brings back the radial's usual hints.
        Assert.Contains("hints: kbInteract kbBack kbDrop kbDropMulti kbClose kbCloseTopLevel", session.Play("press Escape\nwait 0.1\nshow"));
    }

    [Fact]
    public void TheWheelKeyOpensTheWheelInSeparateKeyAndBothModes()
    {
        // In SeparateKey the GP press uses the power at once. F8 opens only while LeftControl is
        // also held, and since LeftControl is never released the next F8 closes.
        using (Session session = new Session("[Controls]\nOpenMode = SeparateKey\nWheelKey = F8 + LeftControl"))
        {
            session.Play("stone GP_Eikthyr\nwait 2.5");
            Assert.Contains("Used guardian power GP_Eikthyr.", session.Play("press GP"));
            Assert.Contains("wheel: closed", session.Play("release GP\npress F8\nrelease F8\nshow"));
            Assert.Contains("wheel: open", session.Play("press LeftControl\npress F8\nrelease F8\nshow"));
            Assert.Contains("wheel: closed", session.Play("press F8\nrelease F8\nwait 0.1\nshow"));
        }
        // An empty WheelKey leaves F8 with no effect.
        using (Session session = new Session("[Controls]\nOpenMode = SeparateKey\nWheelKey = "))
            Assert.Contains("wheel: closed", session.Play("press F8\nshow"));
        using (Session session = new Session("[Controls]\nOpenMode = Both"))
        {
            Assert.Contains("wheel: open", session.Play("press F8\nrelease F8\nshow"));
            // In Both mode F8 toggles the wheel shut, and holding the power key opens it again.
            Assert.Contains("wheel: open", session.Play("press F8\nrelease F8\nwait 0.1\n" + Session.Hold + "\nshow"));
        }
    }

    [Theory]
    [InlineData("press Escape")]
    [InlineData("console die")]
    [InlineData("press F5")]
    [InlineData("press Return")]
    public void TheWheelClosesWhenThePlayerLeavesItOrDies(string action)
    {
        using Session session = new Session();
        session.Play(Session.Hold);
        Assert.Contains("wheel: closed", session.Play(action + "\nwait 0.1\nshow"));
    }

    [Fact]
    public void AHoldIsDroppedWhenTheWorldOrThePlayerChanges()
    {
        using Session session = new Session();
        session.Play("stone GP_Eikthyr\nwait 2.5");
        // Changing world during the hold drops it, so the later release neither opens the wheel
        // nor uses the power.
        string shown = session.Play("press GP\nwait 0.1\nconsole world 1\nwait 0.5\nrelease GP\nwait 0.1\nshow");
        Assert.Contains("wheel: closed", shown);
        Assert.DoesNotContain("Used", shown);
    }

    [Fact]
    public void TheIconPackChangesIconsAndScaleWhenTheWheelNextOpens()
    {
        using Session session = new Session();
        session.Play(Session.Unlocked + "\n" + Session.Hold);
        // A hold time of 5 is reduced to 2 on reload, as the file check below shows.
        File.WriteAllText(Session.ConfigPath, File.ReadAllText(Session.ConfigPath)
            .Replace("IconPack = Rendered", "IconPack = Original").Replace("PowerHoldSeconds = 0.33", "PowerHoldSeconds = 5"));
        string before = session.Play("console forsakenpowerwheel reload\nshow");
        // Reloading does not touch the open wheel: it keeps scale 1 and the Rendered icons.
        Assert.Contains("wheel: open, scale 1, rotation 334.3", before);
        Assert.Contains("slot 0: icon 64x64", before);
        Assert.Contains("PowerHoldSeconds = 2", File.ReadAllText(Session.ConfigPath));
        // With 2 s now needed, 1.5 s leaves the wheel shut; 0.6 s more (2.1 s) opens it with the
        // Original scale 0.6 and trophies.
        Assert.Contains("wheel: closed", session.Play("press Escape\nrelease Escape\npress GP\nwait 1.5\nshow"));
        string after = session.Play("wait 0.6\nshow");
        Assert.Contains("wheel: open, scale 0.6", after);
        Assert.Contains("slot 0: TrophyEikthyr 64x64", after);
        Assert.Contains("centre: TrophyDragonQueen 96x96", after);
    }

    [Fact]
    public void TheTeardownClosesTheOpenWheelAndRestoresTheRadial()
    {
        // Not wrapped in using, so Dispose runs before the radial is inspected.
        Session session = new Session("[Appearance]\nIconPack = Original");
        session.Play(Session.Hold + "\nwait 0.1");
        session.Dispose();
        RadialBase radial = Hud.instance.m_radialMenu;
        // After teardown the radial is inactive, its rotation and scale are reset and the close
        // hint is shown again.
        Assert.False(radial.Active);
        Assert.Equal(Quaternion.identity, radial.transform.localRotation);
        Assert.Equal(Vector3.one, radial.transform.localScale);
        Assert.True(Hud.instance.m_radialHints.m_kbClose.activeSelf);
    }

    [Fact]
    public void TheGameOwnRadialKeepsItsHoverHintsLayoutAndPlaceMode()
    {
        using Session session = new Session();
        // The game's own radial hovers its own slot and keeps its hints.
        string native = session.Play("press Radial\npoint 0 200\nshow");
        Assert.Contains("slot 0: empty, hovered", native);
        Assert.Contains("hints: kbInteract", native);
        // The native segment size of 45 must stay unchanged.
        Assert.Equal(45f, AccessField<float>(Hud.instance.m_radialMenu, "m_segmentSize"));
        Player.m_localPlayer.m_placeMode = true;
        // In place mode the Radial press leaves the wheel closed, while holding the power key
        // still opens the power wheel.
        Assert.Contains("wheel: closed", session.Play("press Escape\nrelease Escape\nrelease Radial\npress Radial\nshow"));
        Assert.Contains("wheel: open", session.Play("release Radial\n" + Session.Hold + "\nshow"));
    }

    [Fact]
    public void BothSticksPressedHoldOpenTheWheelOnAnExtendedLayout()
    {
        using Session session = new Session();
        // On the extended layout, both sticks held 0.4 s open the wheel, while 0.1 s does not.
        ZInput.InputLayout = InputLayout.Extended;
        Assert.Contains("wheel: open", session.Play("press JoyLStick\npress JoyRStick\nwait 0.4\nshow"));
        Assert.Contains("wheel: closed", session.Play("release JoyLStick\nrelease JoyRStick\npress JoyLStick\npress JoyRStick\nwait 0.1\nshow"));
    }

    /// <summary>
    /// Reads a private field by reflection; the cast fails if T does not match the field's type.
    /// </summary>
    private static T AccessField<T>(object target, string name) => (T)HarmonyLib.AccessTools.Field(target.GetType(), name).GetValue(target);
}
