/*
 * Draws two immediate-mode buttons on each GUI pass. One shows Logo at the top left and opens a
 * web page when clicked. The other shows Info, centred horizontally on guiCamera's pixel width.
 */
using UnityEngine;

public class SplitScreenDemo : MonoBehaviour
{
    public Camera guiCamera;
    public Texture2D Logo;
    public Texture2D Info;
    void Start()
    {
    }

    void Update()
    {
    }

    void OnGUI()
    {
        GUI.color = Color.white;
        // Styles are rebuilt on every OnGUI call; using the texture for both the normal and active
        // background makes the button look the same whether pressed or not.
        GUIStyle guiStyleBackg = new GUIStyle();
        guiStyleBackg.active.background = Logo;
        guiStyleBackg.normal.background = Logo;
        guiStyleBackg.richText = true;
        guiStyleBackg.alignment = TextAnchor.MiddleCenter;
        guiStyleBackg.normal.textColor = Color.white;
        if (GUI.Button(new Rect(10, 0, Logo.width, Logo.height), string.Empty, guiStyleBackg))
        {
            Application.OpenURL("http://proflares.com/store"); //This is the website that will open if clicked                    
        }

        GUIStyle guiStyleBackg2 = new GUIStyle();
        guiStyleBackg2.active.background = Info;
        guiStyleBackg2.normal.background = Info;
        guiStyleBackg2.richText = true;
        guiStyleBackg2.alignment = TextAnchor.MiddleCenter;
        guiStyleBackg2.normal.textColor = Color.white;
        // The horizontal position centres Info: half the camera width minus half the texture
        // width.
        if (GUI.Button(new Rect(guiCamera.pixelRect.width * 0.5f - Info.width * 0.5f, guiCamera.pixelRect.height * 2 - Info.height, Info.width, Info.height), string.Empty, guiStyleBackg2))
        {

        }
    }
}
