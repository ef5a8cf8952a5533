using UnityEngine;

/*
 * GameObjectPointer是一个将场景会因为摄像机的移动而相对于屏幕中心点上下浮动靠近或者远离的物体本身的二维坐标，
 * 绑定到一个新的UI物体上，传递屏幕坐标的偏差值，返回带有偏差值相对于目标物体的UI坐标
 */
public class GameObjectPointer : MonoBehaviour {
    /// <summary>
    /// 要定位到的目标物体
    /// </summary>
    private GameObject target;

    /// <summary>
    /// x的偏差值
    /// </summary>
    private float xOffsetValue;

    /// <summary>
    /// y的偏差值
    /// </summary>
    private float yOffsetValue;

    /// <summary>
    /// 屏幕缩放比例
    /// </summary>
    private float screenScale = 1.0f;

    /// <summary>
    /// NGUI的摄像头
    /// </summary>
    private Camera uicamera;

    /// <summary>
    /// 将场景里带有移动摄像机的物体的屏幕坐标转换到传入的偏差值，并且输出带有偏差屏幕坐标的物体，并返回相对于目标物体的UI坐标
    /// </summary>
    /// <returns>
    /// The ui.
    /// </returns>
    /// <param name='v3'>
    /// V3.
    /// </param>
    /// <param name='x_off'>
    /// X_off.
    /// </param>
    /// <param name='y_off'>
    /// Y_off.
    /// </param>
    private Vector3 worldToUI(Vector3 v3, float x_off, float y_off)
    {
        // The UI camera is not checked here, so PointObject must have run first.
        if (Camera.main != null) {
            Vector3 world3D = Camera.main.WorldToScreenPoint(v3);
            // Offsets are in pixels at a 1280-wide reference and scale with the screen width.
            world3D = new Vector3(world3D.x + (x_off * screenScale), world3D.y + (y_off * screenScale), world3D.z);

            Vector3 uipos = uicamera.ScreenToWorldPoint(world3D);

            uipos.z = 0;

            return uipos;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// 传入指向目标UI的世界指针目标，并给目标指向一个偏离屏幕中心点距离的UIpos
    /// </summary>
    /// <returns>
	/// 是否能将UIpos定位到传入的目标物体上
	/// </returns>
    /// <param name='_target'>指向一个存在的目标GameObject</param>
    /// <param name='offsetX'>赋予需要定位的目标屏幕点X的偏离值</param>
    /// <param name='offsetY'>赋予需要定位的目标屏幕点Y的偏离值</param>
    public bool PointObject(GameObject _target, float offsetX, float offsetY)
    {
        //将目标赋值给当前的世界指针的目标
        target = _target;
        //目标偏差值赋值
        xOffsetValue = offsetX;
        // The offsets are stored even when the target is null and false is returned.
        yOffsetValue = offsetY;

        if (null == target)
        {
            return false;
        }

        //获取NGUI层级摄像机
        uicamera = NGUITools.FindCameraForLayer((int)LAYER_ID.UI);
        // Activates the object so that Update keeps it in place every frame.
        this.gameObject.SetActive(true);
        //世界指针屏幕缩放值
        screenScale = Screen.width / 1280.0f;

        //调用update，进行一次更新
        Update();

        return true;
    }

    /// <summary>
	/// Update this instance.
	/// </summary>
    void Update()
    {
        if (target != null)
        {
            // Follows the target every frame. Once the target is destroyed, the pointer destroys
            // itself.
            this.transform.position = worldToUI(target.transform.position, xOffsetValue, yOffsetValue);
        }
        else
        {
            //如果目标为空，则UIpointer销毁
            GameObject.Destroy(this.gameObject);

            return;
        }
    }
}
