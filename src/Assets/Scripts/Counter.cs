using UnityEngine;

// The countdown shown on a zapped gem of the player's board: the same counter as the AI board's ACounter, plus its effect.
public class Counter : ACounter
{
    public GameObject goFx;

    public void ShowFxObj(bool show)
    {
        goFx.SetActive(show);
    }
}
