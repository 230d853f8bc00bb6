/*
 * Shows a rank result: Show enables one set of star objects for the rank and triggers the
 * animator's Show state, optionally followed by Hide.
 */
using UnityEngine;
using DG.Tweening;
public class RankAnimation : MonoBehaviour {

    public Animator anim;

    public GameObject star_0;
    public GameObject star_1;
    public GameObject star_2;
    public GameObject star_3;

    public static RankAnimation instance;
    void Awake()
    {
        instance = this;
    }

    public void Show(int rank, bool autoHide)
    {
        // Ranks 1, 2 and 3 each enable a different set of stars; any other value, including 0,
        // shows only star_0.
        switch (rank)
        {
            case 1:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
            case 2:
                star_0.SetActive(false);
                star_1.SetActive(false);
                star_2.SetActive(true);
                star_3.SetActive(true);
                break;
            case 3:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(true);
                star_3.SetActive(true);
                break;
            default:
                star_0.SetActive(true);
                star_1.SetActive(false);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
        }


        // Both delays count from this call, so auto-hide fires about 1.9 s after the Show trigger.
        // An earlier Hide call doesn't cancel the pending one.
        DOVirtual.DelayedCall(0.1f, () =>
        {
            anim.SetTrigger("Show");
        });

        if (autoHide)
            DOVirtual.DelayedCall(2f, () =>
            {
                anim.SetTrigger("Hide");
            });

    }

    public void Hide()
    {
        anim.SetTrigger("Hide");
    }
}
