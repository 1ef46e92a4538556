/*
 * Covers four visual effects. CryErosionDriver fades the erosion of its child renderers over a
 * BurnOver time and may then hide them. CustomWaggleJoint swings a particle under gravity between
 * hinge limits, with spring, inversion and manual execution. FireLightFlicker varies a light's
 * intensity within bounds, and GunStockLace swings with the stock up to a maximum and is blocked
 * by boxes on masked layers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests : Scene
{
    private static float[] Erosion(CryErosionDriver driver)
    {
        // Host.Erosion reads each renderer's erosion value, inactive children included.
        return driver.GetComponentsInChildren<Renderer>(true).Select(Host.Erosion).ToArray();
    }

    private static bool Shown(CryErosionDriver driver)
    {
        return driver.GetComponentsInChildren<Renderer>(true).All(r => r.enabled);
    }

    [Fact]
    public void BurnOverErodesTheChildRenderersInItsTimeThenHidesThem()
    {
        CryErosionDriver driver = Host.BuildStatue();
        Application.RunFrame(0.02f);
        Assert.Equal(new[] { 1f, 1f }, Erosion(driver));

        // Over 2 s, one second in gives 0.5; after 3 s in all it is 0 and the renderers are
        // hidden.
        driver.BurnOver(2f);
        Host.Run(1f);
        Assert.All(Erosion(driver), e => Assert.Equal(0.5f, e, 3));
        Assert.True(Shown(driver));

        Host.Run(2f);
        Assert.All(Erosion(driver), e => Assert.Equal(0f, e, 5));
        Assert.False(Shown(driver));
    }

    [Fact]
    public void BurnOverZeroHidesAtOnceAndRestoreShowsWhole()
    {
        CryErosionDriver driver = Host.BuildStatue();
        Application.RunFrame(0.02f);
        // A zero duration finishes within one frame.
        driver.BurnOver(0f);
        Application.RunFrame(0.02f);
        Assert.False(Shown(driver));

        driver.Restore();
        Assert.Equal(new[] { 1f, 1f }, Erosion(driver));
        Assert.True(Shown(driver));
    }

    [Fact]
    public void WithoutHideWhenGoneTheBurntRenderersStayShown()
    {
        CryErosionDriver driver = Host.BuildStatue();
        // With HideWhenGone off, erosion reaches 0 but the renderers stay enabled.
        driver.HideWhenGone = false;
        driver.BurnOver(0f);
        Application.RunFrame(0.02f);
        Assert.Equal(new[] { 0f, 0f }, Erosion(driver));
        Assert.True(Shown(driver));
    }

    [Fact]
    public void WaggleParticleFallsToTheLeftLimitAtItsDistanceAndResets()
    {
        CustomWaggleJoint joint = Host.BuildWaggle(false);
        Host.Run(1f);
        Vector3 particle = Host.Particle(joint);
        // After 1 s the hinge rests at 60 degrees, its left limit, with the particle 0.25 from the
        // pivot along the hinge graphic's forward.
        Assert.Equal(60f, Host.HingeAngle(joint), 2);
        Assert.Equal(0.25f, particle.magnitude, 4);
        Assert.Equal(0f, Vector3.Angle(joint.hingeGraphic.rotation * Vector3.forward, particle), 1);

        // Reset puts the particle back 0.25 along z.
        joint.ResetParticlePos();
        Assert.Equal(new Vector3(0f, 0f, 0.25f), Host.Particle(joint));
    }

    [Fact]
    public void InvertingTheWaggleAxisSwapsTheLimits()
    {
        CustomWaggleJoint rising = Host.BuildWaggle(false);
        rising.gravityScale = -1f;
        CustomWaggleJoint inverted = Host.BuildWaggle(true);
        CustomWaggleJoint invertedRising = Host.BuildWaggle(true);
        invertedRising.gravityScale = -1f;
        Host.Run(1f);

        // A negative gravity scale falls to the other limit, -20; inverting mirrors both limits,
        // giving -60 and 20, and puts the particle at negative z.
        Assert.Equal(-20f, Host.HingeAngle(rising), 2);
        Assert.Equal(-60f, Host.HingeAngle(inverted), 2);
        Assert.Equal(20f, Host.HingeAngle(invertedRising), 2);
        Assert.True(Host.Particle(inverted).z < 0f);
    }

    [Fact]
    public void SpringHoldsTheParticleNearerTheRest()
    {
        CustomWaggleJoint joint = Host.BuildWaggle(false);
        joint.useSpring = true;
        Host.Run(1.5f);
        // With the spring, the angle after 1.5 s stays between 1 and 30, short of the 60 limit.
        Assert.InRange(Host.HingeAngle(joint), 1f, 30f);
    }

    [Fact]
    public void ManualExecutionMovesTheParticleOnlyOnExecute()
    {
        CustomWaggleJoint joint = Host.BuildWaggle(false);
        joint.ManualExecution = true;
        Host.Run(1f);
        // With manual execution the frames move nothing, and a single Execute moves the particle.
        Assert.Equal(0f, Host.HingeAngle(joint));

        joint.Execute();
        Assert.True(Host.HingeAngle(joint) > 0f);
    }

    [Fact]
    public void FireLightFlickersBetweenItsBoundsOnTheLightOfItsObject()
    {
        FireLightFlicker fire = Host.BuildFire(0.5f, 1.5f);
        // 100 samples 0.2 s apart; bounds 0.5 and 1.5 applied to a base of 2, as the next test
        // shows, give the 1 to 3 range.
        var seen = Enumerable.Range(0, 100).Select(i => { Host.Run(0.2f); return fire.GetComponent<Light>().intensity; }).ToArray();
        Assert.All(seen, i => Assert.InRange(i, 1f, 3f));
        Assert.True(seen.Max() - seen.Min() > 0.2f);
    }

    [Fact]
    public void FireLightWithDefaultBoundsStaysAtBaseIntensity()
    {
        FireLightFlicker fire = Host.BuildFire(1f, 1f);
        Host.Run(1f);
        Assert.Equal(2f, fire.GetComponent<Light>().intensity);
    }

    [Fact]
    public void MovingTheStockSwingsTheLaceUpToItsMaxDeviation()
    {
        GunStockLace lace = Host.BuildLace();
        // SwingLace returns 25 angles: the 10th already passes 5, the largest is capped at 30, and
        // the lace's down direction ends with no z part.
        float[] angles = Host.SwingLace(lace, 25);
        Assert.True(angles[10] > 5f);
        Assert.Equal(30f, angles.Max(), 2);
        Assert.Equal(0f, (lace.transform.rotation * Vector3.down).z, 4);
    }

    [Fact]
    public void ALaceSpawnedTurnedKeepsItsPoseAtRest()
    {
        GunStockLace lace = Host.BuildLace();
        // With no gravity, turning the parent 20 degrees about x leaves the lace's down matching
        // the turned down.
        lace.gravity = 0f;
        lace.transform.parent.rotation = Quaternion.Euler(20f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal(0f, Vector3.Angle(Quaternion.Euler(20f, 0f, 0f) * Vector3.down, lace.transform.rotation * Vector3.down), 2);
    }

    [Fact]
    public void OnlyABoxOnALayerInTheMaskTurnsTheLace()
    {
        GunStockLace lace = Host.BuildLace();
        // A box on layer 8 holds the swing between 5 and 18 degrees, while one on layer 9 does not
        // stop the full 30.
        Host.PlaceBox(lace, 8);
        Assert.InRange(Host.SwingLace(lace, 25).Max(), 5f, 18f);

        // Host.Clear removes the first lace and box before the second build.
        Host.Clear();
        lace = Host.BuildLace();
        Host.PlaceBox(lace, 9);
        Assert.Equal(30f, Host.SwingLace(lace, 25).Max(), 2);
    }
}
