using UnityEngine.UI;

// A plain button without press animation (a popup's background); Cancel stops it from taking presses.
public class UnAnimatedButton : Button
{
	public void Cancel()
	{
		interactable = false;
	}
}
