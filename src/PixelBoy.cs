using UnityEngine;
 
[ExecuteInEditMode, AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour {
 
    public Camera cam;
	
	/// <summary>
	/// Derived each Update from w and the camera aspect; e.g. w 720 on a 1920x1080 view gives h
	/// 405.
	/// </summary>
	int h;
 	public int w = 720;
	
    protected void Start() {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }
	
 	void Update()
	{
		
		float ratio = (float)cam.pixelHeight/(float)cam.pixelWidth;

		h = Mathf.RoundToInt(w * ratio);				
		
	}
	
    void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		source.filterMode = FilterMode.Point;
		//make a temporary rendertexture that has the same aspent ratio as the orginal but is smaller to show a more Zelda oot like shotty showdow pixel screen
		RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
  		// Point filtering keeps hard pixel edges on both blits instead of blurring them.
  		buffer.filterMode = FilterMode.Point;
		//copy the original non pixelated source texture to this new smaller buffer texture		 
		Graphics.Blit(source, buffer);
		//copy the buffer to the destination with is the screens current texture
		Graphics.Blit(buffer, destination);
		//release the temporary texture
        RenderTexture.ReleaseTemporary(buffer);
    }
}
