/*
 * Dialogue panel showing a speaker portrait and typed text. TextBoxGo fills the panel and opens
 * it; typing starts once opening finishes, and when typing ends a timer or skip-input coroutine
 * closes the panel. IsInUse keeps those coroutines running, and Close and ForceClose clear it so
 * they stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextBox : PanelBase {

  [SerializeField] private UIText Text;
  [SerializeField] private UIImage CharacterIcon;
  [SerializeField] private UIImage SkipIcon;

  [SerializeField] private Material PortraitMaterialDefault;
  [SerializeField] private Material PortraitMaterialComs;

  private const float PlayerTextX = 70f;
  private const float PlayerIconX = -332f;
  private const float EnemyTextX = -60f;
  private const float EnemyIconX = 332f;
  private const float PlayerSkipIconX = 364f;
  private const float EnemySkipIconX = 236f;
  private Stage Stage { get; set; }
  private RunnerStage RunnerStage { get; set; }



  private float OpenDuration { get; set; }
  private bool IsSkippable { get; set; }
  private float[] SkipIconPosYArray { get; set; }

  private bool IsInUse { get; set; }

  private float SkipIconX { get; set; }

  private bool IsComs { get; set; }


  public override void Initiate(UISystem uiSystem) {
    base.Initiate(uiSystem);
    Stage = uiSystem.Stage;
    // Some stages have no RunnerStage; there the text timer runs at normal speed.
    if (uiSystem.Stage.GetComponent<RunnerStage>()) {
      RunnerStage = uiSystem.Stage.GetComponent<RunnerStage>();
    }
    Width = 800f;
    ScaleY = 128f;

    Text.Initiate(uiSystem);
    CharacterIcon.Initiate(uiSystem);
    SkipIcon.Initiate(uiSystem);
    SkipIcon.IsVisible = false;

    // These are two Y positions 8 units apart, and the skip icon alternates between them to bob.
    SkipIconPosYArray = new float[2] { SkipIcon.Position.y, SkipIcon.Position.y - 8f };

    ShowAllElements(false);
    IsVisible = false;
  }

  protected override void ShowAllElements(bool com) {
    Text.IsVisible = com;
    CharacterIcon.IsVisible = com;
  }

  protected override void PanelFinishedOpening() {
    // Typing begins only after the open animation, and TextFinishedTyping is called when it ends.
    Text.TypeText(true, TextFinishedTyping, 4);
  }

  private IEnumerator RoutineSkipTextIcon() {
    int slot = 0;
    float timer = 0;
    float interval = 0.4f;

    SkipIcon.SetPosition(new Vector2(SkipIconX, SkipIconPosYArray[0]));
    SkipIcon.IsVisible = true;
    while (IsInUse) {

      // Unscaled time keeps the 0.4 s bob going regardless of Time.timeScale.
      timer += Time.unscaledDeltaTime;
      if (timer >= interval) {
        timer = 0f;
        slot++;
        if (slot == 2) {
          slot = 0;
        }
        SkipIcon.SetPosition(new Vector2(SkipIconX, SkipIconPosYArray[slot]));
      }
      yield return null;
    }
    SkipIcon.IsVisible = false;
  }

  protected override void PanelFinishedClosing() {
    base.PanelFinishedClosing();
    IsVisible = false;
  }

  /// <summary>
  /// Every setting is applied before Open because typing starts from PanelFinishedOpening. When
  /// usesTextCode is true, textCode is a key looked up through the XML reader.
  /// </summary>
  public void TextBoxGo(Sprite speakerSprite, bool iconOnRight, string textCode, bool usesTextCode, TMP_SpriteAsset spriteAsset, Vector2 pos, float time, bool isSkippable, bool isAllCaps, bool isComs, Function finishFunction) {



    CharacterIcon.Image.sprite = speakerSprite;
    SetPosition(pos);

    IsInUse = true;

    Text.TextMesh.spriteAsset = spriteAsset;

    Text.TextMesh.font = Stage.XMLReader.FontCurrent;

    if (isAllCaps) {
      Text.TextMesh.fontStyle = FontStyles.UpperCase;
    } else {
      Text.TextMesh.fontStyle = FontStyles.Normal;
    }

    // The material is reassigned only when the coms setting changes.
    if (IsComs != isComs) {
      IsComs = isComs;
      if (!isComs) {
        CharacterIcon.Image.material = PortraitMaterialDefault;
      } else {
        CharacterIcon.Image.material = PortraitMaterialComs;
      }
    }

    // iconOnRight mirrors the layout: text at X -60, portrait at 332, skip icon at 236, versus 70,
    // -332 and 364.
    if (iconOnRight) {
      SkipIconX = EnemySkipIconX;
      Text.SetPosition(new Vector2(EnemyTextX, Text.Position.y));
      CharacterIcon.SetPosition(new Vector2(EnemyIconX, CharacterIcon.Position.y));
    } else {
      SkipIconX = PlayerSkipIconX;
      Text.SetPosition(new Vector2(PlayerTextX, Text.Position.y));
      CharacterIcon.SetPosition(new Vector2(PlayerIconX, CharacterIcon.Position.y));
    }

    if (usesTextCode) {
      Text.TextMesh.text = UISystem.XMLReader.GetText(textCode);
    } else {
      Text.TextMesh.text = textCode;
    }



    IsSkippable = isSkippable;

    OpenDuration = time;

    ClosedFunction = finishFunction;

    Open(true);

  }

  /// <summary>
  /// Shows a string at once, untyped, with all characters visible and the mesh rebuilt.
  /// </summary>
  public void SetTextTest(string str) {
    Text.TextMesh.text = str;
    Text.TextMesh.maxVisibleCharacters = 10000;
    Text.TextMesh.font = Stage.XMLReader.FontCurrent;
    Text.TextMesh.ForceMeshUpdate();
  }

  /// <summary>
  /// Non-skippable boxes close after OpenDuration; skippable ones bob the skip icon and wait for
  /// the skip input.
  /// </summary>
  public void TextFinishedTyping() {
    if (!IsSkippable) {

      StartCoroutine(RoutineWaitForTextDuration());
    } else {
      if (IsSkippable) {
        StartCoroutine(RoutineSkipTextIcon());
      }
      StartCoroutine(RoutineWaitForInput());
    }
  }

  private IEnumerator RoutineWaitForTextDuration() {


    float timer = 0f;

    // The timer pauses while Stage.CanUpdate is false. For example, OpenDuration 3 at ram control
    // weight 1 closes after about 1.2 s.
    while (timer < OpenDuration && IsInUse) {

      if (Stage.CanUpdate) {
        float ramControlMult = 1f;

        if (RunnerStage && RunnerStage.Player.PlayerControl.AutoMovementMode == AutoMovmentMode.Off) {
          // Under player control the timer runs faster as ram control weight rises; a weight of 1
          // gives 2.5 times speed.
          ramControlMult = 1f + (RunnerStage.Player.RamControlWeight * 1.5f);
        }

        timer += Time.deltaTime * ramControlMult;
      }
      yield return null;
    }

    // Checking IsInUse avoids closing again if the box was closed or force-closed during the wait.
    if (IsInUse) {
      Close();
    }
  }

  private IEnumerator RoutineWaitForInput() {
    bool waitingForInput = true;
    while (waitingForInput && IsInUse) {

      if (Stage.CanUpdate && Stage.InputManager.SkipTextPressed) {
        waitingForInput = false;

      }

      yield return null;
    }
    if (IsInUse) {
      Close();
    }
  }

  /// <summary>
  /// Clearing IsInUse first ends the wait and skip-icon coroutines.
  /// </summary>
  public override void Close() {
    IsInUse = false;
    base.Close();
  }

  /// <summary>
  /// Does nothing when not in use, so repeated force closes have no effect.
  /// </summary>
  public override void ForceClose() {
    if (IsInUse) {
      IsInUse = false;
      base.ForceClose();
    }

  }

}
