/*
 * PlayerTrail variant that adds no members and inherits all its behaviour unchanged.
 */
using DG.Tweening;
using UnityEngine;

public class DefaultTrail : PlayerTrail
{
}
