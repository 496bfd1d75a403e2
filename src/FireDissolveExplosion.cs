/*
 * Plays a one-shot explosion that grows from scaleRange.x to scaleRange.y while its material's
 * _Dissolve value climbs from 0 to 1 over duration seconds, then removes itself a second later.
 */
using UnityEngine;

public class FireDissolveExplosion : MonoBehaviour
{
    public Vector2 scaleRange;
    public float duration = 0.3f;
    public AudioClip sfx;

    private float progress;

    // Use this for initialization
    void Start()
    {
        transform.eulerAngles = Random.insideUnitSphere * 360;
        transform.localScale = Vector3.one*scaleRange.x;
        GetComponent<Renderer>().material.SetFloat("_Dissolve",0);
        GetComponent<AudioSource>().PlayOneShot(sfx);
    }

    // Update is called once per frame
    void Update()
    {
        if (progress > 1)
        {
            GetComponent<Renderer>().material.SetFloat("_Dissolve", 1);
            Destroy(gameObject, 1);
        }
        transform.localScale = Vector3.one*Mathf.Lerp(scaleRange.x, scaleRange.y, progress); 
        GetComponent<Renderer>().material.SetFloat("_Dissolve", progress);
        // Progress is a fraction of duration, so with 0.3 seconds it passes 1 after about 0.3
        // seconds.
        progress += Time.deltaTime / duration;
    }

    public void SetEffectScale(float maxScale)
    {
        // Only the end size changes; Update reads scaleRange.y every frame.
        scaleRange = new Vector2(scaleRange.x,maxScale);
    }
}
