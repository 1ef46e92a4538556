/*
 * On Awake, renames the root object and every child object that carries a collider, inactive ones
 * included, to one fixed clone name.
 */
using UnityEngine;

public class BloodBondSR : MonoBehaviour
{
    private void Awake()
    {
        string cloneName = "Ammo_69_CashMoney_D100(Clone)";

        // Rename root
        gameObject.name = cloneName;

        // Rename children
        Collider[] colliders = GetComponentsInChildren<Collider>(true);
        foreach (Collider col in colliders)
        {
            col.gameObject.name = cloneName;
        }
    }
}
