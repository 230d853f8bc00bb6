/*
 * Forwards a progress value to its UI slider by setting the value directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProcessSliderHelper : MonoBehaviour
{
    public Slider slider;
    public Transform sliderHandle;

    public void SetValue (float val)
    {
        slider.value = val;
    }
}
