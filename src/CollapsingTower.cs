/*
 * Topples a tower by rotating its rigidbody 90 degrees about its local X axis once the shake phase
 * ends. The rotation is driven by an ease-in curve over 1.5 seconds and stepped on the stage's
 * fixed-update yield. The collider becomes an enemy attack partway through the fall. On landing,
 * it becomes solid terrain with effects.
 */
using UnityEngine;
using System.Collections;

public class CollapsingTower : CollapserBase
{
    [SerializeField]
    private Collider Collider;
    [SerializeField]
    private ParticleSystem CollapsedPTFX;

    protected override void Collapse()
    {
        this.StartCoroutine(this.RoutineCollapse());
    }

    private IEnumerator RoutineCollapse()
    {
        this.RunnerStage.SoundPlayer.PlaySound(this.FallSound);
        float timer = 0f;
        float duration = 1.5f;

        float targetRot = -90f;
        bool becameDeadly = false;
        
        // The rotation is applied relative to the starting orientation, so a tower placed at any
        // heading falls along its own local axis.
        Quaternion baseRotation = this.transform.rotation;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                // Because the ease-in curve starts slowly, the fall accelerates toward the end
                // like a real topple.
                float value01 = Calculations.GetEaseValue(timer, EaseType.EaseInCubic);

                // The collider switches to the EnemyAttack layer once, as soon as the eased value
                // passes 0.2, so the tower only hurts once it is visibly falling.
                if (!becameDeadly && value01 > 0.2f)
                {
                    becameDeadly = true;
                    this.Collider.gameObject.layer = Constants.Layers.EnemyAttack;
                }

                // Eased progress 0 gives 0 degrees and 1 gives -90 degrees, so 0.5 gives -45
                // degrees.
                float tempRot = Mathf.Lerp(0f, targetRot, value01);
                Quaternion rot = baseRotation * Quaternion.AngleAxis(tempRot, Vector3.right);
                // MoveRotation turns the rigidbody through physics instead of setting the
                // transform directly.
                this.RB.MoveRotation(rot);
                
            }
            yield return this.RunnerStage.YieldFixedUpdate;
        }

        this.RunnerStage.SoundPlayer.PlaySound(this.SmashSound);
        // Once down, the tower becomes a non-trigger terrain collider, so it can be stood on
        // instead of dealing damage.
        this.Collider.gameObject.layer = Constants.Layers.Terrain;

        this.Collider.isTrigger = false;
        this.CollapsedPTFX.Play();
        this.RunnerStage.ShakeCamera(0.3f, 0.3f);
    }
}
