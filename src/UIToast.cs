using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one toast of the game: a message shown through its UIAnimation. A time of 0 or less keeps
/// it up until Hide; a newer message cancels the auto-hide of an older one.
/// </summary>
[RequireComponent(typeof(UIAnimation))]
public class UIToast : MonoBehaviour
{
    public Text message;

    public static UIToast instance { get; set; }
    public static UIAnimation anim { get; set; }
    public static ToastType toastType { get; set; }

    int showCount;

    /// <summary>
    /// The toast starts hidden, but its object must be active at load so that this runs.
    /// </summary>
    void Awake()
    {
        instance = this;
        anim = GetComponent<UIAnimation>();
        gameObject.SetActive(false);
    }

    public static void ShowNotice(string text, float time = 2f)
    {
        Show(ToastType.Notice, text, time);
    }

    public static void ShowLoading(string text = "", float time = 0f)
    {
        Show(ToastType.Loading, text, time);
    }

    public static void ShowError(string text, float time = 3f)
    {
        Show(ToastType.Error, text, time);
    }

    public static void ShowWaring(string text, float time = 3f)
    {
        Show(ToastType.Warning, text, time);
    }

    public static void ShowUnlock(string text, float time = 3f)
    {
        Show(ToastType.Unlock, text, time);
    }

    public static void Hide(bool instantAction = false)
    {
        if (instance == null)
            return;
        instance.showCount++;
        if (instantAction)
            instance.gameObject.SetActive(false);
        else
            anim.Hide();
    }

    static void Show(ToastType type, string text, float time)
    {
        if (instance == null)
            return;
        toastType = type;
        instance.message.text = text;
        int count = ++instance.showCount;
        anim.Show(false, null, () =>
        {
            if (time > 0f)
                DOVirtual.DelayedCall(time, () =>
                {
                    if (count == instance.showCount)
                        anim.Hide();
                });
        });
    }
}
