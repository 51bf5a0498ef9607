/*
 * Shows a panel whose text is held back until the base panel reports it has finished opening; text
 * requested earlier is stored, then applied and typed out once PanelFinishedOpening runs. SetText
 * either looks up a code through the XML reader or uses the string as given. Closing hides the
 * text at once, and when closing completes the panel resets its opened flag and destroys its own
 * game object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InfoPanel : PanelBase
{
    [SerializeField] public UIText Text;
    private bool _UsesTextCode;

    private string TextCodeAfterOpening { get; set; }

    private bool HasFinishedOpening { get; set; }
    private bool UsesTextCode
    {
        get { return _UsesTextCode; }
        set { _UsesTextCode = value; }
    }
    public int TypeCharactersPerTick { get; set; }

    public Function PanelFinishedOpeningFunction { get; set; }
    private TMP_SpriteAsset SpriteAsset { get; set; }

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        TypeCharactersPerTick = 3;

        Text.Initiate(uiSystem);
        // Clears any text the prefab carries so nothing shows before the panel has opened.
        Text.TextMesh.text = null;
    }

    public void SetupInfoPanel(float width, float height, string strCodeAfterOpening, TMP_SpriteAsset spriteAsset = null, bool usesTextCode = false)
    {
        Width = width;
        ScaleY = height;

        SpriteAsset = spriteAsset;
        UsesTextCode = usesTextCode;
        TextCodeAfterOpening = strCodeAfterOpening;

        Text.TextMesh.spriteAsset = spriteAsset;

        SetSize(new Vector2(width, height));
    }

    public void SetText(string strCode = null, TMP_SpriteAsset spriteAsset = null, bool isCode = false)
    {
        UsesTextCode = isCode;
        Text.TextMesh.spriteAsset = spriteAsset;
        SpriteAsset = spriteAsset;

        // Before opening, only the string is stored; the sprite asset and code flag are already
        // saved above, so PanelFinishedOpening can replay this call with the same settings.
        if (HasFinishedOpening)
        {
            if (strCode != null)
            {
                if (isCode)
                {
                    Text.TextMesh.text = UISystem.XMLReader.GetText(strCode);
                }
                else
                {
                    Text.TextMesh.text = strCode;
                }

                Text.TypeText(false, null, TypeCharactersPerTick);
            }
            else
            {
                // A null string clears the text and stops any typing still in progress.
                Text.TextMesh.text = null;
                Text.StopTyping();
            }
        }
        else
        {
            TextCodeAfterOpening = strCode;
        }
    }

    public override void SetSize(Vector2 size)
    { 
        base.SetSize(size);
        
        // The text box is kept 80 units narrower than the panel, e.g. a 600-wide panel gives
        // 520-wide text; its height is left unchanged.
        Text.SetSize(new Vector2(size.x-80, Text.RectTransform.sizeDelta.y));
    }

    public void SetTextPosition(Vector2 pos)
    {
        Text.SetPosition(pos);
    }

    public override void Close()
    {
        base.Close();

        Text.TextMesh.enabled = false;
    }

    protected override void PanelFinishedOpening()
    {
        // Set before SetText so the replayed call applies the text instead of storing it again.
        HasFinishedOpening = true;

        SetText(TextCodeAfterOpening, SpriteAsset, UsesTextCode);

        if (PanelFinishedOpeningFunction != null)
        {
            PanelFinishedOpeningFunction();
        }
    }

    protected override void PanelFinishedClosing()
    {
        HasFinishedOpening = false;

        base.PanelFinishedClosing();

        Destroy(gameObject);
    }
}
