/*
 * Lets the player swap only while the stage waits for a swap, no local flag, item ability or FTUE
 * lock is active, and a turn-limited stage still has moves.
 */
using UnityEngine;

public static class SwapLock
{
	public static bool IsUserSwapable
	{
		get
		{
            if (PlayManager.LimitType == LIMIT_TYPE.TURN && PlayManager.MovesLeft <= 0)
            {
                return false;
            }

			if (SceneSingleton<PlayStage>.Instance.state == GAME_STATE.WAITING_USER_SWAP 
				&& Local == false 
				&& PowerUpItem.CurrentAbility == Ability.NONE
                && FTUELock == false
			) { 

                return true;
			}

			return false;
		}
	}

	public static bool Local = false;
    public static bool FTUELock = false;
}
