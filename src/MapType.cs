/// <summary>
/// Kinds of road piece. The order matters: pieces below 2 are road (LEFT only marks the first
/// code, which MidiUtils drops; START sorts before NORMAL, so it shows no action sprite), every
/// piece that takes a tap (the turns and END) is 2 or more and at or after VERTICAL, and the
/// turns MidiUtils picks are at or after UP. SMALL and JUMP are looks only, picked by MapChild.
/// </summary>
public enum MapType
{
    LEFT = -1,
    START,
    NORMAL,
    VERTICAL,
    UP,
    RIGHT,
    DOWN,
    LEFTUP,
    RIGHTUP,
    END,
    SMALL,
    JUMP
}
