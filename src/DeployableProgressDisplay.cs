/*
 * Shows the build-progress panel. It sets a name, scales a bar by progress, and on clients keeps
 * the panel turned toward the local player while the text spins.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeployableProgressDisplay : MonoBehaviour {
    public TextMesh nameTextMesh;
    public Transform progressBarT;
    public Transform rotatingTextT;
    public Text nameText;
    public RectTransform rotatingText;
    public Image progressBar;
    public float textRotationSpeed = 10;
    public float smoothLookDamping = 1;
    public Transform lookAtGuideT;
    private float fakeProgress;

    private float fakeProgressFillRate = 3f;
    // Use this for initialization
    void Start() {
        SetProgress(0);
    }

    public void SetNameText(string newName) {
        nameTextMesh.text = newName;
    }
	
    public void SetProgress(float newProgress){
        // Only the x scale changes, so progress 0.5 shows the bar at half width.
        progressBarT.localScale = new Vector3(newProgress,1f,1f);
	}

    // Update is called once per frame
    void Update() {
        // Runs only where isServer is false or null, since the local player's aimPivot is needed.
        if (UDPManager.isServer == false || UDPManager.isServer == null) {

            lookAtGuideT.LookAt(CombatManager._localPlayerMgr.aimPivot.position, CombatManager._localPlayerMgr.aimPivot.up);
            // Eases the parent toward the guide's rotation instead of snapping. At 60 fps with
            // damping 1 it closes about 1.7% of the gap each frame.
            transform.parent.rotation = Quaternion.Slerp(transform.parent.rotation, lookAtGuideT.rotation, Time.deltaTime * smoothLookDamping);

            // Spins the text at textRotationSpeed degrees per second around its forward axis.
            rotatingTextT.Rotate(Vector3.forward*textRotationSpeed*Time.deltaTime);
        }

    }
}
