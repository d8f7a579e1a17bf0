/*
 * Debug panel that shows the inspector-set opponent medal and win flag every frame and reloads the
 * lobby stage when its test button is pressed.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIEloTest : MonoBehaviour
{
    [Header("[ Speicfy Opp Medal(Rank) ]")]
    public int oppMedal;

    [Header("[ Speicfy Result of PvP ]")]
    public bool win;

    public Text desc;

    public void OnTestPressed()
    {
        SceneSingleton<LobbyStage>.Instance.Reload();
    }

    private void Update()
    {
        desc.text = string.Format("Opp {0}, Win {1}", oppMedal, win);
    }
}
