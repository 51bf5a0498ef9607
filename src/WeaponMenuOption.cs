/*
 * A menu option that shows either a weapon, with its small icon, localized name and a row of rank
 * icons, or a module, with its icon and name or a "none" entry. SetWeapon and SetModule store the
 * data along with highlight and select callbacks; highlighting passes the stored data to whichever
 * highlight callbacks are set, and selection does the same with the select callbacks. Rank icon
 * visibility is worked out in SetWeapon and remembered in a parallel array so SetVisibilty can
 * restore it when the option is shown again. Font size is adjusted for some languages, with
 * separate lists for weapons and modules.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponMenuOption : MenuOption
{
    [SerializeField] private Image WeaponSprite;
    [SerializeField] private RankIcon[] RankIconArray;
    private bool[] RankIconVisibleArray { get; set; }

    private WeaponData WeaponData { get; set; }
    private ModuleData ModuleData { get; set; }
    
    private WeaponDataFunction HighlightedWeaponFunction { get; set; }
    private WeaponDataFunction SelectedWeaponFunction { get; set; }

    private ModuleDataFunction HighlightedModuleFunction { get; set; }
    private ModuleDataFunction SelectedModuleFunction { get; set; }

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        if (RankIconArray != null)
        {
            foreach (RankIcon rankIcon in RankIconArray)
            {
                rankIcon.Initiate(uiSystem);
            }

            // Parallel to RankIconArray, holding each icon's intended visibility so showing the
            // option again keeps only the allowed ranks shown.
            RankIconVisibleArray = new bool[RankIconArray.Length];
        }
    }

    public void SetWeapon(WeaponData weaponData, WeaponDataFunction highlightedWeaponFunction, WeaponDataFunction selectedWeaponFunction)
    {
        WeaponData = weaponData;

        HighlightedWeaponFunction = highlightedWeaponFunction;
        SelectedWeaponFunction = selectedWeaponFunction;

        WeaponSprite.sprite = weaponData.BaseData.SmallIconSprite;

        CurrentGameData currGameData = UISystem.Stage.CurrentGameData;

        // Relies on Initiate having created RankIconVisibleArray; RankIconArray is not
        // null-checked here.
        for (int i = 0; i < RankIconArray.Length; i++)
        {
            // An icon shows only if its index is within both the weapon's current max rank and the
            // game's max upgrade level, both counted from zero; e.g. max rank 4 and max upgrade
            // level 2 show icons 0 to 2.
            if (i < weaponData.RankMaxCurrent(currGameData) + 1 && i < currGameData.MaxUpgradeLevel + 1)
            {
                RankIconArray[i].IsVisible = true;
                RankIconVisibleArray[i] = true;
            }
            else
            {
                RankIconArray[i].IsVisible = false;
                RankIconVisibleArray[i] = false;
            }
        }

        // Separate from visibility, icons up to and including the current rank are activated; e.g.
        // rank 1 activates icons 0 and 1.
        for (int i = 0; i < RankIconArray.Length; i++)
        {
            if (i <= weaponData.Rank)
            {
                RankIconArray[i].Activate(true);
            }
            else
            {
                RankIconArray[i].Activate(false);
            }
        }

        Text.TextMesh.text = UISystem.Stage.XMLReader.GetText(WeaponData.GetNameCode);

        SetTextSizeFromLanguage(true);
    }

    public void SetModule(ModuleData moduleData, ModuleDataFunction highlightedModuleFunction, ModuleDataFunction selectedModuleFunction)
    {
        ModuleData = moduleData;

        HighlightedModuleFunction = highlightedModuleFunction;
        SelectedModuleFunction = selectedModuleFunction;

        // A null module hides the icon; the callbacks are still stored and will be called with
        // null.
        if (moduleData != null)
        {
            WeaponSprite.enabled = true;

            WeaponSprite.sprite = moduleData.BaseData.SmallIconSprite;

            Text.TextMesh.text = UISystem.Stage.XMLReader.GetText(ModuleData.NameCode);

            SetTextSizeFromLanguage(false);
        }
        else
        {
            WeaponSprite.sprite = null;
            WeaponSprite.enabled = false;

            // SetTextSizeFromLanguage is not called on this branch, so the font size stays as it
            // was.
            Text.TextMesh.text = UISystem.Stage.XMLReader.GetText("MOD_None");
        }
    }

    private void SetTextSizeFromLanguage(bool isWeapon)
    {
        if (isWeapon)
        {
            // The switch has no default, so languages not listed keep the current font size.
            switch (UISystem.Stage.CurrentGameData.LanguageCurrent)
            {
                case LanguageType.Spanish:
                case LanguageType.Russian:
                case LanguageType.Ukrainian:
                    Text.TextMesh.fontSize = 25.0f;
                    break;
                case LanguageType.French:
                case LanguageType.Italian:
                case LanguageType.Portuguese:
                case LanguageType.BrazilianPortuguese:
                    Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
                    break;
            }

        }
        else
        {
            switch (UISystem.Stage.CurrentGameData.LanguageCurrent)
            {
                case LanguageType.German:
                case LanguageType.Spanish:
                case LanguageType.French:
                case LanguageType.Italian:
                case LanguageType.Polish:
                case LanguageType.Portuguese:
                case LanguageType.BrazilianPortuguese:
                    Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
                    break;
                case LanguageType.Russian:
                case LanguageType.Ukrainian:
                    Text.TextMesh.fontSize = 25.0f;
                    break;
            }
        }
    }

    protected override void SetVisibilty(bool com)
    {
        base.SetVisibilty(com);

        if (com)
        {
            // The icon is re-enabled only when a sprite is set, so a "none" module stays without
            // one.
            if (WeaponSprite.sprite != null) 
            {
                WeaponSprite.enabled = true;
            }
        }
        else
        {
            WeaponSprite.enabled = false;
        }

        if (RankIconArray != null)
        {
            for (int i = 0; i < RankIconArray.Length; i++)
            {
                // Rank icons take their remembered visibility from SetWeapon rather than the com
                // value.
                RankIconArray[i].IsVisible = RankIconVisibleArray[i];
            }
        }
    }

    public override void Highlight(bool com)
    {
        base.Highlight(com);

        if (com)
        {
            // Both callbacks may be set; each one that is set is called, weapon first.
            if (HighlightedWeaponFunction != null)
            {
                HighlightedWeaponFunction(WeaponData);
            }

            if (HighlightedModuleFunction != null)
            {
                HighlightedModuleFunction(ModuleData);
            }
        }
    }

    protected override void RunSelectFunction()
    {
        // Selection mirrors highlighting: each set callback receives its stored data, weapon
        // first.
        if (SelectedWeaponFunction != null) 
        {
            SelectedWeaponFunction(WeaponData);
        }

        if (SelectedModuleFunction != null)
        {
            SelectedModuleFunction(ModuleData);
        }
    }
}
