/*
 * Splits one particle system into three copies set at right angles to each other. On a burst it
 * plays them together and turns them one full rotation about their local X axis over the set
 * duration. Awake must run first, because it builds the arrays that OnBurst and OnTeamChange use.
 */
using UnityEngine;
using System.Collections;

public class BurstEnableParticles : MonoBehaviour
{
    public GameObject particleBase;

    private Transform[] particleSystemTransforms;
    private ParticleSystem[] particleSystems;

    public float duration = 0.24f;

    private void Awake()
    {
        // Slot 0 reuses the original object. Slots 1 and 2 are clones placed under the same
        // parent, so all three start from one position and rotation.
        particleSystemTransforms = new Transform[3];
        particleSystems = new ParticleSystem[particleSystemTransforms.Length];

        for (int i = 0; i < particleSystemTransforms.Length; i++)
        {
            if (i == 0)
            {
                particleSystemTransforms[i] = particleBase.transform;
            }
            else
            {
                GameObject go = Instantiate(particleBase, particleBase.transform.position, particleBase.transform.rotation) as GameObject;
                particleSystemTransforms[i] = go.transform;
                particleSystemTransforms[i].parent = particleBase.transform.parent;
            }

            particleSystems[i] = particleSystemTransforms[i].gameObject.GetComponent<ParticleSystem>();
        }

        // Turning the two clones 90 degrees about different axes spreads the three sprays across
        // separate planes.
        particleSystemTransforms[1].Rotate(Vector3.forward * 90f);
        particleSystemTransforms[2].Rotate(Vector3.up * 90f);
    }

    public void OnBurst()
    {
        // Each call starts its own coroutine, so bursts that overlap add their rotations together.
        StartCoroutine(ParticleSprayRoutine());
    }

    public void OnTeamChange(int newTeam)
    {
        // Any team other than 1 or 2 leaves the current colours unchanged.
        if (newTeam == 1)
        {
            for (int i = 0; i < particleSystemTransforms.Length; i++)
            {
                particleSystems[i].startColor = CombatManager._friendlyColor;
            }
        }
        else if (newTeam == 2)
        {
            for (int i = 0; i < particleSystemTransforms.Length; i++)
            {
                particleSystems[i].startColor = CombatManager._enemyColor;
            }
        }
    }

    IEnumerator ParticleSprayRoutine()
    {
        for (int i = 0; i < particleSystemTransforms.Length; i++)
        {
            particleSystems[i].Play();
        }

        float rotationProgress = 0f;
        float lerper = 0f;
        float totalRotation = 0f;

        while (lerper < 1f)
        {
            // The loop turns the systems only by the difference from the angle already applied, so
            // the running total follows the lerp. Because the loop exits once lerper reaches 1,
            // the final angle stays just short of 360.
            float desiredProgress = Mathf.Lerp(0f, 360f, lerper);
            float rotationTick = desiredProgress - rotationProgress;

            totalRotation += rotationTick;
            rotationProgress += rotationTick;

            for (int i = 0; i < particleSystemTransforms.Length; i++)
            {
                particleSystemTransforms[i].Rotate(rotationTick, 0f, 0f);
            }

            // Progress scales with frame time, so one turn lasts about duration seconds. For
            // example, 0.24 at 60 fps gives about 15 frames, and a duration of zero ends the loop
            // after one frame.
            lerper += Time.deltaTime / duration;
            yield return null;
        }

        for (int i = 0; i < particleSystemTransforms.Length; i++)
        {
            particleSystems[i].Stop();
        }

        Debug.Log("totalRotation: " + totalRotation);
    }
}
