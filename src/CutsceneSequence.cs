/*
 * Base for cutscene components: Go stores the RunnerStage, and every protected shortcut reads
 * through it, so subclasses reach the camera, player, sound and cinematic module only after the
 * base Go runs.
 */
using UnityEngine;

public class CutsceneSequence : MonoBehaviour {

    protected RunnerStage RunnerStage { get; set; }
    protected CamStage CamStage { get { return RunnerStage.CamStage; } }
    protected Player Player { get { return RunnerStage.Player; } }
    protected SoundPlayer SoundPlayer { get { return RunnerStage.SoundPlayer; } }
    protected PlayerControl PlayerControl {
        get { return RunnerStage.Player.PlayerControl; }
    }
    protected CamRouteTraveller MainRouteTraveller {
        get { return RunnerStage.MainRouteTraveller; }
    }

    protected CamMotionModule CM {
        get { return CamStage.CinematicModule; }
    }

    /// <summary>
    /// Subclasses overriding this need to call it before using any shortcut.
    /// </summary>
    public virtual void Go(RunnerStage runnerStage) {
        RunnerStage = runnerStage;
    }

}
