/*
 * A test stage that pages through a fixed list of dialogue text codes. Each page holds as many
 * codes as there are text boxes. Each box shows the text that XMLReader.GetText returns for its
 * code, and a matching label shows the code itself. Vertical input moves back or forward a whole
 * page. Holding a direction starts RoutineDirHeld, which repeats the move after a delay. When
 * CanPrintTextList is set, Space prints every distinct character of XMLReader.GetAllText() to the
 * console. Awake must fill TextCodeList and initiate the boxes before the first DisplayTextPage
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DialogueTestStage : Stage 
{
    /// <summary>
    /// Each box shows one code of the current page, and the number of boxes sets the page size.
    /// </summary>
    [SerializeField]
    private List<TextBox> TextBoxList = null;

    /// <summary>
    /// DisplayTextPage indexes this list in step with TextBoxList, so it needs at least as many
    /// entries as there are boxes.
    /// </summary>
    [SerializeField]
    private List<UIText> TextCodeDisplayList = null;

    [SerializeField]
    private bool CanPrintTextList = true;

    /// <summary>
    /// Ordered codes that the page window slides over; a page shows TextBoxTotal consecutive
    /// entries starting at TextCurrent.
    /// </summary>
    private List<string> TextCodeList { get; set; }
    private int TextBoxTotal { get; set; }
    /// <summary>
    /// Start index of the current page; it begins at 0, and MoveThroughText clamps it to the range
    /// 0 to TextCodeList.Count - TextBoxTotal.
    /// </summary>
    private int TextCurrent { get; set; }
    /// <summary>
    /// Passed to the string overloads of StartCoroutine and StopCoroutine, so it must match the
    /// RoutineDirHeld method name exactly; the string form is what lets Update stop the running
    /// repeater.
    /// </summary>
    private const string ROUTINE_DIR_HELD = "RoutineDirHeld";

    /// <summary>
    /// Last quantized direction, compared each frame so a page move fires once per change rather
    /// than every frame.
    /// </summary>
    private Vector2Int DirHeld { get; set; }
    private AxisData AxisData { get; set; }

    protected override void Awake()
    {
        base.Awake();

        TextCodeList = new List<string>()
        {
            // INTRO
            "INTRO_0_00", 
            "INTRO_0_01",  
            "INTRO_0_02",  
            "INTRO_0_03", 
            "INTRO_1_00",  
            "INTRO_1_01",  
            "INTRO_2_00",  
            "INTRO_2_01",  
            "INTRO_3_00",  
            "INTRO_3_01",

            "SP_INTRO_00",
            "SP_INTRO_01",
            "SP_LP_MISS",
            "SP_BASE_00",
            "SP_BASE_01",
            "SP_INNER_00",
            "SP_ANGEL_00",
            "SP_JQ_SHIELD",
            "SP_JQ_DEFEAT_00",
            "SP_JQ_DEFEAT_01",

            "RU_INTRO_00",
            "RU_BREAKIN_00",
            "RU_BREAKIN_01",
            "RU_PRE_CORE_00",
            "RU_FIST_00",             
            "RU_FIST_01",
            "RU_CORE_DEFEATED_00",    
            "RU_CORE_DEFEATED_01",   
            "RU_CORE_ESCAPED_00", 
            "RU_TOWER_APPROACH_00",
            "RU_ANVIN_INTRO_00",    
            "RU_ANVIN_DEFEATED_00",
            "PT_NEST_00", 
            "PT_KYKRIS_00", 
            "PT_BURN",    
            "PT_TYCRID_INTRO_00",
            "PT_TYCRID_INTRO_00",             
            "PT_RUINS_00",            
            "PT_TYCRID_DEFEATED_00",         
            "PT_TYCRID_DEFEATED_01",

            "OC_MINES_00",
            "OC_CARNACK_INTRO_00",      
            "OC_CARNACK_INTRO_01",      
            "OC_CARNACK_INTRO_02",      
            "OC_CARNACK_INTRO_10",                          
            "OC_CARNACK_INTRO_20",      
            "CARNACK_SWORDLOCK_0",      
            "CARNACK_SWORDLOCK_1",      
            "OC_CARNACK_DEFEATED_00",
            "OC_STORM_00",
            "OC_STORM_01",
            "OC_VYKHAM_INTRO_00",
            "OC_VYKHAM_INTRO_01",    
            "OC_VYKHAM_DEFEATED_00",

            "OUT_RES_00",
            "OUT_XYLA_INTRO_00", 
            "OUT_XYLA_INTRO_01", 
            "OUT_XYLA_INTRO_02", 
            "OUT_XYLA_INTRO_10", 
            "OUT_XYLA_TUNNEL_00", 
            "OUT_XYLA_TUNNEL_01", 
            "OUT_XYLA_TUNNEL_10", 
            "OUT_XYLA_TUNNEL_20", 
            "OUT_HANGAR_00", 
            "OUT_HANGAR_01", 
            "OUT_HANGAR_02", 
            "OUT_HANGAR_03", 
            "OUT_HANGAR_04", 
            "OUT_HANGAR_05", 
            "OUT_HANGAR_06", 
            "OUT_HANGAR_07", 
            "OUT_HANGAR_20", 
            "OUT_HANGAR_30", 
            "OUT_HANGAR_31", 
            "OUT_HANGAR_32", 
            "OUT_HANGAR_33",
            "HERRICK_0",
            "HERRICK_1",
            "HERRICK_2",
            "HERRICK_SWORDLOCK_0",
            "HERRICK_SWORDLOCK_1",    
            "HERRICK_FP_0",
            "OUT_BATTLE_00",
            "OUT_BATTLE_10",     
            "HERRICK_DEATH_0",
            "HERRICK_DEATH_1",      
            "OUT_HANGAR_60", 
            "OUT_HANGAR_61", 
            "OUT_HANGAR_62",   
            "OUT_HANGAR_61_ALT",
            "OUT_HANGAR_62_ALT",

            "WA_INTRO_00",
            "WA_INTRO_01",
            "WA_MEGASHIP_00",
            "WA_AIRSTRIKE_00",
            "WA_WALL_0_00",     
            "WA_WALL_0_01",
            "XY_ATK_00",
            "XY_ATK_01",      
            "XY_ATK_FAIL", 
                                      
            "WA_WALL_1_00",
            "WA_WALL_1_01",        
            "WA_WALL_1_02",        
            "WA_WALL_1_03",                  
                                    
            "WA_WALL_2_00",
            "WA_WALL_2_01",            
            "WA_WALL_2_02",              
            "WA_WALL_2_03",              

            "WA_WALL_3_00",

            "WA_TOP_0_00",     
            "WA_TOP_0_01",
            "WA_TOP_0_02",

            "GAR_CLAW_0",
            "GAR_SWORDLOCK_0",
            "GAR_SWORDLOCK_1",
            "WA_TOP_1_00", 

            "WA_TOP_2_00",
            "WA_TOP_2_01",
            "WA_TOP_2_02",
            "WA_TOP_2_04",

            "FT_0_00",
            "KV_INTRO_00",
            "KV_INTRO_01",
            "KV_INTRO_02",

            "ZH_INTRO_0",
            "ZH_INTRO_1",
            "ZH_INTRO_2",
            "ZH_SUM_KYK",
            "ZH_SUM_TYC",
            "ZH_TYC_DEFEAT",
            "ZH_SWORDLOCK_0",
            "ZH_SWORDLOCK_1",
            "ZH_DEFEAT_0",

            "SE_SQ_00",
            "SE_SQ_01",  

            "DRG_INTRO_00",
            "DRG_INTRO_01",  
            "DRG_INTRO_02",  
            "DRG_INTRO_03",  
            "DRG_INTRO_04",  
            "DRG_INTRO_05",  
            "DRG_BATTLE_00",   
            "DRG_BATTLE_01",   
            "VROLL_KILL_00",   
            "VROLL_KILL_01",  

            "VROLL_END_00",
            "VROLL_END_10",
            "VROLL_END_11",

            "END_00", 
            "END_01", 
            "END_02", 
            "END_03",
            "END_04",
            "END_05",  

            "TUT_Landing_00",
            "TUT_Landing_01",
            "TUT_Landing_02_0",
            "TUT_Landing_02_1"
        };

        // The page size is cached here, so boxes added to the list later would not change it.
        TextBoxTotal = TextBoxList.Count;
        // Four-direction axis data turns the analog vector into a single grid direction in Update.
        AxisData = AxisDictionary.AxisDataDictionary[AxisConstraintType.Four_Directions];

        foreach (var code in TextCodeDisplayList)
        {
            code.Initiate(UISystem);
        }

        foreach (var box in TextBoxList)
        {
            box.Initiate(UISystem);
            // Boxes are opened up front so the first page is visible straight after Awake.
            box.Open(true);
        }

        // Shows the first page, since TextCurrent is still 0.
        DisplayTextPage();
    }

    protected override void Update()
    {
        base.Update();

        // The Y axis is negated before quantizing, so the sign MoveThroughText sees is the
        // opposite of InputManager.GetAxisY().
        var axisVec = new Vector2(InputManager.GetAxisX(), -InputManager.GetAxisY());
        var dir = Vector2Int.zero;

        // A 0.25 dead zone: input such as (0.2, 0.1), with magnitude about 0.22, stays zero and
        // counts as released.
        if (axisVec.magnitude > 0.25f)
        {
            dir = AxisData.GetInputDirFromDir(axisVec);
        }

        // Acts only on a change of direction. Stopping the old repeater first keeps two coroutines
        // from scrolling at once, and a change to zero simply ends the repeat.
        if (DirHeld != dir)
        {
            DirHeld = dir;
            StopCoroutine(ROUTINE_DIR_HELD);

            if (dir != Vector2Int.zero)
            {
                // The first move happens right away here, and the coroutine only supplies the
                // later repeats.
                StartCoroutine(ROUTINE_DIR_HELD, dir);
                MoveThroughText(dir);
            }
        }

        if (CanPrintTextList)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                var list = new List<string>();
                var text = XMLReader.GetAllText();
                var printText = "";
                var count = 0;
                var max = 400;

                // Collects characters in first-seen order; list.Contains is a linear scan, so each
                // new character checks every one already found.
                foreach (var c in text)
                {
                    var s = c.ToString();
                    if (!list.Contains(s))
                    {
                        list.Add(s);
                        printText += s;
                        count++;

                        // Every 400 new unique characters, the gathered chunk is printed and a new
                        // one begins.
                        if (count == max)
                        {
                            count = 0;
                            print(printText);
                            printText = "";
                        } 
                    }
                }

                // Prints the last partial chunk, which is empty when the total was an exact
                // multiple of 400.
                print(printText);
            }
        }
    }

    /// <summary>
    /// Reads only the y component, so left and right directions do nothing, and it moves by a whole
    /// page each time.
    /// </summary>
    private void MoveThroughText(Vector2Int axis)
    {
        if (axis.y == -1)
        {
            TextCurrent -= TextBoxTotal;
            // For example, TextCurrent 3 with 4 boxes becomes -1 and is clamped to 0, so going
            // back from a partial offset lands on the first page.
            if (TextCurrent < 0) 
                TextCurrent = 0;

            DisplayTextPage();
        }
        else if (axis.y == 1)
        {
            TextCurrent += TextBoxTotal;
            // Clamps to the last full page: with 200 codes and 4 boxes, the largest start is 196,
            // so stepping forward from 194 stops at 196.
            if (TextCurrent > TextCodeList.Count - TextBoxTotal) 
                TextCurrent = TextCodeList.Count - TextBoxTotal;

            DisplayTextPage();
        }
    }

    /// <summary>
    /// Box i gets the text for code TextCurrent + i, and label i shows that code's name.
    /// </summary>
    private void DisplayTextPage()
    {
        int index = 0; 
        foreach (var textBox in TextBoxList)
        {
            var listIndex = TextCurrent + index;
            textBox.SetTextTest(XMLReader.GetText(TextCodeList[listIndex]));
            TextCodeDisplayList[index].TextMesh.text = TextCodeList[listIndex];
            index++;
        }
    }

    /// <summary>
    /// Runs until Update stops it by name. It uses unscaled time, so repeating still works when
    /// Time.timeScale is 0.
    /// </summary>
    private IEnumerator RoutineDirHeld(Vector2Int axis)
    {
        const float autoCycleWait = 0.62f;
        const float autoCycleInterval = 0.07f;
        var counter = 0f;
        // Starting above the interval makes the first check after the 0.62 s wait fire at once;
        // after that the page moves every 0.07 s while the direction is held.
        var cycleCounter = autoCycleInterval + autoCycleInterval; // Need to move once, and then continue scrolling

        while (true)
        {
            counter += Time.unscaledDeltaTime;
            if (counter >= autoCycleWait)
            {
                cycleCounter += Time.unscaledDeltaTime;
                if (cycleCounter >= autoCycleInterval)
                {
                    cycleCounter = 0f;
                    MoveThroughText(axis);
                }
            }
            yield return null;
        }
    }
}
