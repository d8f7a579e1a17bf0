/*
 * Wraps one suggested swap, holding either an AItem or an Item together with a direction. DoSwap
 * passes the direction to whichever one is set, preferring the AItem, and does nothing when both
 * are null.
 */
using UnityEngine;

public class HintAction
{
    public AItem hintItem;
    public Item userHintItem;
    public SWAP_DIRECTION direction;

    public HintAction(AItem item, SWAP_DIRECTION dir)
    {
        hintItem = item;
        userHintItem = null;
        direction = dir;
    }

    public HintAction(Item item, SWAP_DIRECTION dir)
    {
        hintItem = null;
        userHintItem = item;
        direction = dir;
    }

    public void DoSwap()
    {
        if (hintItem != null)
        {
            hintItem.Swap(direction);
        }
        else if (userHintItem != null)
        {
            userHintItem.DoSwap(direction);
        }
    }
}
