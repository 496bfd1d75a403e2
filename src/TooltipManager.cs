/*
 * Relays show and hide requests to a TooltipUI and, in each LateUpdate while the tooltip is
 * visible, recomputes its position from the mouse. The mouse position is reduced to a screen
 * quadrant around the centre and to a 0–1 screen fraction. TooltipUI then scales that fraction by
 * the canvas reference resolution.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TooltipManager : MonoBehaviour
{
    public TooltipUI tooltipUI;
    public CanvasScaler canvasScaler;

    public void OnTooltipEnter( TooltipUI.TooltipData newData )
    {
        tooltipUI.Show(newData);
    }

    public void OnTooltipExit()
    {
        tooltipUI.Hide();
    }

    void Start()
    {
        // Replaces any Inspector value with the CanvasScaler on this object.
        canvasScaler = gameObject.GetComponent<CanvasScaler>();
    }

	void LateUpdate ()
    {
        if (tooltipUI.isVisible)
        {
            UpdateTooltipPosition();
        }
	}

    void UpdateTooltipPosition()
    {
        TooltipUI.OffsetQuadrant newQuadrant = TooltipUI.OffsetQuadrant.NE;
        Vector2 mousePos = Input.mousePosition;

        float xMiddle = Screen.width / 2f;
        float yMiddle = Screen.height / 2f;

        // Strict comparisons leave a cursor exactly on a centre line at the NE default; on
        // 1920x1080, (1500, 300) lies right of 960 and below 540, so it gives SE.
        if (mousePos.x > xMiddle && mousePos.y > yMiddle)
        {
            newQuadrant = TooltipUI.OffsetQuadrant.NE;
        }
        else if (mousePos.x > xMiddle && mousePos.y < yMiddle)
        {
            newQuadrant = TooltipUI.OffsetQuadrant.SE;
        }
        else if (mousePos.x < xMiddle && mousePos.y < yMiddle)
        {
            newQuadrant = TooltipUI.OffsetQuadrant.SW;
        }
        else if (mousePos.x < xMiddle && mousePos.y > yMiddle)
        {
            newQuadrant = TooltipUI.OffsetQuadrant.NW;
        }

        float resolutionRatioX = canvasScaler.referenceResolution.x / Screen.width;
        float resolutionRatioY = canvasScaler.referenceResolution.y / Screen.height;

        Vector2 viewPortPos = new Vector2(mousePos.x * resolutionRatioX, mousePos.y * resolutionRatioY);
        // Dividing by the screen size gives 0–1 fractions; (1500, 300) on 1920x1080 gives about
        // (0.78, 0.28).
        Vector2 normalizedPos = new Vector2(mousePos.x / Screen.width, mousePos.y / Screen.height);
        tooltipUI.UpdatePosition(normalizedPos, newQuadrant, canvasScaler.referenceResolution);
    }
}
