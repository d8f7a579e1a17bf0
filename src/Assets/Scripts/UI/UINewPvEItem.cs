/*
 * List entry for a PvE stage: shows the title followed by the stage number and, when pressed,
 * opens the stage selection popup with its stored data.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINewPvEItem : MonoBehaviour
{
    public TextMeshProUGUI title;

    private PvEData _pveData;
    
    public void SetPVE(PvEData pData)
    {
        _pveData = pData;
        title.text =$"{pData.Title} {pData.stage_no}"; 
    }

    public void OnPressed()
    {
        SelectPvEPopup.Open(_pveData,true);
    }
}
