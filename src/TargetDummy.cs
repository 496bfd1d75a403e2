using UnityEngine;

public class TargetDummy : MonoBehaviour
{
    private NetSyncer netSyncer;

	// Use this for initialization
	void Start ()
    {
        netSyncer = gameObject.GetComponent<NetSyncer>();
        // The fixed owner and id must be set before registering with NetworkTrafficManager.
        netSyncer.owner = 899;
        netSyncer.id = 900;

        NetworkTrafficManager.AddNetSyncer(netSyncer);
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

}
