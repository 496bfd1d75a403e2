/*
 * Puts a surface on the spider layer and stores its up direction, taken at Start from its
 * transform or a mirrored value.
 */
using UnityEngine;
using System.Collections;

public class SpiderSurface : MonoBehaviour {

    public bool debug = false;
    public bool isFlipped;
    public Vector3 up = Vector3.up;
    public bool useRealUp = true;

    public Vector3 mirroredUp = Vector3.zero;
    float pulsator = 0f;

    public void MirrorDirection()
    {
        isFlipped = true;
    }

    public void SetNewUp(Vector3 newUp)
    {
        isFlipped = true;
        mirroredUp = newUp;
    }

    void Start()
    {
        if (useRealUp)
        {
            // Exact type check: a box collider gives transform.up, any other collider
            // transform.forward. MirrorDirection and SetNewUp change up only before Start.
            if (GetComponent<Collider>().GetType() == typeof(BoxCollider))
            {
                up = transform.up;
            }
            else
            {
                up = transform.forward;
            }

            if (isFlipped)
            {
                up = mirroredUp;
            }
        }

        gameObject.layer = LayerManager.spiderInt;
    }

	void Update () {
	
	}

    IEnumerator PulsateEffect()
    {
        while(true)
        {
            // Fur length ping-pongs between 0.3 and 0.4, one round trip every 0.4 s.
            GetComponent<Renderer>().material.SetFloat("_FurLength", 0.3f + (Mathf.PingPong(Time.time * 5f, 1f) * 0.1f));
            yield return null;
        }
    }
}
