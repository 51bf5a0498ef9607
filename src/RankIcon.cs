/*
 * Switches the icon's sprite between an on sprite and an off sprite set in the inspector,
 * according to the flag passed to Activate.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankIcon : UIImage
{
    [SerializeField]
    private Sprite OffSprite;
    [SerializeField]
    private Sprite OnSprite;

    public void Activate(bool com)
    {
        if (com)
        {
            Image.sprite = OnSprite;
        }
        else
        {
            Image.sprite = OffSprite;
        }
    }
}
