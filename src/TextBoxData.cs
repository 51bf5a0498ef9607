/*
 * A value bundle for one text box line: speaker, the text or a text code with a flag saying which,
 * sprite asset, display time, skippability, anchor and caps setting.
 */
using UnityEngine;
using TMPro;


public struct TextBoxData {
  public SpeakerType Speaker;
  public string TextCode;
  public float Time;
  public TextAnchor TextAnchor;
  public bool IsSkippable;
  public bool UsesTextCode;
  public TMP_SpriteAsset SpriteAsset;
  public bool AllCaps;

  public TextBoxData(SpeakerType speaker, string textCode, bool usesTextCode, TMP_SpriteAsset spriteAsset, float time, bool isSkippable, TextAnchor textAnchor, bool allCaps) {
    Speaker = speaker;
    TextCode = textCode;
    UsesTextCode = usesTextCode;
    Time = time;
    IsSkippable = isSkippable;
    TextAnchor = textAnchor;
    SpriteAsset = spriteAsset;
    AllCaps = allCaps;
  }
}
