/*
 * Animated targeting reticle made of paired outer and inner flicker rings. Expand grows the pairs
 * with staggered durations, fades in a looping sound and starts a coroutine that spins the rings
 * and drives their flicker while the reticle is visible. Contracting shrinks them again and hides
 * the reticle when ring 0 finishes. TargetsConfirmed snaps everything back to the contracted state
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TargetingRing : UIElement {

  [SerializeField] private Color ColourNoEnergy = Color.clear;

  [SerializeField] private UISpriteFlicker[] OuterRing;
  [SerializeField] private UISpriteFlicker[] InnerRing;

  [SerializeField] private SoundData ExpandSound;
  [SerializeField] private SoundData ExpandSoundLoop;
  private const float GrowthDurationInterval = 0.1f;
  private Color ColourInnerDefault { get; set; }
  private Color ColourOuterDefault { get; set; }
  public Entity Target { get; set; }

  private Vector2 ShrinkScaleInner { get; set; }
  private Vector2 ShrinkScaleOuter { get; set; }
  private Vector2 TargetScale { get; set; }
  private float ExpandDuration { get; set; }
  private const float AngleInterval = 5.0f;
  private bool IsExpanded { get; set; }
  private bool IsNormalColour { get; set; }

  private SoundLooper ExpandedSoundLooper { get; set; }

  public override void Initiate(UISystem uiSystem) {
    base.Initiate(uiSystem);
    // The whole reticle is drawn at this small fixed scale, and the ring scales below are relative
    // to it.
    RectTransform.localScale = new Vector3(0.015f, 0.015f, 0.015f);
    //Times
    ExpandDuration = 0.2f;
    //Vectors
    ShrinkScaleInner = new Vector2(0.15f, 0.15f);
    ShrinkScaleOuter = new Vector2(0.09f, 0.09f);
    TargetScale = new Vector2(1f, 1f);

    // Expand and TargetsConfirmed fade this looper in and out; they never start or stop it
    // outright.
    ExpandedSoundLooper = uiSystem.Stage.CreateSoundLooper(ExpandSoundLoop, transform, false, false, true);

    foreach (UISpriteFlicker uis in OuterRing) {
      uis.Initiate(uiSystem);
      uis.transform.localScale = new Vector3(ShrinkScaleOuter.x, ShrinkScaleOuter.y, 1f);
    }
    foreach (UISpriteFlicker uis in InnerRing) {
      uis.Initiate(uiSystem);
      uis.transform.localScale = new Vector3(ShrinkScaleInner.x, ShrinkScaleInner.y, 1f);
    }

    IsNormalColour = true;

    IsVisible = false;
  }

  protected override void SetVisibilty(bool com) {
    foreach (UISpriteFlicker uis in OuterRing) {
      uis.IsVisible = com;
    }
    foreach (UISpriteFlicker uis in InnerRing) {
      uis.IsVisible = com;
    }
  }

  public void Expand(bool com) {

    // Repeated calls with the same value do nothing, so callers may call this every frame.
    if (IsExpanded != com) {
      IsExpanded = com;
      if (com) {
        // The burst sound plays only while outer ring 0 is still near contracted (0.09 when fully
        // shrunk), so re-expanding mid-contraction stays quiet.
        if (OuterRing[0].transform.localScale.x < 0.25f) {
          SoundPlayer.PlayUISound(ExpandSound);
        }
        ExpandedSoundLooper.FadeIn(0.25f);
        if (!IsVisible) {
          IsVisible = true;
          StartCoroutine(RoutineSpin());
        }

        // InnerRing uses the same index, so it needs at least as many entries as OuterRing. Ring 0
        // grows over 0.2 s, ring 1 over 0.3 s, each from its current scale.
        for (int i = 0; i < OuterRing.Length; i++) {

          OuterRing[i].Grow(OuterRing[i].transform.localScale, TargetScale, ExpandDuration + (i * GrowthDurationInterval), EaseType.Linear, true, null);
          InnerRing[i].Grow(InnerRing[i].transform.localScale, TargetScale, ExpandDuration + (i * GrowthDurationInterval), EaseType.Linear, true, null);

        }

      } else {
        ExpandedSoundLooper.FadeOut(0.25f);
        for (int i = 0; i < OuterRing.Length; i++) {
          // Only ring 0 carries the callback; with the shortest duration it finishes first and
          // hides the reticle, which also ends RoutineSpin.
          Function func = null;
          if (i == 0) {
            func = FullyContracted;
          }

          OuterRing[i].Grow(OuterRing[i].transform.localScale, ShrinkScaleOuter, ExpandDuration + (i * GrowthDurationInterval), EaseType.Linear, true, func);
          InnerRing[i].Grow(InnerRing[i].transform.localScale, ShrinkScaleInner, ExpandDuration + (i * GrowthDurationInterval), EaseType.Linear, true, null);

        }
      }
    }
  }

  private IEnumerator RoutineSpin() {

    float rotAngle = 0f;
    float rotSpeed = 100f;
    float rotLimit = 720f;

    float timer = 0f;
    float colourGlowDuration = 0.4f;

    while (IsVisible) {
      if (Stage.CanUpdate) {
        rotAngle += rotSpeed * Time.deltaTime;
        // Wrapping at 720 rather than 360 keeps ring 1, which turns at half the angle, free of a
        // jump: 720 × 0.5 = 360.
        if (rotAngle >= rotLimit) {
          rotAngle -= rotLimit;
        }

        for (int i = 0; i < OuterRing.Length; i++) {
          // Ring i turns at (1 - 0.5i) of the base angle: ring 0 at 100 degrees per second, ring 1
          // at half, ring 2 not at all; inner rings add 22.5 degrees.
          OuterRing[i].RectTransform.localEulerAngles = new Vector3(0f, 0f, rotAngle * (1f - (i * 0.5f)));
          OuterRing[i].UpdateColour(timer);
          InnerRing[i].RectTransform.localEulerAngles = new Vector3(0f, 0f, (rotAngle * (1f - (i * 0.5f))) + 22.5f);
          InnerRing[i].UpdateColour(timer);

        }

        // The colour phase gains 1 every 0.4 s and wraps at 2, so UpdateColour sees a value
        // cycling through 0 to 2 every 0.8 s.
        timer += (Time.deltaTime / colourGlowDuration);
        if (timer >= 2f) {
          timer -= 2f;
        }
      }
      yield return null;
    }
  }

  public void SetColour(bool enoughEnergy) {
    // Acts only on a change; without enough energy every ring uses its alternate colour.
    if (enoughEnergy != IsNormalColour) {
      if (enoughEnergy) {
        foreach (UISpriteFlicker uis in OuterRing) {
          uis.IsUsingAlternateColour = false;
        }
        foreach (UISpriteFlicker uis in InnerRing) {
          uis.IsUsingAlternateColour = false;
        }
      } else {
        foreach (UISpriteFlicker uis in OuterRing) {
          uis.IsUsingAlternateColour = true;
        }
        foreach (UISpriteFlicker uis in InnerRing) {
          uis.IsUsingAlternateColour = true;
        }

      }
      IsNormalColour = enoughEnergy;
    }
  }

  private void FullyContracted() {
    IsVisible = false;
  }

  /// <summary>
  /// Unlike Expand(false), this resets the scales instantly with no animation, and does nothing
  /// unless the reticle is expanded.
  /// </summary>
  public void TargetsConfirmed() {
    if (IsExpanded) {
      IsExpanded = false;
      IsVisible = false;
      ExpandedSoundLooper.FadeOut(0.25f);
      foreach (UISpriteFlicker uis in OuterRing) {
        uis.transform.localScale = new Vector3(ShrinkScaleOuter.x, ShrinkScaleOuter.y, 1f);
      }
      foreach (UISpriteFlicker uis in InnerRing) {
        uis.transform.localScale = new Vector3(ShrinkScaleInner.x, ShrinkScaleInner.y, 1f);
      }
    }
  }
}
