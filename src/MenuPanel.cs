/*
 * Builds and drives a vertical list or grid menu on a panel that grows as content is added:
 * elements are placed top-down at a falling CurrentY, and each step enlarges the panel height.
 * Initiate wires the 1D handlers, and SetTo2D swaps in grid handlers, so SetTo2D must come after
 * Initiate. SetupMenuPanel registers the panel with its parent menu before options are added. A
 * page limit splits 1D lists into pages that share the same vertical positions. After entry,
 * RoutineInput polls the stick and buttons each frame while the panel is active and the menu is
 * not busy, routing moves, confirm and hold to the delegates chosen at setup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuPanel : PanelBase
{
    // Literals
    const float HeaderOffsetY			= -40f;
    const float OptionSpacingY			= -35f;

    // Properties
    float _CurrentY;

    // Constants copy
    const string ROUTINE_DIR_HELD	= "RoutineDirHeld";

    /// <summary>
    /// Padding added below the lowest content when the panel height is derived from CurrentY;
    /// standard options set it to 5.
    /// </summary>
    float EndScaleAddition
    {
        get;
        set;
    }
    AxisData AxisData
    {
        get;
        set;
    }
    UIText HeaderText
    {
        get;
        set;
    }
    float CurrentY
    {
        get
        {
            return _CurrentY;
        }
        set
        {
            _CurrentY = value;

            // Each assignment also grows the panel to fit. Example: with EndScaleAddition 5,
            // setting CurrentY to -110 needs height 115, so a panel 80 tall becomes 115, while a
            // panel already 120 tall stays as it is; height never shrinks here.
            float requiredScaleY = -value + EndScaleAddition;
            if(ScaleY < requiredScaleY)
            {
                ScaleY = requiredScaleY;

                // The page label sits under the bottom edge, so it has to move whenever the height
                // grows.
                if(PageText != null)
                {
                    UpdatePageTextPosition();
                }
            }
        }
    }
    Function BackFunction
    {
        get;
        set;
    }
    bool BecomeActiveAfterGrowing
    {
        get;
        set;
    }

    // Dir held
    Vector2Int DirHeld
    {
        get;
        set;
    }

    // Panel 1D system
    public List<MenuOption> MenuOptionList1D
    {
        get;
        set;
    }
    // Current slot in the current panel
    public int OptionCurrentSlot1D
    {
        get;
        set;
    }
    /// <summary>
    /// The List indexer throws when the slot is out of range, so OptionCurrentSlot1D must stay
    /// within MenuOptionList1D.
    /// </summary>
    MenuOption OptionCurrent1D
    {
        get
        {
            return MenuOptionList1D[OptionCurrentSlot1D];
        }
    }
    MenuBase ParentMenu
    {
        get;
        set;
    }

    // Panel 2D system
    MenuOption[][] MenuOptionList2D
    {
        get;
        set;
    }
    public Vector2Int OptionCurrentSlot2D
    {
        get;
        set;
    }
    /// <summary>
    /// Indexed as [column][row]; an empty cell reads as null.
    /// </summary>
    MenuOption OptionCurrent2D
    {
        get
        {
            return MenuOptionList2D[OptionCurrentSlot2D.x][OptionCurrentSlot2D.y];
        }
    }
    MenuDimensionType DimensionType
    {
        get;
        set;
    }


    // Set at setup depending on what type of panel it is (1d or 2d)
    FunctionVector2Int MoveThroughMenuFunction
    {
        get;
        set;
    }
    public Function FinishedOpeningFunction
    {
        get;
        set;
    }
    Function ConfirmPressedFunction
    {
        get;
        set;
    }
    Function ConfirmHeldFunction
    {
        get;
        set;
    }
    Function EnterAllElementsFunction
    {
        get;
        set;
    }
    FunctionBool ExitAllElementsFunction
    {
        get;
        set;
    }
    FunctionInt SidewaysFunction
    {
        get;
        set;
    }

    // Pagination
    int OptionAddedCounter
    {
        get;
        set;
    }
    int ItemsPerPageLimit
    {
        get;
        set;
    }
    int PageCurrent
    {
        get;
        set;
    }
    int PageTotal
    {
        get;
        set;
    }
    UIText PageText
    {
        get;
        set;
    }
    OptionArrow ArrowLeft
    {
        get;
        set;
    }
    OptionArrow ArrowRight
    {
        get;
        set;
    }
    bool NextOptionWillCreateNewPage
    {
        get;
        set;
    }


    /// <summary>
    /// Points every handler at its 1D variant. EnterAllElementsFunction and ExitAllElementsFunction
    /// stay unset until SetTo2D, so EnterAllElements and ExitAllElements are only for panels set to
    /// 2D.
    /// </summary>
    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        // Looked up once here, then used by RoutineInput to snap stick input to a grid direction.
        AxisData = uiSystem.Stage.AxisDictionary.AxisDataDictionary[AxisConstraintType.Four_Directions];

        // Panel specifics
        // 1D
        MoveThroughMenuFunction	= MoveThroughMenu1D;
        FinishedOpeningFunction	= FinishedOpening1D;
        ConfirmPressedFunction	= ConfirmPressed1D;
        ConfirmHeldFunction		= ConfirmHeld1D;
        MenuOptionList1D		= new List<MenuOption>();
    }
    /// <summary>
    /// Must run after Initiate, because Initiate rewrites the handlers with the 1D versions. Builds
    /// a jagged grid of size.x columns, each size.y cells tall, all null until
    /// AddMenuOptionToPanel2D fills them. The cursor starts at (0,0), which FinishedOpening2D
    /// highlights, so that cell should hold an option.
    /// </summary>
    public void SetTo2D(Vector2Int size)
    {
        OptionCurrentSlot2D		= new Vector2Int(0, 0);
        DimensionType			= MenuDimensionType.TwoDimensional;
        MoveThroughMenuFunction	= MoveThroughMenu2D;
        FinishedOpeningFunction	= FinishedOpening2D;
        ConfirmPressedFunction	= ConfirmPressed2D;
        ConfirmHeldFunction		= ConfirmHeld2D;
        EnterAllElementsFunction= EnterAllElements2D;
        ExitAllElementsFunction	= ExitAllElements2D;

        MenuOptionList2D = new MenuOption[size.x][];
        for(int x = 0 ; x < size.x ; x++)
        {
            MenuOptionList2D[x] = new MenuOption[size.y];
        }
    }
    /// <summary>
    /// Also resets pagination to a single page, so call this before any Add method. The
    /// registration in the parent's MenuPanelList is undone by Close, ExitPanel and
    /// ExitAllElements.
    /// </summary>
    public void SetupMenuPanel(MenuBase parentMenu, bool becomeActive, Function backFunction, float width)
    {
        ParentMenu					= parentMenu;
        BecomeActiveAfterGrowing	= becomeActive;
        Width						= width;
        BackFunction				= backFunction;

        PageTotal					= 1;
        NextOptionWillCreateNewPage	= false;

        ParentMenu.MenuPanelList.Add(this);
    }
    public void SetupForStandardOptions()
    {
        // Puts the layout cursor just under the header. This is also called when a new page
        // begins, so each page reuses the same positions.
        CurrentY			= HeaderOffsetY;
        EndScaleAddition	= 5f;
    }
    public void SetupForCustomOptions(float optionSpacing)
    {
        CurrentY = 0f;
    }
    /// <summary>
    /// Removal must come before base.Close, which clears IsActive; an inactive panel counts as
    /// already removed.
    /// </summary>
    public override void Close()
    {
        if(IsActive)
        {
            ParentMenu.MenuPanelList.Remove(this);
        }

        base.Close();
    }
    
    /// <summary>
    /// Unlike Open, this slides the panel in at full height instead of growing it. Input starts
    /// only after the 0.2 second entry, once RoutineActivateAfterEntry sets IsActive.
    /// </summary>
    public void EnterPanel(Vector2 entryDir, float distance = 600f)
    {
        IsVisible = true;

        ShowAllElements(true);
        SetSize(new Vector2(Width, ScaleY));

        float duration	= 0.2f;
        EntryDir		= entryDir;
        Enter(duration, distance);

        StartCoroutine(RoutineActivateAfterEntry(duration));
    }
    /// <summary>
    /// Does nothing while inactive, so a second call during the exit animation is ignored. The
    /// panel leaves the parent menu at once, and clearing IsActive ends the input loops on their
    /// next frame. With destroyAtEnd, the panel and its elements are destroyed when the 0.2 second
    /// exit ends.
    /// </summary>
    public void ExitPanel(Vector2 exitDir, bool destroyAtEnd = true, float distance = 600f)
    {
        if(IsActive)
        {
            ParentMenu.MenuPanelList.Remove(this);

            float duration	= 0.2f;
            IsActive		= false;
            EntryDir		= -exitDir;
            Exit(duration, distance);

            if(destroyAtEnd)
            {
                StartCoroutine(RoutineFinishAfterExit(duration));
            }
        }
    }
    public void EnterAllElements()
    {
        EnterAllElementsFunction.Invoke();
    }
    public void ExitAllElements(bool destroyAtEnd = true)
    {
        if(IsActive)
        {
            ParentMenu.MenuPanelList.Remove(this);

            IsActive = false;

            ExitAllElementsFunction.Invoke(destroyAtEnd);
        }
    }
    /// <summary>
    /// Animates each grid option instead of the panel, which is hidden. One option may fill several
    /// cells, so alreadyAdded makes each option enter only once.
    /// </summary>
    void EnterAllElements2D()
    {
        IsVisible			= false;
        float duration		= 0.2f;

        List<MenuOption> alreadyAdded = new List<MenuOption>();

        for(int x = 0 ; x < MenuOptionList2D.Length ; x++)
        {
            for(int y = 0 ; y < MenuOptionList2D[x].Length ; y++)
            {
                if(MenuOptionList2D[x][y] != null && !alreadyAdded.Contains(MenuOptionList2D[x][y]))
                {
                    MenuOptionList2D[x][y].Enter(duration, DefaultEntryDistance);
                    alreadyAdded.Add(MenuOptionList2D[x][y]);
                }
            }
        }

        StartCoroutine(RoutineActivateAfterEntry(duration));
    }
    /// <summary>
    /// Same de-duplication as entry, so an option spanning several cells exits once.
    /// </summary>
    void ExitAllElements2D(bool destroyAtEnd)
    {
        float duration		= 0.2f;

        List<MenuOption> alreadyAdded = new List<MenuOption>();

        for(int x = 0 ; x < MenuOptionList2D.Length ; x++)
        {
            for(int y = 0 ; y < MenuOptionList2D[x].Length ; y++)
            {
                if(MenuOptionList2D[x][y] != null && !alreadyAdded.Contains(MenuOptionList2D[x][y]))
                {
                    MenuOptionList2D[x][y].Exit(duration, DefaultEntryDistance);
                    alreadyAdded.Add(MenuOptionList2D[x][y]);
                }
            }
        }

        if(destroyAtEnd)
        {
            StartCoroutine(RoutineFinishAfterExit(duration));
        }
    }
    /// <summary>
    /// The realtime wait lets entry finish while Time.timeScale is zero. IsActive must be set
    /// before PanelFinishedOpening, because the input loop it starts runs only while IsActive is
    /// true.
    /// </summary>
    IEnumerator RoutineActivateAfterEntry(float duration)
    {
        yield return new WaitForSecondsRealtime(duration);

        IsActive = true;

        PanelFinishedOpening();
    }
    IEnumerator RoutineFinishAfterExit(float duration)
    {
        yield return new WaitForSecondsRealtime(duration);

        PanelFinishedClosing();
    }

    // Virtuals
    protected override void ShowAllElements(bool com)
    {
        // With several pages, showing reveals only the current page's 1D options through
        // UpdatePageVisibility, not every element. Hiding still hides everything.
        if(PageTotal == 1)
        {
            base.ShowAllElements(com);
        }
        else
        {
            if(com)
            {
                UpdatePageVisibility();
            }
            else
            {
                base.ShowAllElements(com);
            }
        }

        if(HeaderText != null)
        {
            HeaderText.IsVisible = com;
        }
    }
    /// <summary>
    /// A panel set up with becomeActive false neither releases MenuBusy nor starts input here;
    /// RestoreControl can start input later.
    /// </summary>
    protected override void PanelFinishedOpening()
    {
        if(BecomeActiveAfterGrowing)
        {
            UISystem.MenuBusy = false;
            FinishedOpeningFunction.Invoke();
        }
    }
    void FinishedOpening1D()
    {
        if(MenuOptionList1D != null && MenuOptionList1D.Count > 0) // Some panels don't have options
        {
            MenuOptionList1D[OptionCurrentSlot1D].Highlight(true);

            // Get controlls
            StartCoroutine(RoutineInput());
        }
    }
    void FinishedOpening2D()
    {
        MenuOptionList2D[OptionCurrentSlot2D.x][OptionCurrentSlot2D.y].Highlight(true);

        // Get controlls
        StartCoroutine(RoutineInput());
    }
    /// <summary>
    /// After the base reports through ClosedFunction, destroys every registered element, including
    /// the page label and arrows, and then the panel's own GameObject.
    /// </summary>
    protected override void PanelFinishedClosing()
    {
        base.PanelFinishedClosing();

        if(UIElementList != null)
        {
            int count = UIElementList.Count;
            for(int i = 0 ; i < count ; i++)
            {
                Destroy(UIElementList[i].gameObject);
            }
        }

        Destroy(gameObject);
    }

    // Pagination
    public void UpdatePageCurrent()
    {
        UpdatePageVisibility();
        UpdatePageText();
    }
    public void SetItemsPerPageLimit(int itemsPerPage)
    {
        ItemsPerPageLimit = itemsPerPage;
    }
    void UpdatePageText()
    {
        // Pages are stored from zero and shown from one, e.g. PageCurrent 1 of 3 reads "2 / 3".
        PageText.TextMesh.text = (PageCurrent + 1).ToString() + " / " + PageTotal;
    }
    void UpdatePageTextPosition()
    {
        // Places the label 25 units below the panel's bottom edge.
        PageText.SetPosition(new Vector2(0f, -ScaleY - 25f));
    }
    /// <summary>
    /// Example: with a limit of 5, page 1 shows options 5 to 9 and hides all the others.
    /// </summary>
    void UpdatePageVisibility()
    {
        int count = 0;
        int start = PageCurrent * ItemsPerPageLimit;
        int end	 = start + ItemsPerPageLimit;

        foreach(MenuOption option in MenuOptionList1D)
        {
            if(count >= start && count < end)
            {
                option.IsVisible = true;
            }
            else
            {
                option.IsVisible = false;
            }

            count++;
        }
    }
    /// <summary>
    /// The counting loop gives OptionCurrentSlot1D divided by ItemsPerPageLimit, rounded down: slot
    /// 7 with a limit of 5 lands on page 1. Single-page panels are left untouched.
    /// </summary>
    public void SetPageFromCurrentSlot()
    {
        if(PageTotal > 1)
        {
            int slotCounter = 0;
            int i			= 0;
            PageCurrent		= 0;

            while(i < OptionCurrentSlot1D)
            {
                slotCounter++;
                i++;

                if(slotCounter == ItemsPerPageLimit)
                {
                    PageCurrent++;
                    slotCounter = 0;
                }
            }
            UpdatePageCurrent();
        }
    }

    /// <summary>
    /// The header is placed at the current cursor, so add it right after SetupForStandardOptions
    /// and before any options. A two-line title sits 10 units lower and uses 52.5 units of height
    /// instead of 35.
    /// </summary>
    public void AddTitleToPanel(string str, bool has2Lines = false, float width = 485f)
    {
        float textOffset = 0f;
        if(has2Lines)
        {
            textOffset = -10f;
        }

        HeaderText = UISystem.CreateText(str, transform, new Vector2(0f, CurrentY + textOffset), new Vector2(0.5f, 1f), TextColourType.Orange).GetComponent<UIText>();

        HeaderText.TextMesh.fontStyle = FontStyles.SmallCaps;
        HeaderText.IsVisible = false;

        if(has2Lines)
        {
            HeaderText.TextMesh.enableWordWrapping	= true;
            HeaderText.SetSize(new Vector2(width, 0f));

            HeaderText.TextMesh.lineSpacing = -12f;

            CurrentY += (OptionSpacingY - 17.5f);
        }
        else
        {
            CurrentY += OptionSpacingY;
        }
    }
    /// <summary>
    /// Keeps the text's own x and puts it at the cursor. It stays hidden until ShowAllElements.
    /// </summary>
    public void AddTextToPanel(UIText uiText, float spacing = OptionSpacingY)
    {
        UIElementList.Add(uiText);

        uiText.SetPosition(new Vector2(uiText.Position.x, CurrentY));
        uiText.IsVisible = false;

        CurrentY += spacing;
    }
    public void AddOptionSpacing(float multiplier = 1f)
    {
        CurrentY += OptionSpacingY * multiplier;
    }
    /// <summary>
    /// Page breaks are deferred: reaching the limit only sets NextOptionWillCreateNewPage, so a
    /// list of exactly limit options keeps one page. Example with a limit of 5: the fifth add sets
    /// the flag, and the sixth raises PageTotal to 2, resets the cursor to -40 and lands at the
    /// same y as the first option.
    /// </summary>
    public void AddMenuOptionToPanelAsList(MenuOption menuOption, float optionSpacingMultiplierY = 1f)
    {
        // More than one page, create arrows et al
        if(NextOptionWillCreateNewPage)
        {
            NextOptionWillCreateNewPage		= false;
            OptionAddedCounter				= 0;
            PageTotal++;


            if(PageText == null)
            {
                // The page label and its two arrows are built only once, at the first page break;
                // later pages just refresh the label's text and position.
                PageText = UISystem.CreateText(null, transform, Vector2.zero, new Vector2(0.5f, 1f), TextColourType.Orange);			
                PageText.SetToLatinFont();
                UIElementList.Add(PageText);


                // Index 0 makes the left arrow at x -40 and index 1 the right arrow at x 40, both
                // children of the page label; the same sign sets each arrow's direction.
                int[] xpos = {-1, 1};
                for(int i = 0 ; i < 2 ; i++)
                {
                    OptionArrow optionArrow = UISystem.CreateUIElement(UISystem.OptionArrowObj, PageText.transform, new Vector2(40f * xpos[i], 0f), new Vector2(0.5f, 0.5f)).GetComponent<OptionArrow>();

                    if(i == 0)
                    {
                        ArrowLeft = optionArrow;
                    }
                    else
                    {
                        ArrowRight = optionArrow;
                    }

                    optionArrow.SetArrowDir(xpos[i]);

                    UIElementList.Add(optionArrow);
                }
            }

            UpdatePageTextPosition();
            UpdatePageText();

            SetupForStandardOptions();
        }

        MenuOptionList1D.Add(menuOption);
        UIElementList.Add(menuOption);

        // Every list option shares x 90.
        menuOption.SetPosition(new Vector2(90f, CurrentY));
        menuOption.IsVisible = false;

        CurrentY += (OptionSpacingY * optionSpacingMultiplierY);
        // A tall option's extra height moves the cursor down beyond the normal spacing.
        CurrentY -= menuOption.MenuPanelExtraHeight;

        OptionAddedCounter++;

        // Pagination
        if(ItemsPerPageLimit > 0)
        {
            // With a limit of 0, the default, the list never paginates.
            if(OptionAddedCounter == ItemsPerPageLimit)
            {
                NextOptionWillCreateNewPage = true;
            }
        }
    }
    /// <summary>
    /// Registers the option for navigation and visibility without moving it, for options the caller
    /// has already placed.
    /// </summary>
    public void AddMenuOptionToPanel(MenuOption menuOption)
    {
        MenuOptionList1D.Add(menuOption);
        UIElementList.Add(menuOption);
    }

    // Custom, for options that are not uniformly spaced
    public void AddCustomMenuOptionToPanelAsList(MenuOption menuOption, float posX, float spacingY)
    {
        MenuOptionList1D.Add(menuOption);
        UIElementList.Add(menuOption);

        
        // Centres the option in a band spacingY tall: with CurrentY 0 and spacing 50 it sits at
        // -25, and the cursor moves to -50.
        menuOption.SetPosition(new Vector2(posX, CurrentY - (spacingY * 0.5f)));
        menuOption.IsVisible = false;
        CurrentY -= spacingY;
    }
    /// <summary>
    /// Only fills the grid. The option is not added to UIElementList, so ShowAllElements and
    /// PanelFinishedClosing leave it alone. The same option may be stored in several cells.
    /// </summary>
    public void AddMenuOptionToPanel2D(MenuOption menuOption, Vector2Int pos2D)
    {
        menuOption.Id2D									= pos2D;
        MenuOptionList2D[pos2D.x][pos2D.y]				= menuOption;
    }
    public void RemoveMenuOptionFromPanel2D(Vector2Int pos2D)
    {
        MenuOptionList2D[pos2D.x][pos2D.y] = null;
    }

    public void AddToCurrentY(float toAdd)
    {
        CurrentY += toAdd;
    }

    /// <summary>
    /// Clears MenuBusy and restarts the input loop, either at once or after waitTime real seconds.
    /// </summary>
    public void RestoreControl(float waitTime = 0f)
    {
        if(Mathf.Approximately(waitTime, 0f)) 
        {
            UISystem.MenuBusy = false;
            StartCoroutine(RoutineInput());
        }
        else
        {
            StartCoroutine(RoutineRestoreControlDelay(waitTime));
        }
    }
    IEnumerator RoutineRestoreControlDelay(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);

        UISystem.MenuBusy = false;
        StartCoroutine(RoutineInput());
    }

    #region INPUT
    /// <summary>
    /// The loop ends as soon as IsActive turns false or MenuBusy is set, so any action that sets
    /// MenuBusy hands input away. RestoreControl or PanelFinishedOpening starts it again.
    /// </summary>
    IEnumerator RoutineInput()
    {
        PlayerInputManager				inputManager	= UISystem.Stage.InputManager;
        Vector2Int axisZero				= new Vector2Int(0, 0);
        DirHeld							= axisZero;

        while(IsActive && !UISystem.MenuBusy)
        {
            // Y is negated here; MoveThroughMenu1D adds axis.y to the slot index, and
            // MoveThroughMenu2D negates it once more.
            Vector2 axis			= new Vector2(inputManager.GetAxisX(), -inputManager.GetAxisY());
            Vector2Int inputDir		= axisZero;
            // Stick deflection of 0.25 or less counts as no direction.
            if(axis.magnitude > 0.25f)
            {
                inputDir = AxisData.GetInputDirFromDir(axis);
            }

            // Only a change of direction moves the cursor. A held direction repeats through
            // RoutineDirHeld, which restarts on every change so its delay begins again.
            if(DirHeld != inputDir)
            {
                DirHeld = inputDir;

                // Unity's StopCoroutine with a name only stops routines started by that name, so
                // the held routine is always started with the string.
                StopCoroutine(ROUTINE_DIR_HELD);

                if(inputDir != axisZero)
                {
                    StartCoroutine(ROUTINE_DIR_HELD, inputDir);
                    MoveThroughMenuFunction(inputDir);
                }
            }


            // Buttons are ignored while a direction is held, so a move and a confirm never happen
            // in the same frame.
            if(DirHeld == axisZero)
            {
                if(inputManager.ConfirmWasPressed)
                {
                    ConfirmPressedFunction();
                }
                else if(inputManager.CancelWasPressed)
                {
                    if(BackFunction != null)
                    {
                        BackFunction();
                    }
                }

                // ConfirmHeldFunction runs on every frame that either button is held, so on the
                // first frame a press and a hold can both fire.
                if(inputManager.ConfirmIsHeld || inputManager.CancelIsHeld)
                {
                    ConfirmHeldFunction();
                }
            }


            yield return null;
        }
    }
    void ConfirmPressed1D()
    {
        OptionCurrent1D.Select();
    }
    void ConfirmPressed2D()
    {
        OptionCurrent2D.Select();
    }
    /// <summary>
    /// Only options flagged CanBeHeld react to a held button.
    /// </summary>
    void ConfirmHeld1D()
    {
        if(OptionCurrent1D.CanBeHeld)
        {
            OptionCurrent1D.ButtonHeld();
        }
    }
    void ConfirmHeld2D()
    {
        if(OptionCurrent2D.CanBeHeld)
        {
            OptionCurrent2D.ButtonHeld();
        }
    }
    /// <summary>
    /// Example: the first move happens at once from RoutineInput, then nothing for 0.62 s. Because
    /// cycleCounter starts at 10, a move comes on that frame and then every 0.07 s after. Unscaled
    /// time keeps the repeat working when Time.timeScale is zero.
    /// </summary>
    IEnumerator RoutineDirHeld(Vector2Int axis)
    {
        float autoCycleWait		= 0.62f;
        float autoCycleInterval = 0.07f;
        float counter			= 0f;
        float cycleCounter		= 10f;

        while(IsActive && !UISystem.MenuBusy)
        {
            counter += Time.unscaledDeltaTime;
            if(counter >= autoCycleWait)
            {
                cycleCounter += Time.unscaledDeltaTime;
                if(cycleCounter >= autoCycleInterval)
                {
                    cycleCounter = 0f;
                    MoveThroughMenuFunction(axis);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Vertical moves change the slot and, with several pages, follow it across pages. Horizontal
    /// moves flip a whole page and keep the row. Diagonal input does neither. Highlight and sound
    /// change only if the current option changed, and horizontal input is then passed on to a
    /// sideways handler.
    /// </summary>
    void MoveThroughMenu1D(Vector2Int axis)
    {
        MenuOption menuOptionPrevious = OptionCurrent1D;

        if(axis.y != 0 && axis.x == 0)
        {
            OptionCurrentSlot1D += axis.y;

            // With a single page, the cursor wraps from last to first and back.
            if(PageTotal == 1)
            {
                if(OptionCurrentSlot1D >= MenuOptionList1D.Count)
                {
                    OptionCurrentSlot1D = 0;
                }
                else if(OptionCurrentSlot1D < 0)
                {
                    OptionCurrentSlot1D = MenuOptionList1D.Count - 1;
                }
            }
            else
            {
                int indexStart = PageCurrent * ItemsPerPageLimit;

                // Moving past the page's last row, or past the list's end, turns to the next page;
                // after the last page it wraps to slot 0 on page 0. Example with a limit of 5 and
                // 12 options: slot 9 down becomes slot 10 on page 2, and slot 11 down wraps to 0.
                if(OptionCurrentSlot1D >= indexStart + ItemsPerPageLimit || OptionCurrentSlot1D >= MenuOptionList1D.Count)
                {
                    PageCurrent++;

                    if(PageCurrent == PageTotal)
                    {
                        PageCurrent = 0;
                        OptionCurrentSlot1D = 0;
                    }

                    UpdatePageCurrent();
                }
                else
                {
                    // Moving above the page's first row turns back a page; from slot 0 this wraps
                    // to the last page and the last option.
                    if(OptionCurrentSlot1D < indexStart)
                    {
                        PageCurrent--;

                        if(PageCurrent < 0)
                        {
                            PageCurrent = PageTotal - 1;
                        }

                        if(OptionCurrentSlot1D < 0)
                        {                
                            OptionCurrentSlot1D = MenuOptionList1D.Count - 1;
                        }
                    }

                    UpdatePageCurrent();
                }
            }
        }

        if(PageTotal > 1 && axis.y == 0 && axis.x != 0)
        {
            int originalPage	= PageCurrent;
            int lastPageIndex	= PageTotal - 1;

            PageCurrent += axis.x;

            if(PageCurrent < 0)
            {
                PageCurrent = lastPageIndex;
            }
            else if(PageCurrent == PageTotal)
            {
                PageCurrent = 0;
            }

            if(axis.x == 1)
            {
                ArrowRight.Press();
            }
            else
            {
                ArrowLeft.Press();
            }

            // These shifts keep the same row within the page. Example with a limit of 5, 12
            // options and 3 pages: slot 11 moving right to page 0 becomes 11 - 10 = 1; slot 4
            // moving left to page 2 becomes 14, clamped to 11; slot 3 moving right to page 1
            // becomes 8.
            if(originalPage == lastPageIndex && PageCurrent == 0)
            {
                OptionCurrentSlot1D -= lastPageIndex * ItemsPerPageLimit;
            }
            else if(originalPage == 0 && PageCurrent == lastPageIndex)
            {
                OptionCurrentSlot1D += lastPageIndex * ItemsPerPageLimit;
                if(OptionCurrentSlot1D >= MenuOptionList1D.Count)
                {
                    OptionCurrentSlot1D = MenuOptionList1D.Count - 1;
                }
            }
            else
            {
                OptionCurrentSlot1D += ItemsPerPageLimit * axis.x;
                if(OptionCurrentSlot1D >= MenuOptionList1D.Count)
                {
                    OptionCurrentSlot1D = MenuOptionList1D.Count - 1;
                }
            }
            

            UpdatePageCurrent();
        }

        if(OptionCurrent1D != menuOptionPrevious)
        {
            menuOptionPrevious.Highlight(false);

            if(MenuOptionList1D.Count > 1)
            {
                SoundPlayer.PlayUISound(CommonSounds.UIMoveSound1);
            }

            OptionCurrent1D.Highlight(true);
        }

        // The option's own sideways handler takes precedence over the panel-wide one set by
        // SetSidewaysFunction.
        if(axis.y == 0 && axis.x != 0)
        {
            if(OptionCurrent1D.SidewaysFunction != null)
            {
                OptionCurrent1D.SidewaysFunction(axis.x);
            }
            else if(SidewaysFunction != null)
            {
                SidewaysFunction(axis.x);
            }
        }
    }
    public void SetSidewaysFunction(FunctionInt sidewaysFunction)
    {
        SidewaysFunction = sidewaysFunction;
    }
    /// <summary>
    /// The slot is neither range-checked nor reflected in the page, so paged lists should call
    /// SetPageFromCurrentSlot afterwards.
    /// </summary>
    public void SetOptionSlot1D(int slot)
    {
        OptionCurrent1D.Highlight(false);

        OptionCurrentSlot1D = slot;

        OptionCurrent1D.Highlight(true);
    }
    public void SetOptionSlot2D(Vector2Int slot)
    {
        OptionCurrent2D.Highlight(false);

        OptionCurrentSlot2D = slot;

        OptionCurrent2D.Highlight(true);
    }

    /// <summary>
    /// Columns clamp at the edges, while rows wrap. If the target cell is empty, the search drops
    /// down that column one cell at a time, with wrap, until it finds an option or has checked as
    /// many cells as the column is tall. Example with 3 rows: moving right from (0,2) onto an empty
    /// (1,2) tries (1,0), then (1,1).
    /// </summary>
    void MoveThroughMenu2D(Vector2Int axis)
    {
        axis.y = -axis.y;

        MenuOption newMenuOption	= null;


        // Init to old pos, in case we don't find any new pos
        Vector2Int newPos	= OptionCurrentSlot2D;


        int currentX	= OptionCurrentSlot2D.x;
        int currentY	= OptionCurrentSlot2D.y;
        bool found		= false;
        int emptyCells	= 0;

        if(axis.y == 0 && axis.x == 0)
        {
            // No search
        }
        else
        {
            while(!found)
            {
                // Get X
                currentX += axis.x;
                if(currentX >= MenuOptionList2D.Length)
                {
                    currentX = MenuOptionList2D.Length - 1;
                }
                if(currentX < 0)
                {
                    currentX = 0;
                }


                // Get Y, with wrap max [0, y-1] / min [ y-1, 0]
                currentY += axis.y;
                if(currentY >= MenuOptionList2D[currentX].Length)
                {
                    currentY -= MenuOptionList2D[currentX].Length;
                }
                if(currentY < 0)
                {
                    currentY += MenuOptionList2D[currentX].Length;
                }


                // We have found a new target if there is a menuOption in (currentY, currentX)
                MenuOption newTry = MenuOptionList2D[currentX][currentY];
                if(newTry != null)
                {
                    found = true;
                    // Landing back on the current option, e.g. pushing past a clamped edge, ends
                    // the search with no change.
                    if(newTry != OptionCurrent2D)
                    {
                        newPos			= new Vector2Int(currentX, currentY);
                        newMenuOption	= newTry;
                    }
                }
                // Otherwise we continue to search downwards in the same column
                else
                {
                    axis		= new Vector2Int(0, 0);
                    currentY++;

                    // Every cell of this column is empty, so stay on the current option
                    emptyCells++;
                    if(emptyCells >= MenuOptionList2D[currentX].Length)
                    {
                        break;
                    }
                }
            }
        }

        // Unlike the 1D version, the sound plays on every move that finds a new option.
        if(newMenuOption != null)
        {
            OptionCurrent2D.Highlight(false);

            OptionCurrentSlot2D = newPos;

            OptionCurrent2D.Highlight(true);

            SoundPlayer.PlayUISound(CommonSounds.UIMoveSound1);
        }
    }
    #endregion

}
