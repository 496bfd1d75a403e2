/*
 * Drives a UI icon on a canvas: it places the icon's RectTransform from a point whose x and y are
 * used as given and whose z says whether the point is in front, scales it by distance, and shows
 * or hides the main image together with every extra image. ShowVisuals and HideVisuals share the
 * isCurrentlyVisible flag; SetOcclusion routes through them and IsVisible reports the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class FieldIcon : MonoBehaviour
    {
        public RectTransform myRectTransform;
        public bool showOnEdgeOfScreen;
        public bool occlude;
        public bool hidden;
        public Vector2 hiddenPosition = Vector2.one*10000;
        public Image image;
        public Image[] images;
        public Color friendlyColor;
        public Color friendlyLowkeyColor = new Color(0.84f,1f,0.8f,0.71f);
        public Color enemyLowkeyColor = new Color(1f,0.8f,0.8f,0.71f);
        public Color enemyColor;
        public int team;
        /// <summary>
        /// Starts true, so the images are assumed to be enabled at first; both visibility methods
        /// return early based on this flag, so if it disagrees with the images' real enabled state,
        /// the first toggle is skipped.
        /// </summary>
        public bool isCurrentlyVisible = true;
        public Vector2 scaleRange = Vector2.one;
        public float maxDistance = 1200;
        public float currentScale = 1;
        
        public virtual void SetTeamColor()
        {
            
        }
        
        public virtual void SetOcclusion(bool toOcclude)
        {
            if (toOcclude){
                HideVisuals();
            }else{
                ShowVisuals();
            }
        }
        
        public virtual bool IsVisible()
        {
            return isCurrentlyVisible;
        }
        
        public virtual void ShowVisuals()
        {
            if (isCurrentlyVisible){
                return;
            }
            image.enabled = true;
            for (int i = 0; i < images.Length; i++)
            {
                images[i].enabled = true;
            }
            isCurrentlyVisible = true;
        }
        
        public virtual void HideVisuals()
        {
            if (!isCurrentlyVisible){
                return;
            }
            image.enabled = false;
            for (int i = 0; i < images.Length; i++)
            {
                images[i].enabled = false;
            }
            isCurrentlyVisible = false;
        }
        
        public virtual void UpdateScreenPosition(Vector3 newWorldPos)
        {
            Vector3 worldPosInCameraSpace = newWorldPos;

            // A negative z means the point is behind the viewer, so the icon is parked at
            // hiddenPosition instead of using x and y.
            if (worldPosInCameraSpace.z<0)
            {
                myRectTransform.anchoredPosition = hiddenPosition;
                return;
            }

            myRectTransform.anchoredPosition = new Vector2(worldPosInCameraSpace.x, worldPosInCameraSpace.y);
        }
        
        public void SetScale(float distance)
        {
            // Nearer means larger: with scaleRange (0.5, 1), maxDistance 1200 and distance 300,
            // percent is 0.75 and the scale is 0.875; at 1200 or beyond it is scaleRange.x, at 0
            // it is scaleRange.y.
            float percent = 1-Mathf.Clamp01(distance/maxDistance);
            currentScale = Mathf.Lerp(scaleRange.x,scaleRange.y,percent);
            myRectTransform.localScale = Vector3.one * currentScale;
        }
    }
