using UnityEngine;

/// <summary>
/// Cycles three sine waves a third of a period apart and normalises them to sum to 1, giving shader
/// channel weights that repeat every loopduration seconds.
/// </summary>
public class VolumetricExplosion : MonoBehaviour
{

	public float loopduration = 1f;

    private void Start()
	{
	}
	
    private void Update()
	{
		// 6.2831855 is 2π, so one full cycle takes loopduration seconds.
		float num = Mathf.Sin(Time.time / this.loopduration * 6.2831855f) * 0.5f + 0.25f;
		float num2 = Mathf.Sin((Time.time / this.loopduration + 0.333333343f) * 2f * Mathf.PI) * 0.5f + 0.25f;
		float num3 = Mathf.Sin((Time.time / this.loopduration + 0.6666667f) * 2f * Mathf.PI) * 0.5f + 0.25f;
		float num4 = 1f / (num + num2 + num3);
		num *= num4;
		num2 *= num4;
		num3 *= num4;
		base.GetComponent<Renderer>().material.SetVector("_ChannelFactor", new Vector4(num, num2, num3, 0f));
	}
}
