/*
 * Each physics step pushes the rigidbody toward target, and the force grows with the square of the
 * distance because both dir and the 0.01-scaled dist grow with it.
 */
using UnityEngine;

namespace ProFlares {
    public class AddForceToTarget : MonoBehaviour
    {
        public Transform target;
        public float force;
        public ForceMode mode;


        void FixedUpdate()
        {
            float dist = Vector3.Distance(transform.position, target.position) * 0.01f;
            Vector3 dir = target.position - transform.position;
            GetComponent<Rigidbody>().AddForce(dir * (force * dist), mode);
        }
    }
}
