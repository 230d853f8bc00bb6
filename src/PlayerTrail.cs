/*
 * Trail that fades from opaque to transparent along its length. SetColor sets its start and end
 * colours from a two-colour array, the shape BGColorHelper.GetColor returns. Kill detaches and
 * recycles it once per enable.
 */
using UnityEngine;
using DG.Tweening;
using PathologicalGames;

public class PlayerTrail : MonoBehaviour
{
    public TrailRenderer trail;


    private Gradient g;
    private GradientColorKey[] gck;
    private GradientAlphaKey[] gak;

    void Awake()
    {
        g = new Gradient();

        gck = new GradientColorKey[2];
        gck[0].time = 0.0f;
        gck[1].time = 1.0f;

        gak = new GradientAlphaKey[2];
        gak[0].alpha = 1.0f;
        gak[0].time = 0.0f;
        gak[1].alpha = 0.0f;
        gak[1].time = 1.0f;
    }

    bool isKilled = false;

    public void Kill(bool immediately = false)
    {
        if (isKilled)
            return;

        // Unparenting leaves the trail in world space while it is cleared or waits. The
        // non-immediate path waits 5 seconds, using a scale tween to 1 as a timer.
        isKilled = true;
        transform.parent = null;
        if (immediately)
        {
            transform.DOKill(false);
            if (trail != null)
                trail.Clear();


            gameObject.Recycle();
        }
        else
            transform.DOScale(1, 5).OnComplete(() =>
           {
               if (trail != null)
                   trail.Clear();
               gameObject.Recycle();
           });

    }

    void OnEnable()
    {
        isKilled = false;
    }

    public void SetColor(Color[] col)
    {
        gck[0].color = col[0];
        gck[1].color = col[1];

        g.SetKeys(gck, gak);
        trail.colorGradient = g;
    }
}
