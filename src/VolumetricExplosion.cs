/*
 * Each frame, sets the renderer material's _ChannelFactor to red, green and blue weights from
 * three sine waves a third of a period apart, normalised to sum to one.
 */
using UnityEngine;

public class VolumetricExplosion : MonoBehaviour
{

	public float loopduration = 1f;

    private void Start()
	{
	}
	
    private void Update()
	{
		float redWeight = Mathf.Sin(Time.time / this.loopduration * 6.2831855f) * 0.5f + 0.25f;
		float greenWeight = Mathf.Sin((Time.time / this.loopduration + 0.333333343f) * 2f * Mathf.PI) * 0.5f + 0.25f;
		float blueWeight = Mathf.Sin((Time.time / this.loopduration + 0.6666667f) * 2f * Mathf.PI) * 0.5f + 0.25f;
		// The three sines cancel, so the sum is always 0.75 and the normalizer 4/3. At time 0 the
		// weights become about 0.33, 0.91 and -0.24, so a channel can go negative.
		float normalizer = 1f / (redWeight + greenWeight + blueWeight);
		redWeight *= normalizer;
		greenWeight *= normalizer;
		blueWeight *= normalizer;
		base.GetComponent<Renderer>().material.SetVector("_ChannelFactor", new Vector4(redWeight, greenWeight, blueWeight, 0f));
	}
}
