using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("== J1 BloodBondSR: names after the spawn");
        GameObject ammo = Host.SpawnBloodBond();
        foreach (Transform t in ammo.GetComponentsInChildren<Transform>(true))
            Console.WriteLine("  " + t.name + (t.GetComponent<Collider>() != null ? " (collider)" : ""));
        UnityEngine.Object.Destroy(ammo);

        Console.WriteLine("== J2 ComponentActivateRandomRuntime: children kept on each spawn");
        for (int spawn = 1; spawn <= 6; spawn++)
        {
            GameObject loot = Host.SpawnLoot();
            var kept = loot.GetComponentsInChildren<Transform>(true).Where(t => t != loot.transform && t.gameObject.activeSelf);
            Console.WriteLine("  spawn " + spawn + ": " + string.Join(", ", kept.Select(t => t.name)));
            UnityEngine.Object.Destroy(loot);
        }
        Application.RunFrame(0.02f);
    }
}
