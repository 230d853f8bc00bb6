/// <summary>
/// What a gift grants; stored as an int in GiftData.type and in notification payloads.
/// </summary>
public enum GiftType
{
    InfinityLive
}
