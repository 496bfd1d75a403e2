/*
 * Shows per-frame speed change as two fill bars. UpdateDelta adds the change since the last
 * reported speed. Each Update eases the matching bar toward that change over maxDelta, drains the
 * other bar, then resets the sum.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedDeltaIndicator : MonoBehaviour {

    [Header("Runtime Values")]
    public float currentDelta;
    float lastDelta;
    float lastSpeed;

    [Header("Object References")]
    public Image positiveBarImg;
    public Image negativeBarImg;

    [Header("Settings")]
    public float barHeight = 100f;
    public float maxDelta = 100f;
    public float smoothingSpeed = 10f;
    public float smoothingToZeroSpeed = 10f;

    public void UpdateDelta(float newSpeed)
    {
        float deltaDifference = newSpeed - lastSpeed;
        // Several calls in one frame add up to last minus first, e.g. 20, 23, 25 gives 5, a 0.05
        // fill with maxDelta 100.
        currentDelta += deltaDifference;
        lastSpeed = newSpeed;
    }

    void UpdateBars()
    {
        if(currentDelta > 0)
        {
            float newPositiveBarAmount = currentDelta / maxDelta;
            positiveBarImg.fillAmount = Mathf.Lerp(positiveBarImg.fillAmount, newPositiveBarAmount, Time.deltaTime * smoothingSpeed);

            SmoothDownToZero(negativeBarImg);
        }
        else if(currentDelta < 0)
        {
            float newNegativeBarAmount = Mathf.Abs(currentDelta) / maxDelta;
            negativeBarImg.fillAmount = Mathf.Lerp(negativeBarImg.fillAmount, newNegativeBarAmount, Time.deltaTime * smoothingSpeed);

            SmoothDownToZero(positiveBarImg);
        }
        else
        {
            SmoothDownToZero(positiveBarImg);
            SmoothDownToZero(negativeBarImg);
        }

        currentDelta = 0f;
    }

    void SmoothDownToZero(Image targetImage)
    {
        // Linear drain: at 10 per second a full bar empties in 0.1 s, and fillAmount clamps at
        // zero.
        targetImage.fillAmount -= (smoothingToZeroSpeed * Time.deltaTime);
        return;
    }

    void SmoothDown(Image targetImage, float newDesiredFactor)
    {
        // Moves halfway to the target: fill 0.8 toward 0.4 becomes 0.6.
        float desiredFactor = targetImage.fillAmount - newDesiredFactor;
        targetImage.fillAmount -= desiredFactor / 2f;
    }

    void SmoothUp(Image targetImage, float newDesiredFactor)
    {
        float desiredFactor = newDesiredFactor - targetImage.fillAmount;
        targetImage.fillAmount += desiredFactor / 2f;
    }

    // Update is called once per frame
    void Update () {
        UpdateBars();
	}
}
