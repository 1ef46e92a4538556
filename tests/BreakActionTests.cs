/*
 * Exercises a break-action gun built by Host. While latched, its barrel counts as welded at its
 * rest position. Turning the latch or setting the external-unlatch flag frees the barrel with a
 * configured Rigidbody and HingeJoint that the foregrip also references, and closing it welds it
 * again. The foregrip tests check that a held grip does nothing while welded, and when
 * EndInteraction clears or keeps the gun's AltGrip.
 */
using FistVR;
using GarlaTro.Break;
using UnityEngine;
using Xunit;

public class BreakActionTests : Scene
{
    /// <summary>
    /// xUnit creates a new instance of the class for every test, so each test builds its own rig,
    /// and Scene's Dispose clears it when the test ends.
    /// </summary>
    private readonly Rig<BreakActionModded> rig = Host.BuildBreakAction<BreakActionModded>(null);

    [Fact]
    public void LatchedBarrelIsWeldedTurningTheLatchRebuildsItAndClosingWeldsItAgain()
    {
        // One 0.02 s frame runs before the first checks, so they see the rig after an update.
        Application.RunFrame(0.02f);
        Assert.True(rig.Welded);
        Assert.Equal(new Vector3(0f, 0f, 0.3f), rig.Barrel.transform.localPosition);

        // Moving to (30, 0) unlatches the gun, which takes the barrel out of its parent and gives
        // it a body and hinge with the values checked below.
        rig.Move(30f, 0f);
        Assert.False(rig.Gun.IsLatched);
        Assert.Null(rig.Barrel.transform.parent);
        var body = rig.Barrel.GetComponent<Rigidbody>();
        var hinge = rig.Barrel.GetComponent<HingeJoint>();
        Assert.Equal(new[] { 1.5f, 0.1f }, new[] { body.mass, body.drag });
        Assert.False(body.useGravity);
        Assert.Equal(Vector3.right, hinge.axis);
        Assert.Equal(new Vector3(0f, 0f, 0.1f), hinge.connectedAnchor);
        Assert.False(hinge.autoConfigureConnectedAnchor);
        // The hinge opens from 0 to 45 degrees, with a spring of 5.
        Assert.Equal(new[] { 0f, 45f }, new[] { hinge.limits.min, hinge.limits.max });
        Assert.Equal(5f, hinge.spring.spring);
        Assert.Same(hinge, rig.Grip.Hinge);
        Assert.Same(body, rig.Grip.RB);

        // Opening to 40 degrees alone does not latch; only returning to (0, 0) latches and welds
        // the barrel again.
        rig.Move(0f, 40f);
        Assert.False(rig.Gun.IsLatched);
        rig.Move(0f, 0f);
        Assert.True(rig.Gun.IsLatched);
        Assert.True(rig.Welded);
    }

    [Fact]
    public void AnOutsideUnlatchFreesTheBarrelOnce()
    {
        Application.RunFrame(0.02f);
        // The flag is consumed on the next frame: the barrel comes free and the flag is cleared,
        // so it frees the barrel once.
        rig.Gun.m_isExternallyUnlatched = true;
        Application.RunFrame(0.02f);
        Assert.False(rig.Welded);
        Assert.False(rig.Gun.m_isExternallyUnlatched);

        rig.Move(0f, 0f);
        Assert.True(rig.Welded);
    }

    [Fact]
    public void WeldedForegripIgnoresTheHandAndLettingGoClearsTheHoldAndAltGrip()
    {
        Application.RunFrame(0.02f);
        rig.Hand.CurrentInteractable = rig.Grip;
        // While welded, the hand pointing at the grip for 0.1 s neither holds it nor logs an
        // error.
        Host.Run(0.1f);
        Assert.False(rig.Grip.m_isHeld);
        Assert.Empty(Errors);

        rig.Move(30f, 0f);
        // Once the barrel is free, the same hand holds the grip, and closing keeps the hold until
        // EndInteraction.
        Assert.True(rig.Grip.m_isHeld);
        rig.Move(0f, 0f);
        Assert.True(rig.Welded);
        rig.Grip.EndInteraction(rig.Hand);
        Assert.False(rig.Grip.m_isHeld);
        Assert.Null(rig.Grip.m_hand);
        Assert.Null(rig.Gun.AltGrip);
    }

    [Fact]
    public void LettingGoWhileAnotherGripIsTheAltGripLeavesThatGrip()
    {
        Application.RunFrame(0.02f);
        var other = new GameObject("OtherGrip").AddComponent<FVRShotgunForegrip>();
        // AltGrip refers to another grip, so letting go of this one must leave it in place.
        rig.Gun.AltGrip = other;
        rig.Grip.EndInteraction(rig.Hand);
        Assert.Same(other, rig.Gun.AltGrip);
    }

    [Fact]
    public void WithAHingeTheForegripLetsGoThroughItsBase()
    {
        // With its functionality off and the barrel welded, letting go leaves AltGrip set; after
        // the hinge is built, the release goes through the base and clears it.
        rig.Grip.FunctionalityEnabled = false;
        Application.RunFrame(0.02f);
        rig.Grip.EndInteraction(rig.Hand);
        Assert.NotNull(rig.Gun.AltGrip);

        rig.Move(30f, 0f);
        rig.Grip.EndInteraction(rig.Hand);
        Assert.Null(rig.Gun.AltGrip);
    }
}
