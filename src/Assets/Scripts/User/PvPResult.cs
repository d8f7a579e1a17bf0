/*
 * One PvP match's outcome, its rewards, and when it was logged.
 */
using System;

public struct PvPResult
{
	public bool win;
	public int getExp;
	public int getDiamond;
	public int getStar;
	public int getMedal;
	public DateTime logTime;
}
