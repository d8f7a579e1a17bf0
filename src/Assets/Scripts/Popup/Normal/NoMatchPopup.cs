/*
 * Declares a popup type with no members beyond those BasePopup provides.
 */
using TMPro;
using UnityEngine;

public class NoMatchPopup : BasePopup<NoMatchPopup>
{
}
