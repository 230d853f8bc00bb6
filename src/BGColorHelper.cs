/*
 * Cycles the background sprite colour and a 2D light's material colour through palettes as notes
 * are counted. Init (static, through the singleton set in Awake) stores the palettes and shows
 * their first entries. Each GoToNextColor call counts a note. Every so many notes, or when forced,
 * it advances the index, bursts tinted particles, then swaps the background and tweens the light.
 * Light colours always use alphaLight as their alpha, and GetColor reads the two current colours
 * back.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(SpriteRenderer))]
public class BGColorHelper : MonoBehaviour
{
    public UnityEngine.Color lightColor;
    public float notesToChangeColor = 10;
    public float alphaLight = 0.15f;
    public float animateTime = 0.3f;
    public ParticleSystem particleColor;
    public int particleColorEmit = 3;

    [HideInInspector]
    public DynamicLight2D.DynamicLight targetLight;

    private ParticleSystem.MainModule particleMain;

    private SpriteRenderer target;
    public bool stopped;
    public static BGColorHelper instance;

    void Awake()
    {
        instance = this;

        target = GetComponent<SpriteRenderer>();
        particleMain = particleColor.main;
    }

    int nextIndexColor;
    float noteCount;
    Color[] bgColors;
    Color[] lightColors;

    /// <summary>
    /// Ignored unless both arrays are non-empty. Both are indexed by the same counter modulo
    /// bgColors.Length, so lightColors needs at least as many entries as bgColors.
    /// </summary>
    public static void Init(Color[] bgs, Color[] lights)
    {
        if (bgs != null && bgs.Length > 0 && lights != null && lights.Length > 0)
        {
            instance.nextIndexColor = 0;
            instance.bgColors = bgs;
            instance.lightColors = lights;

            MapRegenaration.instance.player.CheckLightSupport();
            instance.target.color = instance.bgColors[0];
            if (instance.targetLight)
                instance.targetLight.LightMaterial.DOColor(new Color(lights[0].r, lights[0].g, lights[0].b, instance.alphaLight), instance.animateTime).SetDelay(0.1f);
        }

    }

    // Use this for initialization
    void Start()
    {
        nextIndexColor = 0;
        targetLight.LightMaterial.color = new Color(lightColor.r, lightColor.g, lightColor.b, alphaLight);
    }

    public void GoToNextColor(bool force = false)
    {
        noteCount++;

        if (bgColors != null && bgColors.Length > 0 && lightColors != null && lightColors.Length > 0)
        {
            // Example with notesToChangeColor 10: after a reset noteCount runs 1..9, the change
            // fires at 9 (9 % 10 == 9), and then noteCount resets to 0.
            if (noteCount % notesToChangeColor != notesToChangeColor - 1 && !force)
                return;
            if (targetLight != null)
            {
                // A due change while stopped only clears the flag and sets the index to -1, so the
                // next change lands on palette entry 0.
                if (stopped)
                {
                    stopped = false;
                    nextIndexColor = -1;
                    return;
                }

                noteCount = 0;
                nextIndexColor++;

                var indexColor = nextIndexColor % bgColors.Length;
                particleMain.startLifetime = animateTime;
                particleMain.startColor = bgColors[indexColor];

                DOVirtual.DelayedCall(0.01f, () =>
                {
                    particleColor.Emit(particleColorEmit);

                    // The background swaps at 35% of animateTime, after the particle burst has
                    // started; indexColor is captured, so later calls can't alter it.
                    DOVirtual.DelayedCall(animateTime * 0.35f, () =>
                    {
                        target.color = bgColors[indexColor];
                        targetLight.LightMaterial.DOColor(new Color(lightColors[indexColor].r, lightColors[indexColor].g, lightColors[indexColor].b, alphaLight), animateTime);
                    });

                });
            }
        }
    }

    public static Color[] GetColor()
    {
        var colors = new Color[2];

        colors[0] = instance.target.color;
        colors[1] = instance.targetLight.LightMaterial.color;

        return colors;
    }
}
