/*
 * Tracks a countdown for one item and shows it by scaling a sprite: the sprite grows as the count
 * nears zero and shrinks back to nothing on restore. SetInfo must run before the other calls so
 * that the sprite and count are set.
 */
using UnityEngine;

public class ACounter : MonoBehaviour {
	public SpriteRenderer sprZapped;

	int _itemNo;
	int _count;

	public int LeftCount { get { return _count; } }

	public void SetInfo(int itemNo, int nCount, ITEM_TYPE type)
	{
		sprZapped.sprite = Configure.ZappedSprite(type);
		
		_itemNo = itemNo;
		_count = nCount;
	}

	public void PlayRestore()
	{
		_count = Configure.Instance.timerGemCount;
		LeanTween.scale(sprZapped.gameObject, Vector3.zero, 0.3f).setEaseOutBounce();
	}

	public bool IsZero(int removedCount)
	{
		return (_count - removedCount > 0 ? false : true);
	}

	public void PlayReduceNumber(int removedCount, OnPlayCounterEnd callback)
	{
		if(_count > 0)
		{
			float fScale = 0f;
			// Remaining 2 gives scale 0.3, 1 gives 0.6, and zero or below gives 1. Three or more
			// leaves fScale at 0, so the sprite stays hidden.
			if((_count - removedCount) == 2)
			{
				fScale = 0.3f;
			}
			else if((_count - removedCount) == 1)
			{
				fScale = 0.6f;
			}
			else if((_count - removedCount) <= 0)
			{
				fScale = 1f;
			}

			LeanTween.scale(sprZapped.gameObject, Vector3.one * fScale, 0.2f).setOnComplete(delegate(){
				// The count only drops when the tween ends, so LeftCount read during the tween
				// still shows the old value.
				_count -= removedCount;
				
				if(_count <= 0)
				{
					callback(true);
				}
				else
				{
					callback(false);
				}
			});
		}
		else
		{
			sprZapped.transform.localScale = Vector3.one;
			callback(false);
		}
	}
}
