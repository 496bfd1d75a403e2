/*
 * Pressing K starts a six-frame sequence that turns this object toward each of six cube directions
 * in turn and calls ScreenShot with the matching face name. takingPictures and imageNum carry the
 * sequence across Update calls. imageNum picks the face for the current frame and goes up by one
 * each frame, and the sixth case clears takingPictures so K can start a new run.
 */
using UnityEngine;

public class CubeMapGenerator : MonoBehaviour {

    Quaternion target;

    bool takingPictures = false;
    int imageNum = 0;

    public string texturePath = "CubeMap\\Textures";
    public string textureName = "MyTex";

    void Update()
    {
        // While a run is in progress the K key is not checked, so pressing it mid-run does not
        // restart the count.
        if (takingPictures)
        {
            switch (imageNum)
            {
                case 0:
                    target = Quaternion.Euler(0, -90, 0);
                    ScreenShot("Right");
                    break;
                case 1:
                    target = Quaternion.Euler(0, 90, 0);
                    ScreenShot("Left");
                    break;
                case 2:
                    target = Quaternion.Euler(-90, 0, 0);
                    ScreenShot("Top");
                    break;
                case 3:
                    target = Quaternion.Euler(90, 0, 0);
                    ScreenShot("Bottom");
                    break;
                case 4:
                    target = Quaternion.Euler(0, 0, 0);
                    ScreenShot("Front");
                    break;
                case 5:
                    target = Quaternion.Euler(0, 180, 0);
                    ScreenShot("Back");
                    takingPictures = false;
                    break;
            }
            transform.rotation = target;
            imageNum++;
        }
        else if (Input.GetKeyDown("k"))
        {
            takingPictures = true;
            // Resetting to 0 makes every run begin with the Right face.
            imageNum = 0;
        }


    }

    void ScreenShot(string name)
    {
    }

}
