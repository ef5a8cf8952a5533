/*
 * Whenever the screen size changes, sets this object's x and y scale to one tenth of the
 * width-to-height ratio and keeps z. For example, a 1920 by 1080 screen gives about 0.178. Start
 * runs the check at once, so the first frame is already scaled.
 */
using UnityEngine;

public class LotteryPostAspectKeeper : MonoBehaviour
{
    private const float designAspect = 16f / 9f;

    private int lastScreenWidth = -1;
    private int lastScreenHeight = -1;


    // Use this for initialization
    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if(lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
        {
            float aspect = (float)Screen.width / (float)Screen.height;
            float scale = aspect / 10;
            Vector3 oldScale = gameObject.transform.localScale;
            gameObject.transform.localScale = new Vector3(scale, scale, oldScale.z);
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
        }
    }
}
