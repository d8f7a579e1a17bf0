// Stand-in for the third-party Sprite Mask component (global namespace, not UnityEngine.SpriteMask): updateSprites has no art to mask.
using UnityEngine;

public class SpriteMask : MonoBehaviour
{
	public void updateSprites()
	{
	}
}
