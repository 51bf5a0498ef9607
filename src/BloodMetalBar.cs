/*
 * Displays blood metal as a bar and a number. AddBloodMetal stores the target value and writes the
 * clamped true total as text. Update eases a catch-up value toward that target each frame, and the
 * catch-up setter turns it into the bar fill. UpdateThreatLevel recolours the bar from ColorArray;
 * at the top level it also starts a pulse to white that runs while the game data's threat level
 * stays 5.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BloodMetalBar : ProgressBar
{
    [SerializeField]
    private UIText BloodMetalText;

    private float _BloodMetalCatchUp;
    private float BloodMetalCatchUp
    {
        get
        {
            return _BloodMetalCatchUp;
        }

        set
        {
            _BloodMetalCatchUp = value;
            float fillAmount = value;

            // These loops cut the value down to its last hundred, so the bar shows progress within
            // the current block of 100. For example, 12345 becomes 2345, then 345, then 45, giving
            // a fill of 0.45. An exact multiple such as 200 stops at 100 and shows a full bar.
            while(fillAmount > 10000)
            {
                fillAmount -= 10000;
            }

            while(fillAmount > 1000)
            {
                fillAmount -= 1000;
            }

            while(fillAmount > 100)
            {
                fillAmount -= 100;
            }

            BarImage.fillAmount = fillAmount * 0.01f;
        }
    }

    private int BloodMetalCurrent { get; set; }

    private CurrentGameData CurrentGameData { get; set; }

    [SerializeField]
    private Color[] ColorArray;

    private const float CatchUpSpeed = 13.0f;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        CurrentGameData = UISystem.Stage.CurrentGameData;
    }

    public void AddBloodMetal(int bloodMetalValue, bool instant)
    {
        BloodMetalCurrent = bloodMetalValue;

        int textValue = Mathf.Clamp(CurrentGameData.TrueBloodMetal, 0, Constants.Upgrade.TrueBloodMetalLimit);

        BloodMetalText.TextMesh.text = Calculations.GetTripleDigitValue(textValue);

        if(instant)
        {
            // The instant case jumps straight to the target; otherwise Update lerps toward it,
            // closing a share of the gap equal to delta times 13 each frame.
            BloodMetalCatchUp = (float)bloodMetalValue;
        }
    }

    private void Update()
    {
        if(BloodMetalCatchUp != BloodMetalCurrent)
        {
            BloodMetalCatchUp = Mathf.Lerp(BloodMetalCatchUp, (float)BloodMetalCurrent, Time.unscaledDeltaTime * CatchUpSpeed);
        }
    }

    public void UpdateThreatLevel(int riskLevel)
    {
        // riskLevel is expected to be 0 or more, and ColorArray needs at least five entries, since
        // index 4 is used for every level of 5 and above.
        if(riskLevel < 5)
        {
            BarImage.color = ColorArray[riskLevel];
        }
        else
        {
            BarImage.color = ColorArray[4];

            // Glowing Colour at Max Risk Level
            StartCoroutine(RoutineMaximumThreatGlow());
        }
    }

    private IEnumerator RoutineMaximumThreatGlow()
    {
        Color colorStart = ColorArray[4];
        Color colorEnd = Color.white;

        float glowDuration = 0.2f;
        float glowTimer = 0.0f;
        float glowTarget = 1.0f;

        while(CurrentGameData.ThreatLevel == 5)
        {
            glowTimer = Mathf.MoveTowards(glowTimer, glowTarget, Time.deltaTime / glowDuration);
            BarImage.color = Color.Lerp(colorStart, colorEnd, glowTimer);

            if(Mathf.Approximately(glowTimer, glowTarget))
            {
                if(Mathf.Approximately(glowTarget, 1.0f))
                {
                    glowTarget = 0.0f;
                }
                else
                {
                    glowTarget = 1.0f;
                }
            }

            yield return null;
        }
    }

}
