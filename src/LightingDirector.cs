/*
 * Pushes each lighting group's settings into its materials, matches renderer shadow settings to
 * them, and turns on one shadow light from a quality setting. SyncGroups must be called
 * explicitly. It assigns each group material one of two shaders, the light direction and the
 * gradient texture, then applies the group's shadow flag to every renderer that uses that
 * material. ExecuteInEditMode makes Start run in the editor as well.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



[ExecuteInEditMode]
public class LightingDirector : MonoBehaviour {
	
	[System.Serializable]
	public class LightingGroup{
		
		public string groupName = "";
		
		public Vector3 lightDirection = (Vector3.up);
		public Texture2D lightingGradient;
		
		public bool enableShadows = false;
		
		public List<Material> materials; //also used for updating all materials
		
	}
	
	public List<LightingGroup> lightingGroups;
	
	public bool useSimpleShaders = false;
	
	public Light[] shadowLights;
	
	//Sync all materials with same name
	public void SyncGroups(){
		
		for(int i = 0; i < lightingGroups.Count; i++){
			
			// w is 0 so the shader receives a pure direction.
			Vector4 sendLVec = new Vector4(lightingGroups[i].lightDirection.x,lightingGroups[i].lightDirection.y,lightingGroups[i].lightDirection.z,0);
			
			for(int j = 0; j < lightingGroups[i].materials.Count; j++){
				
				//assign shader used in group
				if(useSimpleShaders){
					lightingGroups[i].materials[j].shader = Shader.Find("Shader Forge/GradientLightingSimplified");
				}else{
					lightingGroups[i].materials[j].shader = Shader.Find("Shader Forge/GradientLighting");
				}
				
				lightingGroups[i].materials[j].SetVector("_LightDirection",sendLVec);
				
				lightingGroups[i].materials[j].SetTexture("_LightingGradient",lightingGroups[i].lightingGradient);
				
				SetShadows(lightingGroups[i].materials[j], lightingGroups[i].enableShadows);

			}
			
		}
		
	}
	
	
	public void SetShadows( Material targetMaterial, bool shadowsEnabled ){
		
		// Scans every Renderer in the scene once per material, so the cost grows with materials
		// times renderers. Only renderers whose sharedMaterial is this exact material are changed.
		Renderer[] renderers = FindObjectsOfType( typeof(Renderer) ) as Renderer[];

		for ( int i = 0; i < renderers.Length; i++ )
		{
		    if ( renderers[i].sharedMaterial == targetMaterial )
		    {
		        //do the change
		        renderers[i].receiveShadows = shadowsEnabled;
		        
		        
		        if ( shadowsEnabled )
		        {
		            renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		            // Enabling moves layer 0 objects to layer 31; objects on any other layer keep
		            // their layer.
		            if ( renderers[i].gameObject.layer == 0 ) //Default, convert to NPC_Shadow
		                renderers[i].gameObject.layer = 31;
		            else //don't change
		            if ( renderers[i].gameObject.layer == 31 ) //NPC_Shadow
		            {
		                //do nothing
		            }else{ //some other layer like Skin and EndGlow
		            	//ignore
		            }
		        }else{
		        	
		        	//turn off shadow casting no matter what
		        	renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		        	
		            // Disabling moves layer 31 objects back to 0. Enabling and then disabling
		            // returns a layer 0 object to 0, but an object that started on 31 also ends on
		            // 0.
		            if ( renderers[i].gameObject.layer == 0 ) //Default, don't change
		            	continue;
		            else if ( renderers[i].gameObject.layer == 31 ) //NPC_Shadow, convert to Default
		                renderers[i].gameObject.layer = 0;
		            else //don't change
		            {
		                //do nothing
		            }
		        }
		        
		        
		    }
		}
		
	}
	
	//call from config panel to adjust shadow quality setting
	public void ResetShadowQuality(){
		
		// All lights are switched off first, so at most one shadow light stays on.
		for ( int i = 0; i < shadowLights.Length; i++ ){
			shadowLights[i].enabled = false;
		}
		// The editor always uses 1. Elsewhere, a value N above 0 enables shadowLights[N-1]: 2
		// enables the second light, and 0 leaves all off. A value beyond the array length throws.
		int lightIndex = 1;
		
		if(!Application.isEditor){
			lightIndex = ConfigManager.ReadInt("Graphics","ShadowQuality");
		}
		
		if ( lightIndex > 0 ){
			shadowLights[lightIndex-1].enabled = true;
		}
		
	}
	
	void Start(){
		
		ResetShadowQuality();
		
	}
	
}
