/// <summary>
/// One scoring bonus entry with field defaults; GameConfig starts with one of these.
/// </summary>
[System.Serializable]
public class PointBonus
{
	public int type = 3;

	public int score = 1;

	public float range = 0.35f;
}
