/*
 * Replaces an intact structure with separate bottom and top pieces when it collapses, and reacts
 * when the top hits the ground. Initiate hides both pieces and shows the intact base. Collapse
 * plays the fall sound, moves the listed props under the top piece, and swaps which objects are
 * visible. CollapsingStructureTop calls TopSmashedIntoGround when the falling top lands.
 */
using UnityEngine;

public class CollapsingStructure : CollapserBase
{
    [SerializeField]
    public GameObject CollapsedStructureBottom;
    [SerializeField]
    private GameObject CollapsedStructureTop;
    [SerializeField]
    private System.Collections.Generic.List<Transform> TopConnectedProps;


    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        this.CollapsedStructureBottom.gameObject.SetActive(false);
        this.CollapsedStructureTop.gameObject.SetActive(false);
        this.BaseStructure.gameObject.SetActive(true);
    }

    protected override void Collapse()
    {
        this.RunnerStage.SoundPlayer.PlaySound(this.FallSound);

        if (this.TopConnectedProps != null)
        {
            foreach (var prop in this.TopConnectedProps)
            {
                if (prop != null)
                {
                    // Reparenting happens before the top is activated, so the props are already
                    // attached when it begins to fall.
                    prop.transform.SetParent(this.CollapsedStructureTop.transform);
                }
            }
        }

        this.BaseStructure.gameObject.SetActive(false);
        this.CollapsedStructureBottom.SetActive(true);
        this.CollapsedStructureTop.SetActive(true);
    }

    /// <summary>
    /// Called by CollapsingStructureTop on its qualifying impact: shakes the camera and plays the
    /// smash sound.
    /// </summary>
    public void TopSmashedIntoGround()
    {
        this.RunnerStage.ShakeCamera(0.2f, 0.3f);
        this.RunnerStage.SoundPlayer.PlaySound(this.SmashSound);
    }



}
