/*
 * Offsets the object from its starting local position along axis by the curve value, sampled at
 * Time.time times speed, so it moves back and forth in place.
 */
using UnityEngine;

namespace ProFlares 
{
    public class TranslateCurve : MonoBehaviour {
 
		public float speed = 0.3f;
        public Vector3 axis = Vector3.one;
        public WrapMode wrapMode;
        public AnimationCurve Curve = new AnimationCurve (new Keyframe(0, 0.1f), new Keyframe(0.5f, 1), new Keyframe(1, 0.1f));
 
        private Transform thisTransform;
 	    private Vector3 pos;

        void Start()
		{ 
			
			thisTransform = transform;
            pos = thisTransform.localPosition;
            // Only the wrap after the last key is set, so times past 1 follow wrapMode.
            Curve.postWrapMode = wrapMode;
            
				}
        void Update()
        {
            thisTransform.transform.localPosition = pos + (axis * Curve.Evaluate(Time.time * speed));
        }
    }
}
