/*
 * Deactivates its object at random on Awake, unless Probability is at least 1. A component with no
 * Group rolls on its own. Components with the same nonzero Group under the same root share one
 * roll, and each keeps its object only when that roll falls inside its window from SelectionStart
 * to SelectionStart plus Probability.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComponentActivateRandomRuntime : MonoBehaviour
{
    public float Probability;
    public int Group = 0;
    public float SelectionStart = 0f;

    [System.NonSerialized]
    private bool rollResolved;
    [System.NonSerialized]
    private float sharedRoll;

    void Awake()
    {
        if (Probability >= 1f) return;

        bool keep;
        if (Group != 0)
        {
            if (!rollResolved) ResolveGroupRollsForRoot();
            // For example, SelectionStart 0.25 and Probability 0.5 keep the object for shared
            // rolls from 0.25 to 0.75, with both ends included.
            keep = sharedRoll >= SelectionStart && sharedRoll <= SelectionStart + Probability;
        }
        else
        {
            keep = Random.value <= Probability;
        }
        if (!keep) gameObject.SetActive(false);
    }

    private void ResolveGroupRollsForRoot()
    {
        var all = transform.root.GetComponentsInChildren<ComponentActivateRandomRuntime>(true);
        var rolled = new Dictionary<int, float>();
        for (int i = 0; i < all.Length; i++)
        {
            var c = all[i];
            // The first grouped Awake rolls for every component in the hierarchy, inactive ones
            // included, so later members reuse the stored roll.
            if (c.Group == 0 || c.rollResolved) continue;
            float r;
            if (!rolled.TryGetValue(c.Group, out r))
            {
                r = Random.value;
                rolled[c.Group] = r;
            }
            c.sharedRoll = r;
            c.rollResolved = true;
        }
    }
}
