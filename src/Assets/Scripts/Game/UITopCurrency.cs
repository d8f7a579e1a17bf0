/*
 * Refreshes both top-bar gem and gold displays, skipping any not present in the scene.
 */
using UnityEngine;

public class UITopCurrency
{
    public static void Reload()
    {
        if (UITopGem.Instance != null)
        {
            UITopGem.Instance.Reload();
        }

        if (UITopGold.Instance != null)
        {
            UITopGold.Instance.Reload();
        }
    }
}
