/*
 * A confirmation menu for restarting from a checkpoint, restarting the stage, or quitting to the
 * title, selected by AreYouSureType before CreateMenu is called. Choosing Yes closes the panel and
 * runs the chosen action from the panel's closed callback; choosing No or backing out reopens the
 * pause menu.
 */
using UnityEngine;


public class MenuAreYouSure : MenuBase
{
    public AreYouSureType AreYouSureType { get; set; }
    
    public override void CreateMenu(bool useOptionCurrentMemory)
    {       
        base.CreateMenu(useOptionCurrentMemory);

        // Passing NoPressed as the back function makes the cancel input act the same as choosing
        // No. The panel is 550 wide, and the title below is limited to 485.
        BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, NoPressed, 550);

        // A type outside these three cases leaves the title text code null.
        string title = null;
        switch (AreYouSureType)
        {
            case AreYouSureType.RestartFromCheckpoint:
                title = "HE_RestartCheckpoint";
                break;
            case AreYouSureType.RestartStage:
                title = "HE_RestartStage";
                break;
            case AreYouSureType.QuitToTitle:
                title = "HE_QuitToTitle";
                break;
        }
        BasePanel.AddTitleToPanel(title, true, 485);
        BasePanel.AddOptionSpacing(0.5f);

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Yes", BasePanel.transform, Vector2.zero, YesPressed), 1);
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", BasePanel.transform, Vector2.zero, NoPressed), 1);
        BasePanel.Open(isVisible: true);
    }

    private void YesPressed()
    {
        // The action is stored as the panel's closed callback, so the restart or scene jump runs
        // only after Close has finished closing the panels.
        BasePanel.ClosedFunction = new Function(YesPressedFinished);
        Close();
    }

    private void YesPressedFinished()
    {
        switch (AreYouSureType)
        {
            case AreYouSureType.RestartFromCheckpoint:
                RunnerStage.LastCheckpointPressed();
                break;
            case AreYouSureType.RestartStage:
                RunnerStage.RestartStagePressed();
                break;
            case AreYouSureType.QuitToTitle:
                // Invulnerability is cleared before leaving for the title scene.
                Stage.InvulnerabilityOn = false;
                // Both paths load the title scene; outside the tutorial an extra flag is passed.
                if (Stage.StageType != StageType.Tutorial)
                {
                    Stage.JumpToScene(Constants.Scenes.Title, FadeSpeedType.Normal, true, true);
                }
                else                
                    Stage.JumpToScene(Constants.Scenes.Title, FadeSpeedType.Normal, true);                
                Close();

                break;
        }
    }

    private void NoPressed()
    {
        // Going back returns to the pause menu rather than only closing this one.
        UISystem.OpenMenu(MenuType.Pause, true);
    }        
}
