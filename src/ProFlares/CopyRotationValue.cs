/*
 * Each frame after updates, sets this object's local rotation to target's world rotation; if there
 * is no target at start, the component disables itself.
 */
using UnityEngine;

namespace ProFlares
{
    public class CopyRotationValue : MonoBehaviour
    {

        public Transform target;
        private Transform thisTrans;

        void Start()
        {
            thisTrans = transform;
            if (target == null)
            {
                enabled = false;
            }
        }

        void LateUpdate()
        {
            thisTrans.localRotation = target.rotation;
        }
    }
}
