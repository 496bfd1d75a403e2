/*
 * Draws a challenge gate as a rectangle outline sized by the object's scale, labelled and coloured
 * by its type. Initialize must run before Activate or Deactivate: it clones the one assigned line
 * renderer into three more, sets the label and records a faded colour. Activate restores the full
 * type colour and opaque text, Deactivate switches to the faded colour and mostly transparent
 * text, and both update isCurrentlyActive.
 */
using UnityEngine;

public class ChallengeGate : MonoBehaviour 
{	//CONSTS
	public enum GateType{start, checkpoint, end}
	
	//REFS
	
	public TextMesh gateText;
	public Renderer gateTextR;
	public LineRenderer lineRenderer, lineRenderer2, lineRenderer3, lineRenderer4;
	public Renderer backdrop;
	public Color startColor;
	public Color checkpointColor;
	public Color endColor;
	public GateType gateType = GateType.checkpoint;
	public float textScale = 1f;
	public bool isCurrentlyActive;

	/// <summary>
	/// Type colour with alpha 0.25, set in Initialize and applied by Deactivate.
	/// </summary>
	private Color myDeactivatedColor;

	public void Initialize()
	{	
		gateTextR = gateText.gameObject.GetComponent<Renderer>();
		
		//Make into rectangle
		GameObject tempGO = new GameObject();
		lineRenderer2 = Instantiate(lineRenderer, Vector3.zero, Quaternion.identity) as LineRenderer;
		lineRenderer3 = Instantiate(lineRenderer, Vector3.zero, Quaternion.identity) as LineRenderer;
		lineRenderer4 = Instantiate(lineRenderer, Vector3.zero, Quaternion.identity) as LineRenderer;
		lineRenderer2.transform.parent = lineRenderer3.transform.parent = lineRenderer4.transform.parent = transform;
		tempGO.transform.position = transform.position;
		tempGO.transform.rotation = transform.rotation;
		Vector3 ul = tempGO.transform.TransformPoint(new Vector3(transform.localScale.x / 2, transform.localScale.y / 2, 0));
		Vector3 ur = tempGO.transform.TransformPoint(new Vector3(-transform.localScale.x / 2, transform.localScale.y / 2, 0));
		Vector3 ll = tempGO.transform.TransformPoint(new Vector3(transform.localScale.x / 2, -transform.localScale.y / 2, 0));
		Vector3 lr = tempGO.transform.TransformPoint(new Vector3(-transform.localScale.x / 2, -transform.localScale.y / 2, 0));
		lineRenderer.SetVertexCount(2);
		lineRenderer2.SetVertexCount(2);
		lineRenderer3.SetVertexCount(2);
		lineRenderer4.SetVertexCount(2);
		// The four segments run upper left to upper right to lower right to lower left and back,
		// closing the rectangle.
		lineRenderer.SetPosition(0, ul);
		lineRenderer.SetPosition(1, ur);
		lineRenderer2.SetPosition(0, ur);
		lineRenderer2.SetPosition(1, lr);
		lineRenderer3.SetPosition(0, lr);
		lineRenderer3.SetPosition(1, ll);
		lineRenderer4.SetPosition(0, ll);
		lineRenderer4.SetPosition(1, ul);

		if(gateType == GateType.checkpoint)
		{
			gateText.text = "CHECKPOINT";
			SetColor(checkpointColor);
			myDeactivatedColor = new Color(checkpointColor.r, checkpointColor.g, checkpointColor.b, 0.25f);
		}
		else if(gateType == GateType.start)
		{
			gateText.text = "START";
			SetColor(startColor);
			myDeactivatedColor = new Color(startColor.r, startColor.g, startColor.b, 0.25f);
		}
		else if(gateType == GateType.end)
		{
			gateText.text = "FINISH";
			SetColor(endColor);
			myDeactivatedColor = new Color(endColor.r, endColor.g, endColor.b, 0.25f);
		}

		// Dividing by the root's scale cancels it: textScale 1 under a root scaled 4 gives a local
		// scale of 0.25.
		gateText.transform.localScale = new Vector3(textScale / transform.root.localScale.x, textScale  / transform.root.localScale.y, 1f);

	}

	void OnDestroy()
	{

	}

	public void Activate()
	{
		//Set color
		if(gateType == GateType.checkpoint)
		{
			SetColor(checkpointColor);
		}
		else if(gateType == GateType.start)
		{
			SetColor(startColor);
		}
		else if(gateType == GateType.end)
		{
			SetColor(endColor);
		}

		//set text color full
		gateTextR.material.color = new Color(1f, 1f, 1f, 1f);

		isCurrentlyActive = true;
	}

	public void Deactivate()
	{
		//set line color to be transparent
		SetColor(myDeactivatedColor);

		//set text color semi-transparent
		gateTextR.material.color = new Color(1f, 1f, 1f, 0.15f);

		isCurrentlyActive = false;
	}

	void SetColor(Color newColor)
	{
		// Backdrop and all four edges always share one colour.
		backdrop.material.color = newColor;
		lineRenderer.SetColors(newColor, newColor);
		lineRenderer2.SetColors(newColor, newColor);
		lineRenderer3.SetColors(newColor, newColor);
		lineRenderer4.SetColors(newColor, newColor);
	}

	private void Update()
	{

	}





}
