/*
 * Shows the build phase of a deployable. It receives its data through SetData, grows in, and
 * advances a progress bar for buildDuration seconds. It then reactivates the hidden deployable and
 * shrinks away. If the deployable is destroyed before that, the builder destroys itself.
 */
using UnityEngine;
using System.Collections;

public class DeployableBuilder : MonoBehaviour {
    public DeployableProgressDisplay progressDisplay;
    private float currentProgress;
    public AnimationCurve growthCurve;
    public float growDuration = .35f;

    private float buildDuration = 99999;

    private DeployableBuildData myData;
    private bool isLeaving;

    public void SetData(DeployableBuildData newData) {
        progressDisplay.SetNameText(newData.name);
        progressDisplay.SetProgress(0f);
        myData = newData;
    }

    private void Start() {
        StartCoroutine(InitialGrowRoutine());
    }

    IEnumerator InitialGrowRoutine() {
        float lerper = 0f;
        while (lerper < 1f) {
            // Scale follows growthCurve over growDuration seconds, and the final line snaps it to
            // exactly one.
            transform.localScale = Vector3.one * Mathf.Lerp(0f,1f,growthCurve.Evaluate(lerper));
            lerper += Time.deltaTime/growDuration;
            yield return null;
        }
        transform.localScale = Vector3.one;
    }

    IEnumerator LeaveRoutine() {
        float lerper = 0f;
        while (lerper < 1f) {
            transform.localScale = Vector3.one * Mathf.Lerp(1f, 0f, growthCurve.Evaluate(lerper));
            lerper += Time.deltaTime / growDuration;
            yield return null;
        }
        Destroy(gameObject);
    }

    private void Update() {
        // Start can run before data arrives, so nothing advances until SetData has been called.
        if (myData == null) {
            return;
        }

        if (!isLeaving) {
            // Progress gains deltaTime/buildDuration each frame. With buildDuration 2 that is 0.5
            // per second, passing 1 after about two seconds.
            currentProgress += Time.deltaTime / myData.buildDuration;
            progressDisplay.SetProgress(currentProgress);
        }

        // The deployable was destroyed while still building, so there is nothing left to reveal.
        if(myData.deployableToBuild == null) {
            Destroy(gameObject);
        }

        if (currentProgress > 1f) {
            isLeaving = true;
            // Reactivates the deployable hidden by Deployable.HideWhileBuilding, then shrinks this
            // object and destroys it when the shrink ends.
            myData.deployableToBuild.SetActive(true);
            StartCoroutine(LeaveRoutine());
        }
        
    }

    public class DeployableBuildData {
        public GameObject deployableToBuild;
        public string name = "null";
        public float radius = 21f;
        public float buildDuration = 2f;
    }
}
