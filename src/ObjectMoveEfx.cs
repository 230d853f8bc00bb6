/*
 * Plays a one-shot flight effect. Run shows the star or circle sprite, places it at the start and
 * restarts the MovePlayer coroutine. That coroutine flies the object along a curve for the length
 * of the chosen clip, holds it in place, fades it out, fires the callback and recycles it. Calling
 * Run again stops the earlier coroutine and replaces its callback, so the earlier flight neither
 * finishes nor reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public enum ObjectMoveType
{
    STAR = 0,
    CIRCLE = 1,
}
public class ObjectMoveEfx : MonoBehaviour {
    public AnimationClip[] zoomClips;
    public SpriteRenderer star;
    public SpriteRenderer circle;
    TrailRenderer trail;
    Animator anim;
    System.Action onCompleted;
    ObjectMoveType currType;
    public float timeStandOnScene = 1;
    public float timeFadeOut = 1;
    private void Awake()
    {
        anim = GetComponent<Animator>();
        trail = GetComponent<TrailRenderer>();
    }
    public void Run(ObjectMoveType type, Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir, System.Action onComplete = null)
    {

        // A NaN target recycles at once, and onComplete is never called.
        if (float.IsNaN(to.x) || float.IsNaN(to.y))
        {
            gameObject.Recycle();
            return;
        }

        currType = type;
        // Only the sprite matching the type is shown, and the later fade touches only that one.
        star.gameObject.SetActive(currType == ObjectMoveType.STAR);
        circle.gameObject.SetActive(currType == ObjectMoveType.CIRCLE);

        from.z = 0;
        to.z = 0;

        transform.SetScale(1);
        transform.localPosition = from;
        onCompleted = onComplete;
        StopAllCoroutines();
        StartCoroutine(MovePlayer(from, to, rotate, clipIndex, dir));
    }

    IEnumerator MovePlayer(Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir) {

        // clipIndex is clamped into the array, and the animator trigger is looked up by the clip's
        // name.
        AnimationClip animClip = zoomClips[Mathf.Clamp(clipIndex,0,zoomClips.Length-1)];
        anim.SetTrigger(animClip.name);

        float t = 0;
        float fraction = 0;
        while (t < animClip.length)
        {
            // Idle clips hide both sprites and only let time pass; other clips move the object and
            // turn it, lerping the angle from 0 to rotate.
            if (animClip.name.Contains("Idle") == false)
            {
                star.SetAlpha(1);
                circle.SetAlpha(1);
                t += Time.deltaTime;
                fraction = t / animClip.length;
                transform.localPosition = CalculateCubicBezierPoint(fraction, from, from + dir, to);
                transform.SetRotation2D(Mathf.Lerp(0, rotate, fraction));
                // The trail width follows the current x scale, 0.25 at scale 1.
                trail.startWidth = 0.25f * transform.GetScaleX();
            }
            else
            {
                star.SetAlpha(0);
                circle.SetAlpha(0);
                t += Time.deltaTime;
            }
            
            yield return null;
        }
        // Snaps to the exact target, since the last frame can stop short of it.
        transform.localPosition = to;

        yield return new WaitForSeconds(timeStandOnScene);

        t = 0;
        while (t < timeFadeOut)
        {
            t += Time.deltaTime;
            fraction = t / timeFadeOut;
            if (currType == ObjectMoveType.STAR)
            {
                star.SetAlpha(Mathf.Lerp(1, 0, fraction));
            }
            if (currType == ObjectMoveType.CIRCLE)
            {
                circle.SetAlpha(Mathf.Lerp(1, 0, fraction));
            }
            yield return null;
        }

        if (onCompleted != null)
        {
            onCompleted();
        }

        gameObject.Recycle();
    }


    /// <summary>
    /// Quadratic Bezier (1−t)²p0 + 2(1−t)t·p1 + t²p2 with from + dir as the control point; at t =
    /// 0.5 it gives 0.25p0 + 0.5p1 + 0.25p2.
    /// </summary>
    private Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;

        Vector3 p = uu * p0;
        p += 2 * u * t * p1;
        p += tt * p2;
        // From t ≥ 0.95 on, a point still more than 0.05 from p2 is replaced by p2.
        if (Vector3.Magnitude(p - p2) > 0.05f && t >= 0.95f)
        {
            p = p2;
        }

        return p;
    }

    /// <summary>
    /// Picks one axis at random with a length from 2.5 to 6, or from 2.5 to 4 for left.
    /// </summary>
    public static Vector3 RandomDir()
    {
        switch (UnityEngine.Random.Range(0, 4))
        {
            case 0:
                return Vector3.up * Random.Range(2.5f, 6);
            case 1:
                return Vector3.down * Random.Range(2.5f, 6);
            case 2:
                return Vector3.right * Random.Range(2.5f, 6);
            case 3:
                return Vector3.left * Random.Range(2.5f, 4);
        }
        return Vector3.up;
    }
}
