using UnityEngine;

/// <summary>
/// Has no behaviour of its own; both Unity callbacks are empty.
/// </summary>
public class UIGachaSlot : MonoBehaviour
{
    #region 초기화 및 UI 리로드
    // Start is called before the first frame update
    void Start()
    {
    }
    #endregion

    // Update is called once per frame
    void Update()
    {
    }
}
