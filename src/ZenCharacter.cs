/*
 * Abstract base for player characters, declaring the animation and movement hooks that subclasses
 * implement. StartGame recentres the character on its parent.
 */
using System;
using UnityEngine;


public abstract class ZenCharacter : MonoBehaviour
{
    [HideInInspector]
    public bool isJumping = false;

    public abstract void Idle();

    public abstract void Move();

    public abstract void Jump(float time, Action onCompleted);

    public abstract void Die(bool isCompleted, float delayTime = 2, Action onCompleted = null);

    public abstract void SetDirector(float rotate);

    public abstract void SetMoveParticleCollisionEnable(bool enable);

    public virtual void StartGame()
    {
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Takes an int, so 1 means jumping and any other value means not jumping.
    /// </summary>
    public virtual void IsJumping(int isJump)
    {
        isJumping = isJump == 1;
    }

    /// <summary>
    /// Does nothing unless overridden.
    /// </summary>
    public virtual void SetAnimationSpeed(float speed)
    {
        
    }
}
