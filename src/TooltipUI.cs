/*
 * Sizes, shows, hides and places a single tooltip panel. Show sets the text and starts a coroutine
 * that sizes the panel over two frames and makes it visible unless Hide ran in between.
 * UpdatePosition then places the panel on the canvas, offset from the cursor into the quadrant
 * given by the caller or forced by the tooltip data.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TooltipUI : MonoBehaviour
{
    public Image background;
    public Text tooltipText;
    public RectTransform tooltipRectTransform;
    public RectTransform tooltipTextRectTransform;

    public float padding = 5;
    public float maxWidth = 180;
    public float offsetDistance = 1;

    //Quadrant the tooltip was created in
    OffsetQuadrant currentForcedQuadrant = OffsetQuadrant.none;

    public enum OffsetQuadrant
    {
        none,
        NE,
        SE,
        SW,
        NW
    }

    [System.Serializable]
    public class TooltipData
    {
        public string tipText;
        public OffsetQuadrant forcedQuadrant;

        public TooltipData( string TipText, OffsetQuadrant ForcedQuadrant = OffsetQuadrant.none )
        {
            tipText = TipText;
            forcedQuadrant = ForcedQuadrant;
        }
    }

    float currentWidth = 0;
    float currentHeight = 0;

    public bool isVisible = false;
    /// <summary>
    /// Set by Hide so that a sizing coroutine still in flight does not show the tooltip after it
    /// was hidden.
    /// </summary>
    bool abort = false;

    public void Show(TooltipData newData)
    {
        // Calls made while a tooltip is shown are ignored, so another tooltip cannot replace it
        // until Hide runs.
        if (isVisible) { return; }

        abort = false;
        currentForcedQuadrant = newData.forcedQuadrant;
        tooltipText.text = newData.tipText;
        StartCoroutine(AdjustSizing(newData));
    }

    IEnumerator AdjustSizing( TooltipData newData )
    {
        tooltipRectTransform.sizeDelta = new Vector2(tooltipText.preferredWidth + padding, tooltipText.preferredHeight + padding);
        // The second sizing pass reads the text's preferred sizes one frame after the first
        // resize.
        yield return null;

        float preferredWidth = tooltipText.preferredWidth + padding;
        
        // Height grows with how many maxWidth widths the text needs, plus one. With padding 5, a
        // preferred width of 400 and maxWidth 180 give ceil(2.22)+1 = 4 times the preferred
        // height, while the width is capped at min(405, 180) = 180.
        float clampFactor = tooltipText.preferredWidth / maxWidth;
        clampFactor = Mathf.Ceil(clampFactor) + 1;
        float dynamicHeight = tooltipText.preferredHeight * (clampFactor);
        float lineSpacingHeight = (clampFactor) * tooltipText.lineSpacing * tooltipText.fontSize;
        float clampedHeight = Mathf.Max(tooltipText.preferredHeight + padding, dynamicHeight + padding);
        currentWidth = Mathf.Min(tooltipText.preferredWidth + padding, maxWidth);
        currentHeight = clampedHeight;
        tooltipRectTransform.sizeDelta = new Vector2(currentWidth, currentHeight);

        // abort stays set if Hide ran during the wait, so the panel is resized but stays hidden.
        if (!abort)
        {
            isVisible = tooltipText.enabled = background.enabled = true;
        }
    }

    void Start()
    {
        // Makes the text rect padding units smaller than its parent on each axis.
        tooltipTextRectTransform.sizeDelta = Vector2.one * -padding;
        Hide();
    }

    public void UpdatePosition(Vector2 newNormalizedMousePos, OffsetQuadrant newQuadrant, Vector2 currentCanvasResolution)
    {
        // Turns the 0–1 fraction back into units of the canvas reference resolution.
        Vector2 pixelMousePos = new Vector2(newNormalizedMousePos.x * currentCanvasResolution.x, newNormalizedMousePos.y * currentCanvasResolution.y);

        if (currentForcedQuadrant != OffsetQuadrant.none)
        {
            newQuadrant = currentForcedQuadrant;
        }

        // Moves the panel centre away from the cursor toward the screen centre by half the panel
        // size plus offsetDistance. NE with a 180x60 panel and offsetDistance 1 shifts it by (-91,
        // -31); with none, no offset is applied.
        if (newQuadrant == OffsetQuadrant.NE)
        {
            pixelMousePos += new Vector2(-offsetDistance - currentWidth / 2, -offsetDistance - currentHeight / 2);
        }
        else if (newQuadrant == OffsetQuadrant.SE)
        {
            pixelMousePos += new Vector2(-offsetDistance - currentWidth / 2, offsetDistance + currentHeight / 2);
        }
        else if (newQuadrant == OffsetQuadrant.SW)
        {
            pixelMousePos += new Vector2(offsetDistance + currentWidth / 2, offsetDistance + currentHeight / 2);
        }
        else if (newQuadrant == OffsetQuadrant.NW)
        {
            pixelMousePos += new Vector2(offsetDistance + currentWidth / 2, -offsetDistance - currentHeight / 2);
        }

        tooltipRectTransform.anchoredPosition = new Vector2(pixelMousePos.x, pixelMousePos.y);
    }
    
    public void Hide()
    {
        isVisible = tooltipText.enabled = background.enabled = false;
        abort = true;
    }
}
