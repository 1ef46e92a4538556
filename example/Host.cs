using UnityEngine;

/// <summary>
/// The host's part, as the game does it: builds objects, puts the scripts on them, spawns them and
/// runs frames. The example and the tests build their scenes here.
/// </summary>
public static class Host
{
    public static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Runs frames of 0.02 seconds adding up to the given time.</summary>
    public static void Run(float seconds)
    {
        for (int i = (int)System.Math.Round(seconds / 0.02f); i > 0; i--)
            Application.RunFrame(0.02f);
    }

    /// <summary>A root with a collider child, an inactive collider child and a child without one, spawned.</summary>
    public static GameObject SpawnBloodBond()
    {
        var root = new GameObject("Ammo");
        root.SetActive(false);
        Child("Shell", root).AddComponent<BoxCollider>();
        var hidden = Child("HiddenShell", root);
        hidden.AddComponent<BoxCollider>();
        hidden.SetActive(false);
        Child("Label", root);
        root.AddComponent<BloodBondSR>();
        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// A root with a pair in Group 1 (0..0.5 and 0.5..1), one with Probability 1 and one in Group 0
    /// with Probability 0.3, spawned.
    /// </summary>
    public static GameObject SpawnLoot()
    {
        var root = new GameObject("Loot");
        root.SetActive(false);
        AddRandom(root, "Left", 1, 0f, 0.5f);
        AddRandom(root, "Right", 1, 0.5f, 0.5f);
        AddRandom(root, "Always", 0, 0f, 1f);
        AddRandom(root, "Rare", 0, 0f, 0.3f);
        root.SetActive(true);
        return root;
    }

    private static void AddRandom(GameObject root, string name, int group, float start, float probability)
    {
        var random = Child(name, root).AddComponent<ComponentActivateRandomRuntime>();
        random.Group = group;
        random.SelectionStart = start;
        random.Probability = probability;
    }
}
