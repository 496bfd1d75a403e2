/*
 * Deploys speed gates with a preview. Pressing primary fire previews when idle with ammo;
 * releasing fires only if the spot is allowed. Secondary fire deconstructs the target or cancels
 * the preview. A deploy speeds the spinning model for one fire-rate period.
 */
using UnityEngine;
using System.Collections;

public class SpeedGateDeployer : Deployer
{
    public Vector3 spinningThingRotation;
    public Transform spinningThing;
    public float deployingMaxSpinSpeedFactor = 5f;
    public AnimationCurve deployingSpinSpeedCurve;
    private float spinSpeedFactor = 1f;
    public Equippable.FireInfo primaryFireInfo;

    public override void Update()
    {
        base.Update();
        spinningThing.Rotate(spinningThingRotation * spinSpeedFactor * Time.deltaTime);
    }

    IEnumerator DeployingSpinSpeedRoutine()
    {
        float lerper = 0;
        while (lerper < 1f)
        {
            // With max factor 5 and curve value 0.5 the spin runs 3 times faster, returning to
            // exactly 1 afterwards.
            spinSpeedFactor = Mathf.Lerp(1f, deployingMaxSpinSpeedFactor, deployingSpinSpeedCurve.Evaluate(lerper));
            lerper += Time.deltaTime / primaryFireInfo.fireRate;
            yield return null;
        }
        spinSpeedFactor = 1f;
    }

    public override void PrimaryFireStart()
    {
        if (currentDeployerState == DeployerState.idle)
        {
            if (currentClip > 0)
            {
                StartPreview();
            }
        }
    }

    public override void PrimaryFireEnd()
    {
        if (currentDeployerState == DeployerState.previewAllowed)
        {
            TryFire(primaryFireInfo, new FireCallback(DeploySpeedGate), false);
        }
        else if (currentDeployerState == DeployerState.previewNotAllowed)
        {
            //Do nothing
        }

        // The preview ends on every release, placed or not.
        EndPreview();
    }

    public override void SecondaryFireStart()
    {
        if (currentDeployerState == DeployerState.deconstruct)
        {
            targetDeployable.SendMessage("OnLocalDeconstruct");
        }
        else if (currentDeployerState == DeployerState.previewAllowed || currentDeployerState == DeployerState.previewNotAllowed)
        {
            EndPreview();
        }
    }

    public void DeploySpeedGate()
    {
        LocalDeploy();
        StartCoroutine(DeployingSpinSpeedRoutine());
    }

    public override void Reset()
    {

    }

    public override IEnumerator PutAway()
    {
        // Ending the preview first keeps it from staying visible once the deployer is put away.
        EndPreview();
        yield return StartCoroutine(base.PutAway());
    }

    public override void PutAwayImmediately()
    {
        EndPreview();
        base.PutAwayImmediately();
    }
}
