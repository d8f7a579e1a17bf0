/*
 * Greys out or restores every page tab except the battle tab for the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPageTabs : SceneSingleton<UIPageTabs>
{
    public PageTab[] pageTabs;

    /// <summary>
    /// With enabled true each active Image under those tabs gets the gray material and grey tint;
    /// false clears the material and sets white. Images inactive at call time are skipped, and
    /// pageTabs must be ordered by PageType for the battle index to line up.
    /// </summary>
    public void FTUESetting(bool enabled = false)
    {
        for (int i = 0; i < pageTabs.Length; i++)
        {
            if(i != (int)PageType.BATTLE)
            {
                foreach (Image imageChild in pageTabs[i].GetComponentsInChildren<Image>(false))
                {
                    if (enabled)
                    {
                        imageChild.material = Configure.Instance.grayMaterial;
                        imageChild.color = Color.grey;
                    }
                    else
                    {
                        imageChild.material = null;
                        imageChild.color = Color.white;
                    }
                }
            }
        }
    }
}
