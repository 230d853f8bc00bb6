/// <summary>
/// Serializable record for one map: its id, the value needed to unlock it and an unlocked flag.
/// </summary>
[System.Serializable]
public class MapData
{
    public string id;

    public int valueToUnlock;

    public bool isUnlocked;
}
