/*
 * Stacks a corner's parts: bottom at local zero, top raised by size.
 */
using UnityEngine;

public class MapCorner : MonoBehaviour
{
    public Transform bottom;
    public Transform top;

    public void SetSize(float size)
    {
        bottom.SetLocalY(0);
        top.SetLocalY(size);
    }
}
