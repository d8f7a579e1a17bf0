/*
 * One pooled flying pickup: SetGold or SetGem swaps its icon, and addcount holds the share of the
 * award it carries.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UICollectItem : MonoBehaviour
{
    public Image icon;
    public int addcount;

    public void SetGold()
    {
        icon.sprite = Resources.Load<SpriteRenderer>("Prefabs/Sprites/UI/collect_gold").sprite;
    }

    public void SetGem()
    {
        icon.sprite = Resources.Load<SpriteRenderer>("Prefabs/Sprites/UI/collect_gem").sprite;
    }
}
