/*
 * Popup exposing two parameterless button handlers, OnTryAgain and OnCreatureChange.
 */
using UnityEngine;

public class SuggestionPopup : BasePopup<SuggestionPopup>
{
    public void OnTryAgain()
    {

    }

    public void OnCreatureChange()
    {

    }
}
