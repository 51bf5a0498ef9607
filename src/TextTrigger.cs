/*
 * Plays a scripted sequence of text events when triggered. Trigger checks the required destroyer
 * and whether it has already fired, then starts a coroutine that walks TextEventList in order. A
 * Pause waits a fixed time. A text box goes to the stage's TextManager with TextFinished as its
 * callback, and the coroutine polls TextIsFinished each frame before moving on. Cancel sets a flag
 * checked before each item and cancels the current box. At the end, FinishedFunction runs,
 * IsCompletelyFinished is set and the cancel flag is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;


public class TextTrigger : EventTriggerBase
{
    [SerializeField] private bool CanTriggerMultipleTimes;
    [SerializeField] private DestroyerType DestroyerRequired;

    [HideInInspector] public List<TextEventItem> TextEventList = new List<TextEventItem>();

    public bool TextIsFinished {  get; set; }

    private bool HasBeenCancelled {  get; set; }

    public override bool Trigger(Stage stage)
    {
        // first do a destroyer check
        if (DestroyerRequired == DestroyerType.None || stage.CurrentGameData.EquippedDestroyer == DestroyerRequired)
        {
            // check to make sure it hasn't triggered before or can trigger multiple times
            if (!AlreadyTriggered || CanTriggerMultipleTimes)
            {
                // Cleared before the run starts, because Cancel only acts while this is false.
                IsCompletelyFinished = false;
                StartCoroutine(RoutineTrigger(stage));
                AlreadyTriggered = true;
                return true;
            }
        }

        return false;
    }

    private IEnumerator RoutineTrigger(Stage stage)
    {
        TextManager textManager = stage.UISystem.TextManager;

        // loop through the TextEvent list
        foreach (TextEventItem textEventItem in TextEventList)
        {
            // check for cancelation
            if (HasBeenCancelled == true) { break; }
            
            // Only the two text-box instructions fill these; for a Pause they stay null.
            string text = null;
            TMP_SpriteAsset spriteAsset = null;

            // get all the text prep if there's any used either special codes or pass text codes
            switch (textEventItem.Instruction)
            {
                case TextEventInstruction.TimedTextBox or TextEventInstruction.SkippableTextBox:
                    {
                        // Without a special code, TextCode is passed as is and the TextBoxData
                        // flag below is true; with one, the resolved text is passed and the flag
                        // is false.
                        if (textEventItem.UseSpecialCode == false)
                        { 
                            text = textEventItem.TextCode;
                        }
                        else
                        {
                            // get the text
                            text = GetTextFromSpecialCode(textEventItem.TextCode, stage, out spriteAsset);
                        }
                    }
                    break;
            }

            // run through instructions
            switch (textEventItem.Instruction)
            {
                case TextEventInstruction.Pause:
                    {
                        yield return new WaitForSeconds(textEventItem.FloatTime);
                    }
                    break;

                case TextEventInstruction.TimedTextBox:
                    {
                        TextIsFinished = false;
                        textManager.CreateTextBox(new TextBoxData(textEventItem.Speaker, text, !textEventItem.UseSpecialCode, 
                            spriteAsset, GetTextTime(textEventItem), false, textEventItem.TextAnchor, textEventItem.IsAllCaps), 
                            new Function(TextFinished));
                        
                        // Waits frame by frame until the text manager calls TextFinished back.
                        while (TextIsFinished == false)
                        {
                            yield return null;
                        }
                    }
                    break;

                case TextEventInstruction.SkippableTextBox:
                    {
                        TextIsFinished = false;
                        // Passes 0 for the time and true for the flag that the timed box sets to
                        // false.
                        textManager.CreateTextBox(new TextBoxData(textEventItem.Speaker, text, !textEventItem.UseSpecialCode, 
                            spriteAsset, 0.0f, true, textEventItem.TextAnchor, textEventItem.IsAllCaps), 
                            new Function(TextFinished));

                        while (TextIsFinished == false)
                        {
                            yield return null;
                        }
                    }
                    break;
            }
        }

        // when finished, trigger the finish function
        if (FinishedFunction != null)
        {
            FinishedFunction();
        }

        // Clearing the flag here keeps a later run of a multi-trigger instance from stopping at
        // its first item.
        IsCompletelyFinished = true;
        HasBeenCancelled = false;
    }

    /// <summary>
    /// Standard gives 2.25 s, Slow 3.5 s and Quick 1.2 s; any other type uses the item's own
    /// FloatTime.
    /// </summary>
    private float GetTextTime(TextEventItem item)
    {
        switch (item.TimeType)
        {
            case TextTimeType.Standard:
                return 2.25f;

            case TextTimeType.Slow:
                return 3.5f;

            case TextTimeType.Quick:
                return 1.2f;
        }

        return item.FloatTime;
    }

    public string GetTextFromSpecialCode(string textCode, Stage stage, out TMP_SpriteAsset spriteAsset)
    {
        XMLReader xmlReader = stage.XMLReader;
        PlayerInputManager playerInputManager = stage.InputManager;

        // Only "SC_Landing" is recognized: it joins two localized lines around the checkpoint
        // input string, and that input lookup also sets the sprite asset.
        switch (textCode)
        {
            case "SC_Landing":
                {
                    // get input key code, as well as a premade sentence
                    return xmlReader.GetText("TUT_Landing_02_0") + " " +
                        playerInputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Checkpoint, out spriteAsset, true) + "\n" +
                        xmlReader.GetText("TUT_Landing_02_1");
                }
        }
        // Unknown codes give null text and no sprite.
        spriteAsset = null;
        return null;
    }

    public void TextFinished()
    {
        TextIsFinished = true;
    }

    public void Cancel(Stage stage)
    {
        // Does nothing once the sequence has finished.
        if (!IsCompletelyFinished)
        {
            HasBeenCancelled = true;
            stage.UISystem.TextManager.CancelTextBox();
        }
    }
}
