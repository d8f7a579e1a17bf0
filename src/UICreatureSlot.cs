/*
 * Only holds an assignable Image reference named icon; it has no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICreatureSlot : MonoBehaviour
{
    public Image icon;
}
