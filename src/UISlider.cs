/*
 * Keeps a UI Slider's value in PlayerPrefs under the slider GameObject's name, loading it on
 * enable and on resume and saving it on disable and on pause. Its label shows the value times
 * scaleValue, formatted and followed by nameValue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
[DisallowMultipleComponent]
public class UISlider : MonoBehaviour
{
    [Serializable]
    public class myFloatEvent : UnityEngine.Events.UnityEvent {}

    public Slider slider;
    public Text sliderValue;
    public Text sliderLabel;
    public float defaultValue;

    /// <summary>
    /// Taken from the slider's name in Awake; while it is empty, Save and Load do nothing.
    /// </summary>
    private string slideName;

    [SerializeField]
    public myFloatEvent eventOnMaxValue;

    public float scaleValue = 1f;
    public string nameValue = "s";
    public string formatValue = "0.0";

    public void Awake()
    {
        if (slider == null)
        {
            slider = GetComponent<Slider>();
        }
        if (slider != null)
        {
            slideName = slider.name;
        }
        // A zero scale is replaced by 1, which keeps SetValueScaled from dividing by zero.
        if (scaleValue == 0f)
        {
            scaleValue = 1f;
        }
    }

    private void OnEnable()
    {
        Load();
    }

    private void OnDisable()
    {
        Save();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Save();
        }
        else
        {
            Load();
        }
    }

    public void UpdateSliderValue()
    {
        if (slider != null && sliderValue != null)
        {
            // E.g. value 0.5, scale 10, format "0.0" and suffix "s" give "5.0s"; Trim drops
            // surrounding whitespace when the suffix is blank.
            sliderValue.text = ((slider.value * scaleValue).ToString(formatValue) + nameValue).Trim();
        }
    }

    public void SetValue(float value, bool save = true)
    {
        // The label and the saved value read slider.value after assignment, so a value clamped to
        // the slider's range is what gets shown and stored.
        slider.value = value;
        UpdateSliderValue();
        if (save)
        {
            PlayerPrefs.SetFloat(slideName, slider.value);
            PlayerPrefs.Save();
        }
    }

    public float GetValue()
    {
        return slider.value;
    }

    public float GetValueScaled()
    {
        return slider.value * scaleValue;
    }

    /// <summary>
    /// Inverse of GetValueScaled; it neither refreshes the label nor saves.
    /// </summary>
    public void SetValueScaled(float value)
    {
        slider.value = value / scaleValue;
    }

    public void Save()
    {
        if (!string.IsNullOrEmpty(slideName))
        {
            PlayerPrefs.SetFloat(slideName, slider.value);
            PlayerPrefs.Save();
        }
    }

    public void Load()
    {
        if (!string.IsNullOrEmpty(slideName))
        {
            // The current slider value is the fallback, so a missing key leaves the slider
            // unchanged.
            slider.value = PlayerPrefs.GetFloat(slideName, slider.value);
            UpdateSliderValue();
        }
    }
}
