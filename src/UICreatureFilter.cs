/*
 * When its toggle becomes checked, broadcasts this filter's type, clears creature selection with
 * index -1, then scrolls to the creature section after 0.1 seconds.
 */
using UnityEngine;

public class UICreatureFilter : MonoBehaviour
{
    public string type;

    public void OnFilterChanged(bool bChecked)
    {
        if (bChecked)
        {
            UnityEventManager.TriggerStringEvent("FilterChanged", type);
            UnityEventManager.TriggerIntEvent("SelectCreature", -1);

            // Invoke finds OnDelayedAction by its name string, so renaming that method silently
            // stops the delayed scroll.
            Invoke("OnDelayedAction", 0.1f);
        }
    }

    void OnDelayedAction()
    {
        SceneSingleton<UITeamScroll>.Instance.MoveCreatureSection();
    }
}
