/*
 * On Awake, sets the sibling Animator's speed from SpeedMultiplier and, only when AnimationOffset
 * is non-zero, plays layer state from that normalized time.
 */
using UnityEngine;

public class AnimationSpeedControl : MonoBehaviour
{
    [SerializeField] private float SpeedMultiplier = 1.0f;
    [SerializeField] private float AnimationOffset;

    private Animator Animator {  get; set; }

    private void Awake()
    {
        Animator = GetComponent<Animator>();
        Animator.speed = SpeedMultiplier;

        if (AnimationOffset != 0.0f)
        {
            Animator.Play(0, -1, AnimationOffset);
        }
    }
}
