using UnityEngine;

/// <summary>
/// The line drawn between two stage tiles: each frame this rect is put midway between pointFrom
/// and pointTo, as long as the distance between them and turned along it.
/// </summary>
public class LineRectScript : MonoBehaviour
{
    public RectTransform pointFrom;
    public RectTransform pointTo;

    void LateUpdate()
    {
        if (pointFrom == null || pointTo == null || transform.parent == null)
            return;
        Vector3 from = transform.parent.InverseTransformPoint(pointFrom.position);
        Vector3 to = transform.parent.InverseTransformPoint(pointTo.position);
        Vector3 dir = to - from;
        transform.localPosition = (from + to) * 0.5f;
        transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
        var rect = transform as RectTransform;
        if (rect != null)
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, dir.magnitude);
    }
}
