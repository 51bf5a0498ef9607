/*
 * A flying enemy that only tunes base behaviour: formation spacing of 2 by 1.1 (staggered also 2),
 * and circular motion with speed 90, radius 0.4 and ellipse height 0.6.
 */
using UnityEngine;

public class EnemyWolfshipAdvanced : FlyingEnemy {
	public override float FormationSpacingX {
		get {
			return 2f;
		}
	}
	public override float StaggeredFormationSpacingX {
		get {
			return 2f;
		}
	}
	public override float FormationSpacingY {
		get {
			return 1.1f;
		}
	}
	protected override float CircularMotionSpeed {
		get {
			return 90f;
		}
	}
	protected override float CircularMotionRadius {
		get {
			return 0.4f;
		}
	}
	protected override float CircularMotionElipseY {
		get {
			return 0.6f;
		}
	}
}
