/*
 * Drives a Drilling with a rifle barrel and a shotgun chamber through Host's rig. Switching
 * between Rifle and Shotgun changes the round type, the muzzle and the sight and switch poses.
 * Opening the action cocks the shotgun hammer and makes the shotgun chamber accessible, then
 * ejects from it past a limit. The trigger fires and resets at different pulls. Other tests check
 * the mode saved in the flag dictionary, listing and reloading chambered rounds, and how hovered
 * rounds narrow the chambers accepted.
 */
using System.Collections.Generic;
using System.Linq;
using FistVR;
using GarlaTro.DrillingRifle;
using UnityEngine;
using Xunit;

public class DrillingTests : Scene
{
    private readonly Rig<Drilling> rig = Host.BuildDrilling(null);
    private Drilling Gun { get { return rig.Gun; } }

    private void Press(float y)
    {
        // One frame with the touchpad pressed at the given height; -0.5 counts as low on the pad
        // and 0.5 as high.
        Host.Frame(rig.Hand, new HandInput { TouchpadDown = true, TouchpadAxes = new Vector2(0f, y) });
    }

    // Opens the action, which cocks the shotgun hammer, loads the shell if any, closes it and
    // switches to Shotgun.
    private void LoadAndSwitch(FVRFireArmRound shell)
    {
        rig.Move(30f, 0f);
        if (shell != null) Gun.ShotgunChamber.SetRound(shell);
        rig.Move(0f, 0f);
        Press(-0.5f);
        // Clearing the log leaves only what the test's own trigger pulls write.
        Log.Clear();
    }

    [Fact]
    public void ATouchpadPressLowOnThePadOrAXTogglesTheMode()
    {
        Application.RunFrame(0.02f);
        // A low press switches to Shotgun: the sight turns to 90 degrees about x, the switch moves
        // 0.01 along z, and the round type and muzzle follow the mode.
        Press(-0.5f);
        Assert.Equal(Drilling.FireMode.Shotgun, Gun.CurrentMode);
        Assert.Equal(new Vector3(90f, 0f, 0f), Gun.RifleSight.localEulerAngles);
        Assert.Equal(new Vector3(0f, 0f, 0.01f), Gun.SwitchTransform.localPosition);
        Assert.Equal(Host.ShotgunType, Gun.RoundType);
        Assert.Same(Gun.ShotgunMuzzle, Gun.GetMuzzle());
        Assert.Contains("Drilling sound FireSelector", Log);

        // A high press does not toggle.
        Press(0.5f);
        Assert.Equal(Drilling.FireMode.Shotgun, Gun.CurrentMode);

        // In streamlined mode the AX button toggles back to Rifle.
        rig.Hand.IsInStreamlinedMode = true;
        Host.Frame(rig.Hand, new HandInput { AXButtonDown = true });
        Assert.Equal(Drilling.FireMode.Rifle, Gun.CurrentMode);
        Assert.Equal(Host.RifleType, Gun.RoundType);
        Assert.Same(Gun.MuzzlePos, Gun.GetMuzzle());
    }

    [Fact]
    public void AReleasedAndPulledTriggerDropsTheCockedHammerAndFiresTheShell()
    {
        LoadAndSwitch(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, false));
        // Holding the trigger at 1 in this first frame fires nothing; a release and pull through
        // Host.Pull is needed.
        Host.Frame(rig.Hand, new HandInput { TriggerFloat = 1f });
        Assert.Empty(Log);

        // A pull to 0.9 drops the hammer, and the log lists the firing steps in order, with recoil
        // counted as foregrip only.
        Host.Pull(rig.Hand, 0.9f);
        Assert.True(Gun.ShotgunChamber.IsSpent);
        Assert.Equal(new[]
        {
            "Drilling sound HammerHit", "Drilling fires 2 from ShotgunMuzzle", "Drilling muzzle effect 0", "Drilling muzzle effect 1",
            "Drilling gas out 2", "Drilling recoil with profile ShotgunRecoil (two hands False, foregrip True, shoulder False)",
            "Drilling gunshot sound of 2",
        }, Log);

        Log.Clear();
        // The hammer is used up, so a second pull logs nothing.
        Host.Pull(rig.Hand, 1f);
        Assert.Empty(Log);
    }

    [Fact]
    public void TheTriggerResetsOnlyBelowTheLowerThreshold()
    {
        LoadAndSwitch(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, false));
        Host.Pull(rig.Hand, 1f);
        // 0.6 does not reset the trigger but 0.4 does, so the reset threshold lies between them.
        Host.Frame(rig.Hand, new HandInput { TriggerFloat = 0.6f });
        Assert.False(Gun.HasTriggerReset);
        Host.Frame(rig.Hand, new HandInput { TriggerFloat = 0.4f });
        Assert.True(Gun.HasTriggerReset);
    }

    [Fact]
    public void ADryPullUsesUpTheCock()
    {
        LoadAndSwitch(null);
        // An empty chamber gives only the hammer sound; the cock is spent, so a shell loaded
        // afterwards is not fired.
        Host.Pull(rig.Hand, 1f);
        Assert.Equal(new[] { "Drilling sound HammerHit" }, Log);

        Gun.ShotgunChamber.SetRound(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, false));
        Host.Pull(rig.Hand, 1f);
        Assert.False(Gun.ShotgunChamber.IsSpent);
    }

    [Fact]
    public void OpeningCocksOnceOpensTheShotgunChamberAndEjectsASpentShellOncePastTheLimit()
    {
        Application.RunFrame(0.02f);
        Assert.True(rig.Welded);
        Assert.False(Gun.ShotgunChamber.IsAccessible);

        // The shell made with true is the one checked for ejection; at 20 degrees it stays in the
        // now accessible chamber, and Prefire is logged once.
        Gun.ShotgunChamber.SetRound(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, true));
        rig.Move(30f, 0f);
        rig.Move(0f, 20f);
        Assert.True(Gun.ShotgunChamber.IsAccessible);
        Assert.True(Gun.ShotgunChamber.IsFull);
        Assert.Single(Log, "Drilling sound Prefire");

        // Past the limit at 40 degrees the shell leaves the chamber; a second one set while open
        // stays at 45 degrees, and ShellEject is logged only once.
        rig.Move(0f, 40f);
        Assert.False(Gun.ShotgunChamber.IsFull);
        Gun.ShotgunChamber.SetRound(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, true));
        rig.Move(0f, 45f);
        Assert.True(Gun.ShotgunChamber.IsFull);
        Assert.Single(Log, "Drilling sound ShellEject");

        rig.Move(0f, 0f);
        Assert.True(rig.Welded);
        Assert.False(Gun.ShotgunChamber.IsAccessible);
    }

    [Fact]
    public void TheSavedModeComesBackAndAMissingKeyKeepsIt()
    {
        Application.RunFrame(0.02f);
        // The mode is saved under DrillingMode and starts as Rifle.
        Assert.Equal("Rifle", Gun.GetFlagDic()["DrillingMode"]);

        Gun.ConfigureFromFlagDic(new Dictionary<string, string> { { "DrillingMode", "Shotgun" } });
        Assert.Equal(Host.ShotgunType, Gun.RoundType);
        // An empty dictionary leaves the current mode unchanged.
        Gun.ConfigureFromFlagDic(new Dictionary<string, string>());
        Assert.Equal(Drilling.FireMode.Shotgun, Gun.CurrentMode);
        Gun.ConfigureFromFlagDic(new Dictionary<string, string> { { "DrillingMode", "Rifle" } });
        Assert.Equal(Drilling.FireMode.Rifle, Gun.CurrentMode);
        Assert.Equal(Host.RifleType, Gun.RoundType);
    }

    [Fact]
    public void ConfiguringBeforeAwakeKeepsTheRifleType()
    {
        // Configuring through BuildDrilling before Awake still gives Shotgun, and switching to
        // Rifle later brings back the rifle type, so the rifle type survives the early call.
        Drilling early = Host.BuildDrilling(new Dictionary<string, string> { { "DrillingMode", "Shotgun" } }).Gun;
        Assert.Equal(Drilling.FireMode.Shotgun, early.CurrentMode);
        Assert.Equal(Host.ShotgunType, early.RoundType);

        early.ConfigureFromFlagDic(new Dictionary<string, string> { { "DrillingMode", "Rifle" } });
        Assert.Equal(Host.RifleType, early.RoundType);
    }

    [Fact]
    public void ChamberedRoundsAreListedAndLoadedBackByType()
    {
        FVRFireArmChamber barrel = Gun.Barrels[0].Chamber;
        // With nothing chambered the list is null, not empty.
        Assert.Null(Gun.GetChamberRoundList());
        barrel.Autochamber(Host.RifleClass);
        Gun.ShotgunChamber.Autochamber(Host.ShotgunClass);
        Assert.Equal(new[] { Host.RifleClass, Host.ShotgunClass }, Gun.GetChamberRoundList());

        barrel.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        Gun.ShotgunChamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        // The list holds three entries in a different order; the asserts show each chamber
        // receives the class of its own type.
        Gun.SetLoadedChambers(new List<FireArmRoundClass> { (FireArmRoundClass)99, Host.ShotgunClass, Host.RifleClass });
        Assert.Equal(Host.RifleClass, barrel.GetRound().RoundClass);
        Assert.Equal(Host.ShotgunClass, Gun.ShotgunChamber.GetRound().RoundClass);
    }

    [Fact]
    public void ARoundOfAnotherTypeLosesItsHoverAndIsEjectedFromTheChamber()
    {
        FVRFireArmRound stray = Host.MakeRound(Host.RifleType, Host.RifleClass, false);
        // A rifle round held in the off hand loses its hover over the shotgun chamber after one
        // frame, and when set straight into that chamber it is gone after the next frame.
        stray.HoveredOverChamber = Gun.ShotgunChamber;
        rig.OffHand.CurrentInteractable = stray;
        Application.RunFrame(0.02f);
        Assert.Null(stray.HoveredOverChamber);

        Gun.ShotgunChamber.SetRound(stray);
        Application.RunFrame(0.02f);
        Assert.False(Gun.ShotgunChamber.IsFull);
    }

    [Fact]
    public void AHoveredQuickbeltRoundNarrowsTheChambersUntilTheHoverEnds()
    {
        var slot = new FVRQuickBeltSlot();
        rig.OffHand.CurrentHoveredQuickbeltSlot = slot;
        // Each step puts one round in the hovered slot: a rifle round leaves only RifleChamber, a
        // shotgun round only ShotgunChamber, the third type none, and RoundType follows the held
        // round.
        foreach (var step in new[] { new { Type = Host.RifleType, Chambers = "RifleChamber" }, new { Type = Host.ShotgunType, Chambers = "ShotgunChamber" }, new { Type = (FireArmRoundType)30, Chambers = "" } })
        {
            slot.HeldObject = Host.MakeRound(step.Type, default(FireArmRoundClass), false);
            Application.RunFrame(0.02f);
            Assert.Equal(step.Chambers, string.Join(",", Gun.FChambers.Select(c => c.name)));
            Assert.Equal(step.Type, Gun.RoundType);
        }

        // Emptying the slot restores both chambers and the rifle type.
        slot.HeldObject = null;
        Application.RunFrame(0.02f);
        Assert.Equal("RifleChamber,ShotgunChamber", string.Join(",", Gun.FChambers.Select(c => c.name)));
        Assert.Equal(Host.RifleType, Gun.RoundType);
    }
}
