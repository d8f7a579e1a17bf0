/*
 * A popup type whose body adds nothing to the generic BasePopup it derives from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CompletedPopup : BasePopup<CompletedPopup>
{
}
