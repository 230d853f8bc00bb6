/*
 * Sets its one child's local height to size; nothing else moves.
 */
using UnityEngine;

public class MapJumpBorder : MonoBehaviour
{
    public Transform child;

    public void SetSize(float size)
    {
        child.SetLocalY(size);
    }
}
