/*
 * Declares an inspector attribute that carries a minimum value and a serializable predication
 * preset whose fields are bounded by that attribute and by Range.
 */
using UnityEngine;

namespace Smaa
{
    // A range attribute that forces a strict min (inclusive)
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;

        public MinAttribute(float min)
        {
            this.min = min;
        }
    }

    // Predication preset
    [System.Serializable]
    public class PredicationPreset
    {
        [Min(0.0001f)]
        public float Threshold = 0.01f;

        [Range(1f, 5f)]
        public float Scale = 2f;

        [Range(0f, 1f)]
        public float Strength = 0.4f;
    }
}
