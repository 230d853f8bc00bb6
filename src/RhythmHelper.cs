/*
 * Detects beats in the playing music and reacts with particle bursts and an OnRhythm event.
 * Whenever the cooldown has run out, Update samples the audio spectrum and takes the peak of a
 * strided subset of bins, scaled by sensibility. It compares that peak with a running maximum that
 * decays in every frame without a beat, but never below minValue. A value within a quarter of that
 * maximum counts as a beat and starts a cooldown of maxInterval seconds. The toggle methods keep
 * the on/off flag and an optional UI Toggle in step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class RhythmHelper : MonoBehaviour
{
    [Space(10)] [Tooltip("FFTWindow to use, it is a type of filter. Rectangular = Very Low filter, BlackmanHarris = Very High filter. Recommended = Blackman")] public FFTWindow method = FFTWindow.Blackman;
    public AudioSource audioSource;
    /// <summary>
    /// Frequency reading filter quality
    /// </summary>
    public int channelValue = 2048;
    /// <summary>
    /// Frequency of music ranges divider
    /// </summary>
    public int spectrumQuantity = 128;
    /// <summary>
    /// Music most bassy frequency that takes the rhythm value
    /// </summary>
    [Range(1f, 20f)]
    public int musicDataScale = 5;

    [Tooltip("Rhythm Particles Interval Time (Recommended: 0.05 Seconds).")]
    [Range(0.01f, 1f)] public float maxInterval = .05f;

    [Tooltip("Rhythm Minimum Sensibility. This don't need to change, use Rhythm Sensibility instead. Recommended: 1.5")]
    [Range(0.1f, 2f)] public float minValue = 1.5f;

    [Tooltip("Rhythm Sensibility, highter values is equal to more particles. Recommended: 5")]
    [Range(0f, 20f)] public float sensibility = 5;

    [Space(10)] public float lastValue;
    public float maxValue;

    public bool onActionOnRhythm = true;
    [Space(10)] [Tooltip("Event on Rhythm Surpassed")] public Toggle toggleActionOnRhythm;
    public ParticleSystem particleSystem;

    /// <summary>
    /// Cooldown in seconds; spectrum analysis runs only when it is at or below zero.
    /// </summary>
    private float remainingTime = 0;
    private bool rhythmSurpassed = false;
    private int halfValue = 0;

    private List<float> spectrumList = new List<float>();
    float[] spectrumLeftData;
    float[] spectrumRightData;

    #region Create Event
    [SerializeField] private RhythmEvent m_RhythmEvent = new RhythmEvent();

    public RhythmEvent OnRhythm
    {
        get { return m_RhythmEvent; }
        set { m_RhythmEvent = value; }
    }

    #endregion

    public static RhythmHelper instance;

    /// <summary>
    /// Unity Awake()
    /// Prepare spectrum buffers
    /// </summary>
    void Awake()
    {
        //values for the spectrumanalysis scale
        halfValue = spectrumQuantity / 2; // divider at the scale analysing.

        // Unity's GetSpectrumData needs a power-of-two array length from 64 to 8192, so
        // channelValue must stay within that range.
        spectrumLeftData = new float[channelValue];
        spectrumRightData = new float[channelValue];

        instance = this;
    }

    /// <summary>
    /// Unity Update()
    /// Generate rhythm particles at low scale value
    /// </summary>
    void Update()
    {
        if (remainingTime <= 0)
        {
            if (onActionOnRhythm && audioSource != null && audioSource.clip != null && audioSource.volume > 0)
            {
                //spectrum analysis take baseline data. 
                audioSource.GetSpectrumData(spectrumLeftData, 0, method);

                spectrumList.Clear();

                //scale it down for more accurate readout
                for (var i = 0; i < halfValue; i++)
                {

                    // (spectrumQuantity / 2 - 1) * musicDataScale must stay below channelValue.
                    // With the defaults, the highest index read is 63 * 5 = 315 of 2048.
                    spectrumList.Add(spectrumLeftData[i * musicDataScale]);
                }
                // Example: a peak bin of 0.4 with sensibility 5 gives lastValue 2.0.
                lastValue = Mathf.Max(spectrumList.ToArray()) * sensibility;
            }
            else
            {
                // Silence or a disabled effect reads as 0, below the running peak (never under
                // minValue), so it is never a beat.
                lastValue = 0;
            }



            if (maxValue < lastValue)
            {
                maxValue = lastValue;
            }

            // A beat is a value above three quarters of the running maximum: with maxValue 2.0 the
            // threshold is 1.5, so 1.6 counts. Because maxValue was just raised to at least
            // lastValue, any positive new peak always counts.
            if (lastValue > (maxValue - (maxValue / 4f)))
            {
                rhythmSurpassed = true;
            }

            // Beats in the first second of the clip trigger no output, but the cooldown below
            // still starts.
            if (rhythmSurpassed && audioSource.time > 1)
            {
                // The burst grows with graphics quality: a quality value of 2 gives 2 * 4 + 8 = 16
                // particles.
                if (particleSystem)
                    particleSystem.Emit((int)UIManager.graphicQuality * 4 + 8);

                if (OnRhythm != null)
                    OnRhythm.Invoke();
            }
        }

        // After a beat the cooldown restarts and decay is skipped for this frame.
        if (rhythmSurpassed)
        {
            rhythmSurpassed = false;
            remainingTime = maxInterval;
        }
        else
        {
            // Decay is a fixed amount per frame, maxInterval * 0.05 (0.0025 with the default), so
            // its speed per second depends on frame rate.
            maxValue -= maxInterval * .05f;
            if (maxValue < minValue)
            {
                maxValue = minValue;
            }
            // Counts the cooldown down; analysis resumes once it reaches zero.
            remainingTime -= Time.deltaTime;
        }
    }

    public void ToggleOnActionOnRhythm()
    {
        if (toggleActionOnRhythm)
        {
            // Copies the Toggle's state into the flag; does nothing when no Toggle is assigned.
            onActionOnRhythm = toggleActionOnRhythm.isOn;
        }
    }

    public void SetOnActionOnBeat(bool isOn)
    {
        onActionOnRhythm = isOn;
        if (toggleActionOnRhythm)
        {
            // Setting isOn raises the Toggle's onValueChanged listeners when the value changes, so
            // a listener calling ToggleOnActionOnRhythm reads back the same value.
            toggleActionOnRhythm.isOn = isOn;
        }
    }

    /// <summary>
    /// Parameterless UnityEvent subclass, so the event can be serialized and wired up in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class RhythmEvent : UnityEvent { }
}
