/*
 * Animates one dropped loot through its life. StartDrop sets the landing spot and launch velocity,
 * and Update moves the loot under gravity until it reaches the target height. It then counts down
 * the stay time, after which Leave plays the pickup animation and effect and shows an icon
 * pointer. Two seconds later the object is destroyed.
 */
using UnityEngine;

public class LootObject : MonoBehaviour
{
    const float STAY_PENDING = 8.0f;
    const float DESTORY_PENDING = 2.0f;
    const string ICON_RESOURCE_PATH = "UIImage/Icon/";
    const string DEFAULT_ICON = "UI_Wenhao";

    public GameObject objectNode;
    public GameObject shadowNode;

    string iconResource;
    Color qualityColor;
    Vector3 targetPosition;
    Vector3 speed;

    GameObject fxTemplate;

    /// <summary>
    /// Default wait after landing; StartDrop replaces it with the caller's value.
    /// </summary>
    float stayPending = STAY_PENDING;
    float destoryPending = DESTORY_PENDING;

    public bool stabled = false;
    bool leaving = false;
    int sequence;

    public Vector3 GetTargetPosition()
    {
        return targetPosition;
    }

    public void StartDrop(string _iconResource, Color _qualityColor, float _stayPending, Vector3 _targetPosition, Vector3 _speed, bool shouldRotate, GameObject _objectTemplate, GameObject _fxTemplate, int _sequence)
    {
        iconResource = _iconResource;
        qualityColor = _qualityColor;

        targetPosition = _targetPosition;
        speed = _speed;

        destoryPending = DESTORY_PENDING;

        fxTemplate = _fxTemplate;

        sequence = _sequence;

        shadowNode.SetActive(false);
        gameObject.SetActive(true);
        stabled = false;
        leaving = false;
        stayPending = _stayPending;

        // The visual model is instantiated under objectNode, so it moves and is destroyed with
        // this loot.
        if (null != _objectTemplate)
        {
            GameObject obj = GameObject.Instantiate(_objectTemplate) as GameObject;
            obj.transform.parent = objectNode.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }

        if (shouldRotate)
        {
            Animation anim = GetComponent<Animation>();
            if (null != anim)
            {
                anim.Play("loot_rotation_1");
            }
        }
    }

    /// <summary>
    /// Only ever shortens the wait, and does nothing once leaving has begun.
    /// </summary>
    public void SetStayPending(float pending)
    {
        if(leaving)
        {
            return;
        }
        if(pending < stayPending)
        {
            stayPending = pending;
        }
    }

    void Leave()
    {
        // This flag is set before the UI steps, so the destroy countdown still runs even if the
        // icon prefab fails to load.
        leaving = true;
        Animation anim = GetComponent<Animation>();
        if (null != anim)
        {
            anim.Play("loot_up_1");
        }
        if(null != fxTemplate)
        {
            GameObject fxObj = GameObject.Instantiate(fxTemplate) as GameObject;
            fxObj.transform.parent = transform;
            fxObj.transform.localPosition = Vector3.zero;
            fxObj.transform.localRotation = Quaternion.identity;
            GameObjectHelper.SetParticleScale(fxObj, 0.4f);
            fxObj.SetActive(true);
        }

        GameObject pointerObject = ResourceMgr.Load("UILayout/Control/UI_LootUp") as GameObject;
        if (null == pointerObject)
        {
            Debug.LogError("UI_LootUp NOT Found");
            return;
        }

        GameObject obj = GameObject.Instantiate(pointerObject) as GameObject;
        if(null == obj)
        {
            return;
        }

        Transform background = obj.transform.FindChild("PropItemGroup/Background");
        Transform headIcon = obj.transform.FindChild("PropItemGroup/HeadIcon");
        if (null != background && null != headIcon)
        {
            UITexture texture = headIcon.GetComponent<UITexture>();
            UISprite sprite = background.GetComponent<UISprite>();
            if (null != texture && null != sprite)
            {
                // Falls back to a default icon when the named one cannot be loaded.
                Texture mainTexture = ResourceMgr.Load(ICON_RESOURCE_PATH + iconResource) as Texture;
                if (null == mainTexture)
                {
                    mainTexture = ResourceMgr.Load(ICON_RESOURCE_PATH + DEFAULT_ICON) as Texture;
                }
                texture.mainTexture = mainTexture;
                sprite.color = qualityColor;

                // Later drops get lower depths, two per step, so their icons draw beneath earlier
                // ones. Example: sequence 3 lowers both by 6, and the pair keeps its own order.
                texture.depth -= sequence*2;
                sprite.depth -= sequence*2;
                // The icon object is reparented under GameObjectPointerMgr and outlives this loot
                // until that manager clears it.
                GameObjectPointerMgr.PointerObject(gameObject, obj, 0.0f, 20.0f);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!stabled)
        {
            // Position moves with the current velocity before gravity updates it, one explicit
            // step per frame.
            transform.position += Time.deltaTime * speed;
            speed.y += LootDropMgr.G * Time.deltaTime;
            // Landing is checked only while falling, so a drop whose target is at or above its
            // start does not stop at launch. Any overshoot is clamped to the target height.
            if (speed.y < 0 && transform.position.y <= targetPosition.y)
            {
                Vector3 pos = transform.position;
                pos.y = targetPosition.y;
                transform.position = pos;
                stabled = true;
                shadowNode.SetActive(true);
            }
        }
        else
        {
            if(!leaving)
            {
                stayPending -= Time.deltaTime;
                if (stayPending <= 0.0f)
                {
                    Leave();
                }
            }
            else
            {
                // The positive check stops Destroy being called again on later frames before the
                // object is gone.
                if(destoryPending > 0)
                {
                    destoryPending -= Time.deltaTime;
                    if (destoryPending <= 0)
                    {
                        GameObject.Destroy(gameObject);
                    }
                }
            }
        }
    }
}
