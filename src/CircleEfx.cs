/*
 * Run moves the effect to a point, scales it from startSize to endSize over totalTime and then
 * recycles it. An optional sprite stays opaque for half that time, then fades out.
 */
using UnityEngine;
using DG.Tweening;
using PathologicalGames;

public class CircleEfx : MonoBehaviour
{
    public SpriteRenderer sprite;
    public float startSize = 1;
    public float endSize = 2.5f;
    public float totalTime = 1;


    public void Run(Vector3 pos)
    {
        transform.position = pos;
        transform.SetScale(startSize);
        transform.DOScale(endSize, totalTime).OnComplete(() =>
        {
            gameObject.Recycle();
        });

        if (sprite != null)
        {
            sprite.SetAlpha(1);
            sprite.DOFade(0, totalTime * 0.5f).SetDelay(totalTime * 0.5f);
        }
    }
}
