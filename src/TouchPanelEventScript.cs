/*
 * Each frame, a primary-button press is forwarded to the player's TouchHandle, except inside a
 * 100-pixel square at the top-left corner of the screen.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TouchPanelEventScript : MonoBehaviour
{
  private void Update()
  {
    if (Input.GetMouseButtonDown(0))
    {
      Vector2 mouse = Input.mousePosition;
      if (mouse.x < 100 && mouse.y > Screen.height - 100)
      {
        return;
      }
      MapRegenaration.instance.player.TouchHandle();
    }
  }
}
