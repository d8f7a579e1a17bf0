/*
 * Lists every PvE stage as an item under goGrid and lets the player open a stage by typing its
 * number.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class NewPvEPopup : BasePopup<NewPvEPopup>
{
    public GameObject goGrid;
    public GameObject goStage;
    public TMP_InputField inputStageNo;

    List<UINewPvEItem> _items = new List<UINewPvEItem>();

    protected override void OnOpen()
    {
        base.OnOpen();

        // The list is built once; later opens return here, so the stage input is also prefilled
        // with the user's current stage only on the first open.
        if (_items.Count > 0)
        {
            return;
        }

        var pveDatas = PvEData.GetAll();

        inputStageNo.text = AccountManager.CurrentUser.PvEStageNo.ToString();

        for (int i = 0; i < pveDatas.Count; i++)
        {
            var go = goGrid.AddChild(Resources.Load<GameObject>("Prefabs/UI/List/NewPvEItem"));
            var item = go.GetComponent<UINewPvEItem>();

            item.SetPVE(pveDatas[i]);
            _items.Add(item);
        }
    }

    public void onStagePressed()
    {
        int stageNumber = 0;
        bool isNumber = false;
        isNumber = int.TryParse(inputStageNo.text, out stageNumber);

        // Accepts 1 to 300 plus 998 and 999; text that is not an integer, or any other number,
        // only logs a message.
        if (isNumber && ((stageNumber > 0 && stageNumber <= 300) || (stageNumber == 999) || (stageNumber == 998)))
        {
            SelectPvEPopup.Open(PvEData.GetStage(stageNumber), true);
        }
        else
        {
            Debug.Log ("Input Stages Number between 1 ~ 299");
        }
    }
}
