/*
 * Each physics step, pushes the Rigidbody with a force of 10 along each local axis whose input is
 * held.
 */
using UnityEngine;

public class SimpleMover : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

    void FixedUpdate()
    {
        float dis = 10f;
        Vector3 total = Vector3.zero;
        // Forward wins over backward when both are held, as do left and up; three axes together
        // sum to about 17.3.
        if (cInput.GetKey("MoveForward"))
        {
            total += transform.forward * dis;
        }
        else if (cInput.GetKey("MoveBackward"))
        {
            total += -transform.forward * dis;
        }
        if (cInput.GetKey("MoveLeft"))
        {
            total += -transform.right * dis;
        }
        else if (cInput.GetKey("MoveRight"))
        {
            total += transform.right * dis;
        }
        if (cInput.GetKey("MoveUp"))
        {
            total += transform.up * dis;
        }
        else if (cInput.GetKey("MoveDown"))
        {
            total += -transform.up * dis;
        }

        GetComponent<Rigidbody>().AddForce(total);
    }
	
}
