/*
 * Declares a loading popup whose behaviour comes entirely from BasePopup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingPopup : BasePopup<LoadingPopup>
{
}
