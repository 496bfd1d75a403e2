// Stands in for Particle Playground (a particle kit): PlaygroundParticlesC and BRUSHDETAILC hold values and emit nothing.
using UnityEngine;

namespace ParticlePlayground
{
	public enum BRUSHDETAILC
	{
		Perfect,
		High,
		Medium,
		Low
	}

	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit;
		public int particleCount = 30;
		// Counted so a caller can see that a burst was asked for.
		public int emitCalls;

		public void Emit(bool setEmission)
		{
			emit = setEmission;
			emitCalls++;
		}
	}
}
