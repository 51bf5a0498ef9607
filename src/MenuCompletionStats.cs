/*
 * Shows saved completion statistics as side-by-side pages, one invisible panel per completion
 * entry, inside a holder that slides sideways to show one page at a time. CreateMenu builds the
 * title and pages and shows the stats. A delayed routine then adds the page selector and a back
 * option. Leaving reopens the new-game-plus start menu.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class MenuCompletionStats : MenuStatsBase
{
    #region Variables

    #region Constants

    /// <summary>
    /// Horizontal distance between pages. Page i sits at x = i * 1500 inside the holder, so moving
    /// the holder to -i * 1500 centres page i.
    /// </summary>
    private const float StatsPanelSpacingX = 1500f;

    #endregion

    #region Private

    protected override bool IsMissionCompletionScreen => false;

    #endregion

    #endregion

    #region Methods

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);
        Vector3 titlePosition = new Vector2(0f, 285f);
        TitleText = UISystem.CreateText("LABEL_CompletionStats", UISystem.transform,
            titlePosition, AnchorMiddle, TextColourType.Orange);
        TitleText.TextMesh.fontStyle = FontStyles.SmallCaps;
        TitleText.SetFontSize(FontSizeType.Large);
        TitleText.TypeText(true);

        CreateStatsPanels();
        // Starts on the last page. With 3 pages the holder goes to -3000, which brings page 2 (at
        // +3000) to the centre and matches the selector being set to count - 1 in
        // RoutineShowStats.
        StatsPanelHolder.SetPosition(new Vector2((StatsPanel.Length - 1) * -StatsPanelSpacingX, 0f));

        ShowStats(new Vector2(0f, 195f), false);
        StartCoroutine(RoutineShowStats());
    }

    protected override void CreateStatsPanels()
    {
        GameData tempData;
        // Pages are created only when the save slot passes the completion-data check, one page per
        // entry in data.
        if (GameSaver.CheckCompletionData(SaveSlot, out var data, out tempData))
        {
            StatsPanel = new UIElement[data.Count];
            for (int i = 0; i < StatsPanel.Length; i++)
            {
                StatsPanel[i] = UISystem.CreateInvisiblePanel(StatsPanelHolder.transform,
                    Vector2.right * StatsPanelSpacingX * i, AnchorMiddle);
            }
        }
    }

    private IEnumerator RoutineShowStats()
    {
        yield return new WaitForSeconds(1.7f);
        BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -250f), AnchorMiddle, true, BackButtonPressed, 400f);
        // A page selector is added only when there are two or more pages. Each arrow entry is
        // labelled "n / count" and hands changes to PageChanged.
        if (StatsPanel.Length > 1)
        {
            int count = StatsPanel.Length;
            MenuOption option = CreateMenuOption("", BasePanel.transform, Vector2.zero);
            option.ConvertToArrowOption(40f);
            for (int i = 0; i < count; i++)
            {
                option.AddArrowOption(new InnerOptionData(string.Concat(i + 1, " / ", count), FontSizeType.Normal, PageChanged));
            }

            option.ArrowText.SetToLatinFont();
            option.SetOptionArrowCurrent(count - 1, false);
            BasePanel.AddMenuOptionToPanelAsList(option);
        }

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
        BasePanel.Open();
    }

    private void PageChanged(int i)
    {
        Vector2 newPos = new Vector2(i * -StatsPanelSpacingX, 0f);
        StatsPanelHolder.MovePosition(StatsPanelHolder.Position, newPos, 0.175f, EaseType.EaseInOutSine, true);
    }

    protected override void BackButtonPressed()
    {
        // GoBack runs as the panel's closed callback, so the next menu opens only after the close
        // finishes.
        BasePanel.ClosedFunction = GoBack;
        Close();
    }

    private void GoBack() => UISystem.OpenMenu(MenuType.StartNewGamePlus, true);

    public override void Close()
    {
        // The IsActive check stops a repeated Close from running the base close and title fade a
        // second time.
        if (IsActive)
        {
            base.Close();
            TitleText.FadeOut(0.2f, true, false);
        }
    }

    #endregion
}
