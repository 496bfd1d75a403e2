/*
 * Moves the object along its local z axis from scroll wheel input, clamped to the range -2 to 3.
 * Holding an arrow key overrides the wheel with 0.1 or -0.1 per frame.
 */
using UnityEngine;

namespace ProFlares 
{
    public class Zoom : MonoBehaviour
    {
        private Transform thisTrans;
        public float current;
        public float prev;
        public float pos;
        public float dif;
        public float offset;

        void Start()
        {
            thisTrans = transform;
            
        }

        void Update()
        {
            prev = current;
            current = Input.GetAxis("Mouse ScrollWheel");

            if (Input.GetKey(KeyCode.UpArrow))
                current = 0.1f;

            if (Input.GetKey(KeyCode.DownArrow))
                current = -0.1f;

            dif = (prev - current) * -0.3f;
            pos = Mathf.Clamp(pos + dif, -1, 1);

            Vector3 camPos = thisTrans.localPosition;
            // The current input is added every frame, so holding Up for 10 frames moves z by 1.
            camPos.z = Mathf.Clamp(thisTrans.localPosition.z + current, -2, 3);
            thisTrans.localPosition = camPos;
        }

    }
}
