/*
 * Shows a short text toast on a single static instance using DOTween fade and scale tweens. Show
 * sets the message, kills running tweens and restarts DoAnimation, from scaleMax and invisible
 * when idle, or from scaleRe and fully visible when a toast is already animating. The static flags
 * isAnimation and isWaitCurrentAnimaionDone are cleared only when the final fade completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PerfectToast : MonoBehaviour {
    static bool isAnimation = false;

    public Vector3 scaleMax = new Vector3(1, 1, 1);
    public Vector3 scaleRe = new Vector3(0.65f, 0.65f, 0.65f);
    public Vector3 scaleMin = new Vector3(0.5f, 0.5f, 0.5f);
    public float maxTranY;

    Text textMes;
    RectTransform textMesRectTransform;

    static bool isWaitCurrentAnimaionDone;

    public static PerfectToast instance;

    void Awake() {
        instance = this;
        if(textMes == null) {
            textMes = GetComponent<Text>();
            textMesRectTransform = textMes.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// When a toast was shown with waitAnimaionDone, later calls are ignored until its fade-out
    /// ends.
    /// </summary>
    public static void Show(string mes, float timeAutoHide = 1.5f, bool waitAnimaionDone = false) {
        if(isWaitCurrentAnimaionDone) {
            return;
        }
        if(waitAnimaionDone) {
            isWaitCurrentAnimaionDone = waitAnimaionDone;
        }

        instance.textMes.text = mes;
        instance.textMes.DOKill();
        instance.textMesRectTransform.DOKill();
        if(!isAnimation) {
            instance.textMes.DOFade(0f, 0f);
            DoAnimation(instance.scaleMax, timeAutoHide);
        } else {
            instance.textMes.DOFade(1f, 0f);
            DoAnimation(instance.scaleRe, timeAutoHide);
        }
    }

    /// <summary>
    /// Phases are fractions of timeAutoHide adding up to 1: fade in and shrink to scaleMin over
    /// 0.25, hold for 0.6, fade out over 0.15. With 1.5 s that gives 0.375, 0.9 and 0.225 s.
    /// </summary>
    public static void DoAnimation(Vector3 start, float timeAutoHide) {
        isAnimation = true;
        // With a nonzero maxTranY the text snaps back to y 0 and later slides up to maxTranY
        // alongside the fade-out.
        if(instance.maxTranY != 0) {
            instance.textMesRectTransform.DOAnchorPosY(0f, 0f);
        }
        instance.textMesRectTransform.DOScale(start, 0f);
        instance.textMes.DOFade(1f, 0.25f * timeAutoHide);
        instance.textMesRectTransform.DOScale(instance.scaleMin, 0.25f * timeAutoHide).OnComplete(() => {
            if(instance.maxTranY != 0) {
                instance.textMesRectTransform.DOAnchorPosY(instance.maxTranY, 0.15f * timeAutoHide).SetDelay(0.6f * timeAutoHide);
            }
            instance.textMes.DOFade(0f, 0.15f * timeAutoHide).SetDelay(0.6f * timeAutoHide).OnComplete(() => {
                isWaitCurrentAnimaionDone = false;
                isAnimation = false;
            });
        });
    }
}
