/*
 * Destroys its own object three seconds after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHistoryItem : MonoBehaviour
{
    public Image icon;

    private void Start()
    {
        Destroy(gameObject, 3.0f);
    }
}
