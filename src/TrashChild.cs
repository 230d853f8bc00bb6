using UnityEngine;

/// <summary>
/// A roadside decoration. The root takes the road's rotation and position; child holds the look,
/// turned back upright, mirrored to the road's side and raised by the offset.
/// </summary>
public class TrashChild : MonoBehaviour
{
    public Transform child;
    // One look per size step, smallest first.
    public GameObject[] sizes = new GameObject[0];
    // Extra pieces shown only above the lowest graphic quality.
    public GameObject[] details = new GameObject[0];

    /// <summary>
    /// Shows the look for the size, clamped to the looks there are.
    /// </summary>
    public void SetSize(int size, bool showDetails)
    {
        int index = Mathf.Clamp(size, 1, sizes.Length) - 1;
        for (int i = 0; i < sizes.Length; i++)
        {
            sizes[i].SetActive(i == index);
        }
        foreach (var detail in details)
        {
            detail.SetActive(showDetails);
        }
    }

    public void SetChildRotate(float rot)
    {
        child.SetRotation2D(rot, Space.Self);
    }

    public void SetFlip(int flip, float scale)
    {
        child.localScale = new Vector3(flip * scale, scale, 1f);
    }

    public void SetChildPositionOffset(Vector3 offset)
    {
        child.localPosition = offset;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
