/*
 * Concrete character whose overrides of ZenCharacter's hooks play animator triggers, particle
 * bursts and smoothed turning. Update eases playerMain toward the last angle given to SetDirector,
 * but not while jumping. It also spins playerEfx while the player runs and turns the shadow toward
 * the dynamic light. Jump and Die use scale tweens to 1 only as timers for their callbacks.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DefaultCharacter : ZenCharacter
{
    /// <summary>
    /// Angle in degrees of the sprite's facing axis; LookAt2D subtracts it so that this axis, not
    /// +X, points at the target.
    /// </summary>
    public enum FaceDirection
    {
        UP = 270, DOWN = 90, LEFT = 180, RIGHT = 0
    }

    public Transform playerMain;
    public Transform playerEfx;

    public Transform playerShadow;

    public FaceDirection faceDirection = FaceDirection.DOWN;

    public Animator animator;
    [Space(10)]
    public ParticleSystem moveParticle;

    public int moveParticleEmit = 3;

    [Space(10)]
    public ParticleSystem jumpParticle;

    public int jumpParticleEmit = 32;


    [Space(10)]
    public ParticleSystem deadParticle;

    public int deadParticleEmit = 64;

    [Space(10)]
    public float totalTimeRotate = 0.1f;

    private float elapsedTimeRotate;
    private float newRotate;
    private float currRotate;


    public void Update()
    {
        if (!isJumping)
        {
            if (elapsedTimeRotate < totalTimeRotate)
            {
                elapsedTimeRotate += Time.deltaTime;
                var curr = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
                playerMain.SetRotation2D(curr, Space.Self);
            }
            else
                playerMain.SetRotation2D(newRotate, Space.Self);
        }


        if (MapRegenaration.instance.player.isStart && !MapRegenaration.instance.player.isPause && !MapRegenaration.instance.player.isCompleted)
        {
            // Spins 5 degrees per frame, scaled by animator speed, so it halts at speed 0.
            playerEfx.SetRotation2D(playerEfx.GetRotation2D() - 5 * animator.speed);
        }

        if (playerShadow)
            LookAt2D(playerShadow, MapRegenaration.instance.player.dynLight.transform, 10, faceDirection);
    }

    public override void StartGame()
    {
        base.StartGame();
        transform.localPosition = Vector3.zero;
        isJumping = false;
        newRotate = 0;
        elapsedTimeRotate = 0;
        Idle();
    }

    public override void Idle()
    {
        transform.SetLocalY(0);
        animator.SetTrigger("Idle");

        if (moveParticle)
        {
            moveParticle.Stop();

        }
    }

    public override void Move()
    {

        animator.SetTrigger("Move");

        if (moveParticle)
        {
            moveParticle.Emit(moveParticleEmit);
            moveParticle.Play();

        }


    }

    public override void Jump(float time, System.Action onCompleted)
    {

        if (moveParticle)
        {
            moveParticle.Stop();

        }

        isJumping = true;

        // Kills every tween on this transform, including a pending Die timer, before the two
        // half-time timers start.
        transform.DOKill();

        transform.DOScale(1, time * 0.5f).OnComplete(() =>
        {
            jumpParticle.Emit(jumpParticleEmit);
            transform.DOScale(1, time * 0.5f).OnComplete(() =>
            {

                if (!MapRegenaration.instance.player.isPause)
                    Move();
                isJumping = false;
                // onCompleted is invoked without a null check, so callers must pass one.
                onCompleted();
            });
        });

        animator.SetTrigger("Jump");
    }

    public override void Die(bool isCompleted, float delayTime = 2f, Action onCompleted = null)
    {
        // Acts as a delay of delayTime. On failure, only the Die trigger and the stored callback
        // wait; the completed branch below runs at once.
        transform.DOScale(1, delayTime).OnComplete(() =>
        {
            if (!isCompleted)
            {
                animator.SetTrigger("Die");
                actionOnDie = onCompleted;
            }
        });

        if (isCompleted)
        {
            UIManager.PlaySound("sfx_highscore");
            animator.SetTrigger("Idle");
            var end = MapRegenaration.instance.GetEnd();
            if (end != null)
            {
                transform.position = end.transform.position;
            }
        }

        moveParticle.Stop();
    }

    private Action actionOnDie;

    /// <summary>
    /// Runs the callback stored by Die at most once, then clears it.
    /// </summary>
    public void DeadParticleEmit()
    {
        if (deadParticle)
        {
            deadParticle.Emit(deadParticleEmit);
        }

        if (actionOnDie != null)
        {
            actionOnDie();
            actionOnDie = null;
        }

        UIManager.PlaySound("sfx_bombexplode");
    }

    public override void SetDirector(float rotate)
    {
        // Snapping to the previous target first makes an interrupted turn restart from its goal.
        // Example: a turn from 0 to 90, interrupted at 45 by a request for 180, continues as 90 to
        // 180.
        playerMain.SetRotation2D(newRotate, Space.Self);
        currRotate = playerMain.GetRotation2D(Space.Self);
        newRotate = rotate;
        elapsedTimeRotate = 0;
    }

    public override void SetMoveParticleCollisionEnable(bool enable)
    {
        var col = moveParticle.collision;
        col.enabled = enable;
    }

    public override void SetAnimationSpeed(float speed)
    {
        animator.speed = speed;
    }

    private void LookAt2D(Transform face, Transform taget, float speed, FaceDirection direction)
    {
        var dir = taget.position - face.position;
        // Example: a target straight above gives 90 degrees, and with DOWN (90) the result is 0.
        // Slerp by deltaTime * speed eases toward it over several frames.
        var angel = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        angel -= (int)direction;
        var q = Quaternion.AngleAxis(angel, Vector3.forward);
        face.rotation = Quaternion.Slerp(face.rotation, q, Time.deltaTime * speed);
    }
}
