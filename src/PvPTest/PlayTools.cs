/*
 * Declares public handlers for PvP board test actions, including sweeps, bombs, obstacles,
 * shuffles, gem clearing, match finding and win outcomes. None of the bodies contains statements,
 * so invoking them changes no state.
 */
using UnityEngine;

public class PlayTools : MonoBehaviour
{
    public void OnSweeps()
    {

    }

    public void OnBomb()
    {

    }

    public void OnColSweep()
    {

    }

    public void OnRowSweep()
    {

    }

    public void OnRainbow()
    {

    }

    public void OnGenerateObstacle(ITEM_TYPE obstacle)    
    {

    }

    public void OnSendObstacle(int obstacle)
    {

    }

    public void OnSendObstacleOpp(int obstacle)
    {

    }

    public void OnShuffle()
    {

    }

    public void OnDig()
    {

    }

    public void OnClearGem(int color, int nCount)
    {

    }

    public void OnFindMatches()
    {

    }

    public void OnPlayerWin()
    {

    }

    public void OnOpponentWin()
    {

    }

    public void OnSimulation()
    {

    }

    public void OnCheckHint()
    {

    }

    public void OnHighlightBlightTile()
    {
    }
}
