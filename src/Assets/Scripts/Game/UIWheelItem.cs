/*
 * Sets up one prize segment of a wheel: Awake records the segment's angle from its rotation and
 * fills its icon and label from WheelData by index.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIWheelItem : MonoBehaviour
{
    public int index;
    public Image icon;
    public TextMeshProUGUI desc;

    public float angle;

    void Awake()
    {
        // get the angle for snapping function
        angle = 360 - GetComponent<RectTransform>().localEulerAngles.z;

        // load info based on its index
        ReloadInfo();
    }


    void ReloadInfo()
    {
        var data = WheelData.Get(index);
        if (data != null)
        {
            SpriteRenderer sprite = CachedResources.Load<SpriteRenderer>(data.icon);
            if (sprite != null)
            {
                icon.sprite = sprite.sprite;
            }

            // Gold wins over gem, and the title is used only when both are zero, e.g. gold 0 and
            // gem 50 shows "x50".
            if (data.gold > 0)
            {
                desc.text = string.Format("x{0}", data.gold);
            }
            else if (data.gem > 0)
            {
                desc.text = string.Format("x{0}", data.gem);
            }
            else
            {
                desc.text = data.Title;
            }
        }
    }
}
