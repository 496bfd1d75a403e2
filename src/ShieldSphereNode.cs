/*
 * Fades a shield node's body and glow from white to its friendly or enemy color on SetColor, and
 * back to white on Die before hiding both renderers; the object itself stays.
 */
using UnityEngine;
using System.Collections;

public class ShieldSphereNode : MonoBehaviour {

    public Renderer bodyR;
    public Renderer glowR;
    public float transitionDuration = 0.75f;
    public Color friendlyColor;
    public Color enemyColor;
    Color myColor;

    /// <summary>
    /// Any index other than 1 or 2 starts no fade and leaves myColor unset.
    /// </summary>
    public void SetColor(int colorIndex)
    {
        if (colorIndex == 1)
        {
            StartCoroutine(EnterRoutine(friendlyColor));
        }
        else if(colorIndex == 2)
        {
            StartCoroutine(EnterRoutine(enemyColor));
        }
    }

    private IEnumerator EnterRoutine(Color colorToSet)
    {
        myColor = colorToSet;
        float lerper = 0;


        // Reading material gives each renderer its own copy, so the fade changes only this node.
        bodyR.material.color = glowR.material.color = Color.white;
        while (lerper < 1f)
        {
            bodyR.material.color = glowR.material.color = Color.Lerp(Color.white, colorToSet, lerper);
            lerper += Time.deltaTime / transitionDuration;
            yield return null;
        }

        bodyR.material.color= glowR.material.color = colorToSet;
    }

    public void Die()
    {
        StartCoroutine(DieRoutine());
    }

    IEnumerator DieRoutine()
    {
        float lerper = 0;
        while (lerper < 1f)
        {
            // Fades from the color stored by EnterRoutine over transitionDuration seconds.
            bodyR.material.color = glowR.material.color = Color.Lerp(myColor, Color.white, lerper);
            lerper += Time.deltaTime / transitionDuration;
            yield return null;
        }

        bodyR.enabled = glowR.enabled = false;
    }
}
