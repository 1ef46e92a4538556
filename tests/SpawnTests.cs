/*
 * Checks spawn-time behaviour of two prefabs from Host. The first gives the root and the objects
 * below it the root's "(Clone)" name, with Label keeping its own. The second activates children at
 * random: one of a grouped pair, always the certain child, and a separately rolled rare one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SpawnTests : Scene
{
    [Fact]
    public void BloodBondRenamesRootAndEveryColliderObjectOnSpawn()
    {
        GameObject root = Host.SpawnBloodBond();

        string[] names = root.GetComponentsInChildren<Transform>(true).Select(t => t.name).ToArray();
        // Label keeps its own name.
        Assert.Equal(new[] { "Ammo_69_CashMoney_D100(Clone)", "Ammo_69_CashMoney_D100(Clone)", "Ammo_69_CashMoney_D100(Clone)", "Label" }, names);
    }

    [Fact]
    public void RandomActivationKeepsExactlyOneOfTheGroupedPairAndAlwaysTheCertainOne()
    {
        bool rareKept = false, rareDropped = false;
        // 200 spawns make it practically certain the rare child is seen both kept and dropped.
        for (int spawn = 0; spawn < 200; spawn++)
        {
            GameObject root = Host.SpawnLoot();
            // Skip(1) drops the root: indexes 0 and 1 are the pair, 2 the certain child and 3 the
            // rare one.
            bool[] active = root.GetComponentsInChildren<Transform>(true).Skip(1).Select(t => t.gameObject.activeSelf).ToArray();
            Assert.True(active[0] ^ active[1]);
            Assert.True(active[2]);
            rareKept |= active[3];
            rareDropped |= !active[3];
            // Each spawn is destroyed so the next one is inspected alone.
            Object.Destroy(root);
        }
        // Group 0 rolls on its own, independent of the pair.
        Assert.True(rareKept && rareDropped);
    }
}
