using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A burst of particles that fly to a fixed target, such as the lives counter.
/// </summary>
public class ParticleLockAt : MonoBehaviour
{
    public ParticleSystem particle;
    // Seconds the particles take to reach the target.
    public float flyTime = 1f;

    /// <summary>
    /// After delay, emits count particles and calls onEmit; onDone follows once they arrive.
    /// </summary>
    public void Emit(int count, float delay, Action onEmit, Action onDone)
    {
        DOVirtual.DelayedCall(delay, () =>
        {
            particle.Emit(count);
            if (onEmit != null)
                onEmit();
            DOVirtual.DelayedCall(flyTime, () =>
            {
                if (onDone != null)
                    onDone();
            });
        });
    }
}
