/*
 * Checks CooldownSound on a closed-bolt rifle. Once a burst reaches the shot count, one clip is
 * queued and plays after a delay. A pause longer than the reset time starts the count again, and a
 * missing weapon is logged as an error. Plays counts log lines beginning "Rifle plays ".
 */
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

public class CooldownSoundTests : Scene
{
    private int Plays { get { return Log.Count(line => line.StartsWith("Rifle plays ")); } }

    private static ClosedBoltWeapon Gun(int shots)
    {
        ClosedBoltWeapon weapon = Host.BuildCooldownGun();
        CooldownSound sound = weapon.GetComponent<CooldownSound>();
        // Setting both bounds to the same value fixes the number of shots that queues a clip.
        sound.minShots = sound.maxShots = shots;
        return weapon;
    }

    private static void Burst(ClosedBoltWeapon weapon, int shots)
    {
        for (int i = 0; i < shots; i++)
        {
            Host.Shoot(weapon);
            // 0.06 s between shots keeps every shot of a burst well inside the reset gap.
            Host.Run(0.06f);
        }
    }

    [Fact]
    public void ABurstQueuesOneClipThatPlaysAfterTheDelay()
    {
        ClosedBoltWeapon weapon = Host.BuildCooldownGun();
        Burst(weapon, 4);
        Host.Run(0.3f);
        Assert.Equal(0, Plays);

        Host.Run(1f);
        // Exactly one play line, at volume 1, naming either clip.
        Assert.Matches("^Rifle plays (Hiss|Ping) at volume 1 ", Log.Single(line => line.StartsWith("Rifle plays ")));
    }

    [Fact]
    public void AGapLongerThanResetTimeStartsTheCountAgain()
    {
        ClosedBoltWeapon weapon = Gun(3);
        Burst(weapon, 2);
        // Idling for 1.6 s resets the count, so 2 and then 2 shots never reach 3.
        Host.Run(1.6f);
        Burst(weapon, 2);
        Host.Run(1.2f);
        Assert.Equal(0, Plays);
    }

    [Fact]
    public void ASpentRoundLeftInTheChamberCountsOnce()
    {
        ClosedBoltWeapon weapon = Gun(3);
        Burst(weapon, 2);
        Host.Run(1.2f);
        Assert.Equal(0, Plays);

        // A 1.2 s pause keeps the count at 2, so this third shot completes the 3 and exactly one
        // clip plays.
        Burst(weapon, 1);
        Host.Run(1.2f);
        Assert.Equal(1, Plays);
    }

    [Fact]
    public void ATriggerWhileAClipIsPendingIsDropped()
    {
        ClosedBoltWeapon weapon = Gun(1);
        // With a count of 1, the first shot queues a clip; the two shots fired while it is pending
        // add no play.
        Burst(weapon, 3);
        Host.Run(2f);
        Assert.Equal(1, Plays);
    }

    [Fact]
    public void NoWeaponLogsTheError()
    {
        new GameObject("Lonely").AddComponent<CooldownSound>();
        Application.RunFrame(0.02f);
        Assert.Contains("CooldownSound: Weapon reference is missing. Attach this script to a ClosedBoltWeapon.", Errors);
    }
}
