/*
 * Spins the object in local space by Speed degrees per second on each axis, which is 20 degrees
 * per second around y by default.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour
{
    public Vector3 Speed = new Vector3(0, 20, 0);
    
    private Transform thisTransform;
    
    void Start()
    {
        thisTransform = transform;
    }

    void Update()
    {
        Quaternion rot = Quaternion.Euler(Speed * Time.deltaTime);
        thisTransform.localRotation = thisTransform.localRotation * rot;
    }
}
