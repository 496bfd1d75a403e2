/*
 * Drives one deployable's entry on the owner's HUD. It shows a name, a health bar fed through a
 * shader "_Progress" value, and a brief coloured highlight flash. Deployable calls SetHealth and
 * OnHighlight as health changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DeployableHUDElement : MonoBehaviour {
    public Text nameText;
    public Image highlightImage;
    public Image healthBarImage;
    private Color defaultHighlightColor;
    public RectTransform rectT;
    private Material healthBarMat;
    public AnimationCurve highlightAnimationCurve;
    public float highlightDuration = 1f;
    bool isHighlighting;
    private void Start() {
        defaultHighlightColor = highlightImage.color;
        rectT = GetComponent<RectTransform>();
        // Plays the default flash once on spawn.
        OnHighlight();
        // A private copy of the material, so setting "_Progress" changes only this element's bar.
        healthBarMat = new Material(healthBarImage.material);
        healthBarImage.material = healthBarMat;
    }
    public void SetName(string newName) {
        nameText.text = newName;
    }
    public void SetHealth(float newHealth) {
        healthBarImage.material.SetFloat("_Progress", newHealth);
    }
    public void OnHighlight() {
        OnHighlight(defaultHighlightColor);
    }
    public void OnHighlight(Color newHighlightColor) {
        if(newHighlightColor == Color.clear)
        {
            // Color.clear stands for the default colour that was captured in Start.
            newHighlightColor = defaultHighlightColor;
        }

        // A request that arrives while a flash is already running is dropped, not queued.
        if (!isHighlighting) {
            StartCoroutine(HighlightRoutine(newHighlightColor));
        }
    }
    IEnumerator HighlightRoutine(Color newHighlightColor) {
        Color lowestColor = PRIRITIX_Utilities.ColorWithAlpha(newHighlightColor, 0f);
        isHighlighting = true;
        highlightImage.color = lowestColor;
        float lerper = 0f;
        while (lerper < 1f) {
            // Fades from a fully transparent version of the colour toward the colour along the
            // curve, then returns to transparent at the end.
            highlightImage.color = Color.Lerp(lowestColor,newHighlightColor,highlightAnimationCurve.Evaluate(lerper));
            lerper += Time.deltaTime/highlightDuration;
            yield return null;
        }
        highlightImage.color = lowestColor;
        isHighlighting = false;
    }

    public void Show(){
        // Both Show and Hide clear the highlight colour, so no leftover flash stays visible.
        highlightImage.color = Color.clear;
        nameText.enabled = true;
        highlightImage.enabled = true;
        healthBarImage.enabled = true;
    }
    public void Hide(){
        highlightImage.color = Color.clear;
        nameText.enabled = false;
        highlightImage.enabled = false;
        healthBarImage.enabled = false;
    }
}
