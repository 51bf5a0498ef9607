/*
 * A marker image that stays hidden until Appear shows the default sprite, shrinks it from three
 * times to normal size over 0.12 s and plays a sound if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetMarker : UIImage {

  [SerializeField] private Sprite SpriteDefault;
  [SerializeField] private Sprite SpriteLockedOn;
  [SerializeField] private SoundData TargetLockedSound;


  private const float ScaleDuration = 0.12f;
  private Vector2 FromScale { get; set; }
  private Vector2 ToScale { get; set; }


  public override void Initiate(UISystem uiSystem) {
    base.Initiate(uiSystem);

    FromScale = new Vector2(3.0f, 3.0f);
    ToScale = new Vector2(1f, 1f);

    IsVisible = false;

  }
  public void LockOn() {
    // LockOn only swaps the sprite; it leaves scale and visibility as they are.
    Image.sprite = SpriteLockedOn;
  }

  public void Appear() {
    Image.sprite = SpriteDefault;
    Grow(FromScale, ToScale, ScaleDuration, EaseType.Linear, true, null);
    if (TargetLockedSound) {
      SoundPlayer.PlayUISound(TargetLockedSound);
    }
    IsVisible = true;
  }

  public void Hide() {
    IsVisible = false;
  }



}
