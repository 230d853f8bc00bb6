/*
 * A pooled toast that slides in on the gameplay canvas, waits, and then fades out. The static Show
 * checks every live toast: if one is still sliding in, its text is replaced and no new toast is
 * spawned. Otherwise a toast is spawned, and if one was already fully shown at rest, the new one
 * appears in place with a pulse instead of sliding in. HideAnimation fades the toast after
 * timeAutoHide and recycles it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;

public class ToastPerfect : MonoBehaviour {
  public Text message;
  UIAnimation.State state;
  RectTransform rectTransform;
  RectTransform rootCanvasTransform;
  Vector3 from;
  Vector3 to;
  Transform parent;
  public float timeAutoHide = 3;
  public float timeToIn = 0.5f;
  public float timeToOut = 0.2f;
  /// <summary>
  /// Shared by all toasts. Entries stay after recycling and are reused when Spawn hands back the
  /// same object.
  /// </summary>
  static List<ToastPerfect> allToast = new List<ToastPerfect>();
  public static ToastPerfect instance { get; set; }
  
  void Awake () 
  {
    rectTransform = GetComponent<RectTransform>();
    rootCanvasTransform = GameUIManager.instance.gamePlayCanvas.GetComponent<RectTransform>();
    parent = GameUIManager.instance.gamePlayCanvas.transform.GetChild(0);
  }  
  
  public static void Show(ToastPerfect prefab, string value, float autoHide = 0)
  {
    if (string.IsNullOrEmpty(value))
    {
      return;
    }
    bool hasPrevious = false;
    bool hasInAnimation = false;
    allToast.RemoveAll(t => t == null); // toasts destroyed with their scene
    for (int i = 0; i < allToast.Count; i++)
    {
      ToastPerfect toast = allToast[i];
      // Toasts in IsHide are already fading out and are left alone.
      if (toast.state != UIAnimation.State.IsHide)
      {
        if (!hasInAnimation)
        {
          hasInAnimation = (toast.state == UIAnimation.State.IsAnimation);
          toast.message.text = value;
        }
        
        if (!hasPrevious)
        {
          hasPrevious =
          toast.message.color.a == 1 &&
          toast.rectTransform.anchoredPosition == Vector2.zero &&
          !string.IsNullOrEmpty(toast.message.text);
        }
        
        // A resting toast is blanked, so only the newly spawned one shows text.
        if (toast.state == UIAnimation.State.IsShow)
        {
          toast.message.text = string.Empty;
        }
        
      }
    }
    
    if (!hasInAnimation)
    {
      ToastPerfect spawned = prefab.Spawn();
      spawned.Show(value, autoHide != 0 ? autoHide : prefab.timeAutoHide, hasPrevious); // a reused toast gets the prefab's delay back
      if (!allToast.Contains(spawned)) allToast.Add(spawned);
    }
  }
  
  void Show(string value, float autoHide, bool hasPrevious)
  {
    message.text = value;
    timeAutoHide = autoHide != 0 ? autoHide : timeAutoHide;
    transform.SetParent(parent, false);
    ShowAnimation(hasPrevious);
  }
  
  public void HideAnimation()
  {
    // During the delay the state reads IsShow; it switches to IsHide in OnStart, and the object is
    // recycled when the fade completes.
    state = UIAnimation.State.IsShow;
    message.DOKill();
    message.DOFade(0, timeToOut)
    .OnStart(delegate()
    {
      state = UIAnimation.State.IsHide;
    })
    .OnComplete(delegate()
    {
      gameObject.Recycle();
    })
    .SetDelay(timeAutoHide);
  }
  
  void ShowAnimation(bool hasPrevious)
  {
    state = UIAnimation.State.IsAnimation;
    
    // y is half the canvas height plus the part of the toast above its pivot, and the slide starts
    // from half of that; e.g. a 1920 canvas with a 200-high toast at pivot 0.5 gives y = 1060 and
    // a start 530 above rest.
    float y = (rootCanvasTransform.rect.height / 2) + (rectTransform.rect.height * rectTransform.pivot.y);
    
    from = new Vector3(0, y * 0.5f);
    to = new Vector3(0, 0);
    
    // Zero offsets make the rect match its anchors before it is positioned.
    rectTransform.offsetMin = Vector2.zero;
    rectTransform.offsetMax = Vector2.zero;
    
    // Tweens left from a previous use of a pooled toast are killed before new ones start.
    rectTransform.DOKill();
    message.DOKill();
    
    if (hasPrevious)
    {
      // Shown in place at full alpha with a short pulse to 1.1 and back, and the hide countdown
      // starts at once.
      rectTransform.anchoredPosition = to;
      HideAnimation();
      message.SetAlpha(1);
      message.gameObject.transform.DOScale(1.1f, 0.15f).SetEase(Ease.OutCubic);
      message.gameObject.transform.DOScale(1, 0.25f).SetDelay(0.25f).SetEase(Ease.InCubic);
    }
    else
    {
      rectTransform.anchoredPosition = from;
      rectTransform.DOAnchorPos(to, timeToIn).OnComplete(delegate()
      {
        HideAnimation();
      });
      message.SetAlpha(0);
      message.DOFade(1, timeToIn * 0.5f);
    }
  }
}
