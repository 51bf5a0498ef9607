/*
 * Animates a foliage sprite by cycling through an array of sprites, but only while its renderer is
 * visible. The component disables itself on Awake and is switched on and off by the visibility
 * callbacks, so Update runs only while the sprite is on screen.
 */
using UnityEngine;

public class FoliageSprite : MonoBehaviour
{
    [SerializeField]
    public int FrameRate = 12;

    [SerializeField]
    private bool CanRandomiseScale = true;
    [SerializeField]
    private bool CanConnectToSurface = true;
    [SerializeField]
    private bool CanAlignToSurface = true;

    [SerializeField]
    private float ScaleMin = 1.5f;
    [SerializeField]
    private float ScaleMax = 2.5f;

    [SerializeField]
    private int Frame;
    [SerializeField]
    private SpriteRenderer SpriteRenderer;
    [SerializeField]
    private Sprite[] SpriteArray;

    public float UndergroundDistance;

    [SerializeField]
    private float UpdateInterval;
    
    /// <summary>
    /// Seconds accumulated since the last frame change.
    /// </summary>
    private float FrameCounter { get; set; }

    private void Awake()
    {
        this.enabled = false;
    }

    private void OnBecameVisible()
    {
        this.enabled = true;
    }

    private void OnBecameInvisible()
    {
        this.enabled = false;
    }

    private void Update()
    {
        this.FrameCounter += Time.deltaTime;
        // With UpdateInterval 0.1 and 60 frames per second, the sprite changes about every sixth
        // frame. Setting the counter to 0 rather than subtracting drops the leftover time.
        if (this.FrameCounter >= this.UpdateInterval)
        {
            this.FrameCounter = 0f;
            this.Frame++;
            // Wraps back to the first sprite after the last one.
            if (this.Frame == this.SpriteArray.Length)
            {
                this.Frame = 0;
            }
            this.SpriteRenderer.sprite = this.SpriteArray[this.Frame];
        }
    }



}
