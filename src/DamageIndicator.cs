/*
 * Grows a damage indicator along animCurve while keeping it turned toward the damage source, then
 * destroys it. Initialize must be called to supply the source and damageFactor, and that factor
 * chooses the duration and peak scale within their ranges.
 */
using UnityEngine;
using System.Collections;

public class DamageIndicator : MonoBehaviour {

    public Vector2 scaleRange;
    public Vector2 durationRange;
    public float maxOpacity;
    public AnimationCurve animCurve;

    Vector3 targetPos;
    float damageFactor;

    public void Initialize(PlayerManager.DamageIndicatorPackage dataPackage)
    {

        targetPos = dataPackage.sourcePos;
        damageFactor = dataPackage.damageFactor;

        StartCoroutine(IndicatorRoutine());

    }

    IEnumerator IndicatorRoutine()
    {

        // Mathf.Lerp clamps damageFactor to 0..1. For example, a durationRange of (0.5, 1.5) with
        // factor 0.5 gives 1 second.
        float duration = Mathf.Lerp(durationRange.x, durationRange.y, damageFactor);
        float maxScale = Mathf.Lerp(scaleRange.x, scaleRange.y, damageFactor);

        float lerper = 0;

        while (lerper < 1)
        {
            transform.localScale = Vector3.one * Mathf.Lerp(0, maxScale, animCurve.Evaluate(lerper));

            // The target is re-aimed every frame, so the indicator stays facing the source while
            // it scales.
            transform.LookAt(targetPos);

            lerper +=  Time.deltaTime / (duration);

            yield return null;
        }

        Destroy(gameObject);



    }
	
	
}
