/*
 * Serializable progress record for one stage; index defaults to 9999, the same default that
 * TrackBase uses.
 */
using System;

[Serializable]
public class Stage
{
	public int numb;

	public string id;

	public int perfect;

	public int process;

	public int rank;

	public long totalPlay;

	public long totalPlayPass;

	public long totalPlayEnd;

	public float totalTime;

	public int unlock;

	public long unlockTemp;

	public int bestScore;

	public int index = 9999;
}
