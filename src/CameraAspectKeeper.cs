/*
 * Letterboxes or pillarboxes the attached camera so its viewport keeps a 16:9 shape, recomputing
 * only when the screen size changes.
 */
using UnityEngine;

public class CameraAspectKeeper : MonoBehaviour
{
    private const float designAspect = 16f / 9f;

    private int lastScreenWidth = -1;
    private int lastScreenHeight = -1;


    void Start()
    {
        Update();
    }

    void Update()
    {
        if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
        {
            Camera cameraComp = gameObject.camera;

            float screenAspect = (float)Screen.width / Screen.height;

            if (screenAspect < designAspect)
            {
                // For a screen narrower than 16:9, the height shrinks and is centered. A 4:3
                // screen gives yPart = 1 - 1.333/1.778 = 0.25, so y is 0.125 and height is 0.75.
                float yPart = 1 - screenAspect / designAspect;
                cameraComp.rect = new Rect(0, 0.5f * yPart, 1, 1 - yPart);
            }
            else if (screenAspect > designAspect)
            {
                // For a wider screen, the width shrinks and is centered. A 2:1 screen gives xPart
                // = 1 - 1.778/2 = 0.111, so x is about 0.056 and width about 0.889.
                float xPart = 1 - designAspect / screenAspect;
                cameraComp.rect = new Rect(0.5f * xPart, 0, 1 - xPart, 1);
            }
            else
            {
                cameraComp.rect = new Rect(0, 0, 1, 1);
            }
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
        }
    }
}
