using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shows and hides a UI element: Show activates it and fades its CanvasGroup in; Hide plays the
/// reverse and deactivates it at the end. The element registers itself, by
/// name, in the UIManager list of its kind, which GoBack and DoResetAllUIAnimation read.
/// </summary>
[DisallowMultipleComponent]
public class UIAnimation : MonoBehaviour
{
    public enum State { IsShow, IsHide, IsAnimation }
    public enum Kind { Navigation, Popup, Menu, Toast }

    public Kind kind = Kind.Navigation;
    public float duration = 0.25f;

    public State state = State.IsHide;

    CanvasGroup canvasGroup;
    Tween tween;

    CanvasGroup Group
    {
        get { return canvasGroup != null ? canvasGroup : (canvasGroup = GetComponent<CanvasGroup>()); }
    }

    void Start()
    {
        Register();
    }

    /// <summary>
    /// An element switched on or off from outside, or with its parent, counts as shown or hidden.
    /// </summary>
    void OnEnable()
    {
        if (state != State.IsAnimation)
            state = State.IsShow;
    }

    void OnDisable()
    {
        if (tween != null)
            tween.Kill();
        state = State.IsHide;
    }

    /// <summary>
    /// Plays from where the element is now. instantAction skips the animation; onStart runs once the
    /// element is active, onComplete once it is fully shown.
    /// </summary>
    public void Show(bool instantAction = false, TweenCallback onStart = null, TweenCallback onComplete = null)
    {
        Register();
        bool wasHidden = state == State.IsHide || !gameObject.activeInHierarchy;
        state = State.IsAnimation;
        gameObject.SetActive(true);
        if (wasHidden)
            Apply(0f);
        if (onStart != null)
            onStart();
        Play(1f, instantAction, () =>
        {
            state = State.IsShow;
            if (onComplete != null)
                onComplete();
        });
    }

    /// <summary>
    /// Always ends by calling onComplete, even when the element was already hidden.
    /// </summary>
    public void Hide(TweenCallback onComplete = null)
    {
        state = State.IsAnimation;
        Play(0f, !gameObject.activeInHierarchy, () =>
        {
            state = State.IsHide;
            gameObject.SetActive(false);
            if (onComplete != null)
                onComplete();
        });
    }

    void Play(float to, bool instant, TweenCallback onDone)
    {
        if (tween != null)
            tween.Kill();
        tween = null;
        if (instant)
        {
            Apply(to);
            onDone();
            return;
        }
        float from = Group != null ? Group.alpha : 1f - to;
        tween = DOVirtual.Float(from, to, duration, Apply).SetEase(to > 0f ? Ease.OutCubic : Ease.InCubic).OnComplete(onDone);
    }

    void Apply(float value)
    {
        if (Group != null)
            Group.alpha = value;
    }

    void Register()
    {
        var list = kind == Kind.Popup ? UIManager.listPopup : kind == Kind.Menu ? UIManager.listMenu : kind == Kind.Toast ? UIManager.listToast : UIManager.listNavigation;
        if (list != null && !list.ContainsValue(this))
            list[list.ContainsKey(name) ? name + "#" + list.Count : name] = this;
    }
}
